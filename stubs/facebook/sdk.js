// Stand-in for the Facebook JavaScript SDK (a sign-in service, not rebuilt): the global FB with the
// members FbApi calls. It is logged out until login is called; login then answers connected with
// the test user of graph.json and fires auth.authResponseChange. Calls window.fbAsyncInit once
// loaded, as the SDK does. The test host serves it for //connect.facebook.net/en_US/all.js.
(function () {
    var TestUserId = '1000001';
    var auth = null, scope = [], subscribers = {};
    function status() {
        return auth ? { status: 'connected', authResponse: auth } : { status: 'unknown', authResponse: null };
    }
    function later(fn) { setTimeout(fn, 0); }
    window.FB = {
        login: function (fn, opts) {
            scope = String(opts && opts.scope || '').split(',').filter(function (s) { return s; });
            auth = { accessToken: 'stand-in-token-' + TestUserId, expiresIn: '3600', signedRequest: 'stand-in', userID: TestUserId };
            later(function () {
                var rsp = status();
                (subscribers['auth.authResponseChange'] || []).forEach(function (s) { s(rsp); });
                fn(rsp);
            });
        },
        getLoginStatus: function (fn) { later(function () { fn(status()); }); },
        getAuthResponse: function () { return auth; },
        api: function (path, fn) {
            later(function () {
                if (!auth) return fn({ error: { code: 104, type: 'OAuthException', message: 'An access token is required' } });
                if (path !== '/me/permissions') return fn({ error: { code: 100, type: 'GraphMethodException', message: 'Unsupported request' } });
                var perms = { installed: true };
                scope.forEach(function (s) { perms[s] = true; });
                fn({ data: [perms] });
            });
        },
        Event: {
            subscribe: function (name, fn) { (subscribers[name] = subscribers[name] || []).push(fn); }
        }
    };
    if (typeof window.fbAsyncInit === 'function') later(window.fbAsyncInit);
})();
