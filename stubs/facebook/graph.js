// Stand-in for the Facebook graph (a sign-in service's data, not rebuilt): /<id>?access_token=...
// answers the record of a known id from graph.json, and an object with error for an unknown id,
// as JSONP when the request names a callback. The test host routes https://graph.facebook.com/ here.
'use strict';
const records = require('./graph.json');

module.exports = function graph(url) {
    const u = new URL(url);
    const id = decodeURIComponent(u.pathname.split('/').filter(s => s)[0] || '');
    const answer = records[id] || { error: { code: 803, type: 'OAuthException', message: `(#803) Some of the aliases you requested do not exist: ${id}` } };
    const json = JSON.stringify(answer);
    const callback = u.searchParams.get('callback');
    return callback ? { type: 'application/javascript', body: `${callback}(${json});` } : { type: 'application/json', body: json };
};
