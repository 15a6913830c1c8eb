/*
 * Builds and parses URL strings for the app. It joins segments, splits out path, query, file name
 * and extension, reads and writes name=value query pairs, and stamps URLs with a version value.
 * The App, DbPath and Scripts bases come from Dirt.AppUrl or ThemeChain.ThemeBase. DebugJs then
 * turns ".js" into ".debug.js" on a dev server, and Versionize adds "_=<MasterVersion>".
 * MasterVersion is a timestamp kept in local storage under "MasterVersionId", and BumpVersion
 * replaces it so every versionized URL changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Html;

namespace Sytenex.Classes
{
    [IgnoreNamespace]
    public static class Uri
    {
        /// <summary>
        /// Parsed once, from the page's query string, when the type initializes.
        /// </summary>
        public static readonly Dictionary QueryData = Pairs(Window.Location.Search);

        [AlternateSignature]
        public extern static string Join(string u1, string u2);
        [AlternateSignature]
        public extern static string Join(string u1, string u2, string u3);

        /// <summary>
        /// The first read with nothing stored creates and saves a new timestamp version.
        /// </summary>
        public static string MasterVersion { get { return (string)Storage.GetLocal("MasterVersionId") ?? BumpVersion(); } }
        public static string Relative(string uri) { return uri; }
        public static string Host { get { return Window.Location.Protocol + "//" + Window.Location.HostnameAndPort; } }
        public static bool IsHttp(string uri) { return ((RegularExpression)Script.Literal(@"/^https?:\/\//i")).Test(uri); }
        /// <summary>
        /// Adds or replaces the "_" pair with the current epoch milliseconds, giving a different
        /// URL on each millisecond.
        /// </summary>
        public static string Uniqueify(string uri) { return AddPair(Relative(uri), "_", new Date().GetTime().ToString()); }
        public static string Img(string path) { return Join(ThemeChain.ThemeBase.MediaImgUri, path); }
        public static string DbPath(string path) { return DebugJs(Join(Join(Dirt.AppUrl ?? ThemeChain.ThemeBase.DbPath, "db"), path)); }
        public static string App(string path) { return DebugJs(Join(Dirt.AppUrl ?? ThemeChain.ThemeBase.AppUri, path)); }
        public static string Scripts(string path) { return DebugJs(Join(ThemeChain.ThemeBase.ScriptsUri, path)); }
        public static string AppNd(string path) { return Versionize(Join(ThemeChain.ThemeBase.AppUri, path)); }
        public static string ScriptsNd(string path) { return Versionize(Join(ThemeChain.ThemeBase.ScriptsUri, path)); }
        /// <summary>
        /// Rewrites ".js" at the end or before a "?", keeping the "?". On a dev server "a/b.js?x=1"
        /// becomes "a/b.debug.js?x=1"; the result is then versionized.
        /// </summary>
        public static string DebugJs(string uri) { return Versionize((ThemeChain.ThemeBase.DevServer) ? Relative(uri).ReplaceRegex((RegularExpression)Script.Literal(@"/\.js$|\.js(\?)/"), ".debug.js$1") : Relative(uri)); }
        /// <summary>
        /// Routes by prefix: "Scripts/x.js" goes to Scripts("x.js"), both "data/" and "app/" go to
        /// App with the prefix removed, and any other path only goes through DebugJs.
        /// </summary>
        public static string Smart(string path) { if (path.IndexOf("Scripts/") == 0) return Scripts(path.Substr(8)); else if (path.IndexOf("data/") == 0) return App(path.Substr(5)); else if (path.IndexOf("app/") == 0) return App(path.Substr(4)); else return DebugJs(path); }

        public static string Path(string uri) { return (Relative(uri) ?? "").Split("?")[0]; }
        /// <summary>
        /// Returns the text between the first and second "?", or "" when there is no "?"; for
        /// example, "a?b=c" gives "b=c".
        /// </summary>
        public static string Query(string uri) { return (uri ?? "").Split("?")[1] ?? ""; }
        /// <summary>
        /// Directory part without the trailing slash; for example, "a/b/c.js" gives "a/b".
        /// </summary>
        public static string Front(string uri) { string t = Path(uri); return t.Substr(0, t.Length - End(uri).Length - 1); }
        public static string End(string uri) { string[] ra = Path(uri).Split("/"); return ra[ra.Length - 1]; }
        /// <summary>
        /// Includes the dot and uses only the last part: "c.min.js" gives ".js" and "README" gives
        /// "".
        /// </summary>
        public static string Ext(string uri) { string[] ra = End(uri).Split("."); return ra.Length == 1 ? "" : "." + ra[ra.Length - 1]; }
        /// <summary>
        /// Removes only the last dot part: "a.b.c" gives "a.b". Null becomes "", and names with no
        /// dot are returned as given.
        /// </summary>
        public static string RemoveExt(string name) { name = name ?? ""; string[] ra = name.Split("."); return ra.Length > 1 ? name.Substr(0, name.Length - ra[ra.Length - 1].Length - 1) : name; }

        public static string Join(string u1, string u2, string u3, string u4)
        {
            bool s1 = !String.IsNullOrEmpty(u1), s2 = !String.IsNullOrEmpty(u2), s3 = !String.IsNullOrEmpty(u3), s4 = !String.IsNullOrEmpty(u4);
            return ((!s1 ? "" : u1.Trim())
                    + (!s2 ? "" : ((s1 ? "/" : "") + u2.Trim()))
                    + (!s3 ? "" : ((!s1 && !s2 ? "" : "/") + u3.Trim()))
                    + (!s4 ? "" : ((!s1 && !s2 && !s3 ? "" : "/") + u4.Trim())))
                    .ReplaceRegex((RegularExpression)Script.Literal("/\\/+/g"), "/")   /* forces all http:// to remain there */               .ReplaceRegex((RegularExpression)Script.Literal("/^(https?:)\\//g"), "$1//");
        }

        public static Dictionary Pairs(string txt) // get name=value pairs out of URL, like QueryString Or Hash things "#ab=cd&ef=gh"
        {
            var val = new Dictionary();
            // Only a leading "?" is stripped.
            if (txt.Substr(0, 1) == "?") txt = txt.Substr(1);
            var nva = txt.Split("&");
            if (nva.Length > 0)
            {
                foreach (var nv in nva)
                {
                    var pair = nv.Split("=");
                    // The value is everything after the first "=", so "a=b=c" maps a to "b=c".
                    // Names without "=" map to "", empty names are dropped, and a repeated name
                    // keeps its last value.
                    if (String.IsNullOrEmpty(pair[0])) { /* bad - null or empty name */ }
                    else if (pair.Length >= 2) val[pair[0].DecodeUriComponent()] = nv.Substr(pair[0].Length + 1).DecodeUriComponent();
                    else val[pair[0].DecodeUriComponent()] = "";
                }
            }
            return val;
        }

        /// <summary>
        /// Any exception while parsing gives null.
        /// </summary>
        public static string GetValue(string url, string nm) { try { return ((string)Pairs(Query(url))[nm]); } catch { return null; } }
        
        /// <summary>
        /// Keys and values are URI-encoded and null values become empty; for example, {a: "x y"}
        /// gives "a=x%20y".
        /// </summary>
        public static string Serialize(Dictionary d) { var val = ""; foreach (var pr in d) val += ((val.Length > 0) ? "&" : "") + pr.Key.EncodeUriComponent() + "=" + (pr.Value ?? "").ToString().EncodeUriComponent(); return val; }
        
        /// <summary>
        /// Replaces an existing pair of the same name and rebuilds the whole query after the path.
        /// </summary>
        public static string AddPair(string uri, string name, string value) { var dc = Pairs(Query(uri)); dc[name] = value; return Path(uri) + "?" + Serialize(dc); }
      
        /// <summary>
        /// Returns the trimmed text inside the first url(...) or "" when there is none; any quotes
        /// inside are kept.
        /// </summary>
        public static string ParseFromCss(string css) { return ((((RegularExpression)Script.Literal(@"/url\((.*)\)/g")).Exec(css ?? "") ?? new string[0])[1] ?? "").Trim(); }
    
        public static string BumpVersion() { var r = new Date().GetTime().ToString(); Storage.SetLocal("MasterVersionId", r); return r; }

        public static string Versionize(string uri) // Adds a version number to cause a refresh when a new version is out
        {
            uri = Relative(uri) ?? "";
            // URIs with no "." are returned unchanged, without a version.
            if (uri.IndexOf(".") == -1) return uri;
            var match = (RegularExpression)Script.Literal("/url\\([^\\)]+\\)/");
            // For a CSS url(...) value, the inner URL is versionized and written back inside
            // url(...).
            if (match.Test(uri)) 
                return uri.ReplaceRegex(match, "url(" + AddPair(ParseFromCss(uri), "_", MasterVersion) + ")");
            else
                return AddPair(uri, "_", MasterVersion);
        }    
    }
}
