// The stand-in Script# runtime (not Script#'s own): the small set of helpers that the script
// written by stubs/ScriptSharp calls. Plain script, loaded after jQuery and before bin/Sytenex.js.
var ss = {
    ns: function (path) {
        var o = window;
        path.split('.').forEach(function (p) { o = o[p] = o[p] || {}; });
        return o;
    },
    cls: function (ctor, fullName, base) {
        if (base) {
            ctor.prototype = Object.create(base.prototype);
            ctor.prototype.constructor = ctor;
        }
        ctor.__typeName = fullName;
        ctor.__name = fullName.split('.').pop();
        return ctor;
    },
    prop: function (target, name, get, set) {
        Object.defineProperty(target, name, { get: get, set: set, configurable: true });
    },
    bind: function (obj, fn) {
        var f = function () { return fn.apply(obj, arguments); };
        f._targets = [obj, fn];
        return f;
    },
    bindm: function (obj, name) { return ss.bind(obj, obj[name]); },
    nz: function (a, b) { return a != null ? a : b(); },
    isNullOrEmpty: function (s) { return s == null || s === ''; },
    format: function (fmt) {
        var args = arguments;
        return String(fmt).replace(/\{(\d+)\}/g, function (m, n) {
            var v = args[+n + 1];
            return v == null ? '' : String(v);
        });
    },
    getType: function (o) { return o == null ? null : o.constructor; },
    isOf: function (o, T) {
        if (o == null) return false;
        if (T === String) return typeof o === 'string';
        if (T === Number) return typeof o === 'number';
        if (T === Boolean) return typeof o === 'boolean';
        if (T === Function) return typeof o === 'function';
        return o instanceof T;
    },
    as: function (o, T) { return ss.isOf(o, T) ? o : null; },
    remove: function (a, item) {
        var i = a.indexOf(item);
        if (i < 0) return false;
        a.splice(i, 1);
        return true;
    },
    dict: function (pairs) {
        var d = {};
        for (var i = 0; i + 1 < pairs.length; i += 2) d[pairs[i]] = pairs[i + 1];
        return d;
    },
    init: function (o, values) {
        for (var k in values) o[k] = values[k];
        return o;
    },
    // Tests: each TestClass method runs as one QUnit test, with its assert object in ss.assert.
    assert: null,
    runTest: function (assert, T, method) {
        ss.assert = assert;
        ss._resume = null;
        new T()[method]();
    },
    waitAsync: function () { ss._resume = ss.assert.async(); },
    resumeAsync: function () {
        var r = ss._resume;
        ss._resume = null;
        if (r) r();
    }
};
