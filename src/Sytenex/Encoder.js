// Encoder: the global script object that Sytenex.Encoder calls. LZW over the UTF-8 bytes of a
// string (codes are written as UTF-16 units, skipping the surrogate range), and base64 over UTF-8.
// Loaded by every page before bin/Sytenex.js.
var Encoder = (function () {
    var MaxCode = 0xFFFF;
    function utf8(s) { return unescape(encodeURIComponent(s)); }
    function unutf8(b) { return decodeURIComponent(escape(b)); }
    function nextCode(n) { n++; return n === 0xD800 ? 0xE000 : n; }
    function fromCodes(codes) {
        var out = '';
        for (var i = 0; i < codes.length; i += 8192) out += String.fromCharCode.apply(null, codes.slice(i, i + 8192));
        return out;
    }
    return {
        LzwEncode: function (s) {
            var bytes = utf8(String(s)), dict = {}, next = 256, w = '', out = [];
            for (var i = 0; i < bytes.length; i++) {
                var c = bytes.charAt(i), wc = w + c;
                if (wc.length === 1 || dict.hasOwnProperty(wc)) { w = wc; continue; }
                out.push(w.length === 1 ? w.charCodeAt(0) : dict[w]);
                if (next <= MaxCode) { dict[wc] = next; next = nextCode(next); }
                w = c;
            }
            if (w.length > 0) out.push(w.length === 1 ? w.charCodeAt(0) : dict[w]);
            return fromCodes(out);
        },
        LzwDecode: function (s) {
            s = String(s);
            if (s.length === 0) return '';
            var dict = {}, next = 256, w = String.fromCharCode(s.charCodeAt(0)), out = [w];
            for (var i = 1; i < s.length; i++) {
                var k = s.charCodeAt(i), entry;
                if (k < 256) entry = String.fromCharCode(k);
                else if (dict.hasOwnProperty(k)) entry = dict[k];
                else if (k === next) entry = w + w.charAt(0);
                else throw new Error('LzwDecode: bad code ' + k);
                out.push(entry);
                if (next <= MaxCode) { dict[next] = w + entry.charAt(0); next = nextCode(next); }
                w = entry;
            }
            return unutf8(out.join(''));
        },
        Encode64: function (s) { return btoa(utf8(String(s))); },
        Decode64: function (s) { return unutf8(atob(String(s))); }
    };
})();
