/*
 * Checks the text and number helpers in Formulas, Strings, Transform, Rx and Uri against fixed
 * expected strings. The only shared state is Formulas.NewIdPrefix and ThemeBase.DevServer, each
 * set for one check and reset, plus the master version stored by Uri.BumpVersion. The version test
 * reads that stored value first and builds every versioned expectation from it, so its expected
 * strings never depend on an earlier run.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Html;
using System.Serialization;
using System.Testing;
using Sytenex.Classes;
using ThemeChain;

namespace Sytenex.Tests
{
	[SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Tests don't have internal consumers. They're only compiled into .test.js scripts.")]
	internal sealed class TextTests : TestClass
	{
		public void FormulasCompute()
		{
			// Two reads must differ, and each id has a "q" after some leading text and an "n"
			// after the "q".
			string a = Formulas.NewId, b = Formulas.NewId;
			Assert.IsTrue(a != b && a.IndexOf("q") > 0 && a.IndexOf("n") > a.IndexOf("q"), "NewId gives a new id each read: " + a);
			Formulas.NewIdPrefix = "P";
			Assert.IsTrue(Formulas.NewId.IndexOf("Pq") == 0, "NewIdPrefix replaces the random part");
			Formulas.NewIdPrefix = null;
			int r = Formulas.RandomOf(3);
			Assert.IsTrue(Formulas.RandomOf(0) == 0 && r >= 0 && r <= 3 && r == Math.Floor(r), "RandomOf gives a whole number from 0 to max");
			// With character codes 97 and 98, 97×1 + 98×2 = 293, so the weight is the 1-based
			// place.
			Assert.AreEqual(Formulas.Hash("ab"), 293, "Hash weighs each character code by its place");
			Assert.AreEqual(Formulas.Round(3.14159, 2), 3.14, "Round to two places");
			// One degree of latitude along a meridian comes to about 69.09 miles, 111.2 km or 60
			// nautical miles; with no unit argument the result is in miles.
			Assert.AreEqual(Formulas.Round(Formulas.Distance(0, 0, 0, 1), 2), 69.09, "Distance in miles");
			Assert.AreEqual(Formulas.Round(Formulas.Distance(0, 0, 0, 1, "K"), 1), 111.2, "Distance in kilometres");
			Assert.AreEqual(Formulas.Round(Formulas.Distance(0, 0, 0, 1, "N"), 0), 60, "Distance in nautical miles");
		}

		public void StringsTransformAndRx()
		{
			// ParaCase(null) adds nothing to the concatenation.
			Assert.AreEqual(Strings.ParaCase("hello") + Strings.ParaCase(null), "Hello", "ParaCase");
			// The space, the &nbsp; entity and the "!" each become an underscore, and the name is
			// lower-cased.
			Assert.AreEqual(Strings.SafeFileName("My File&nbsp;Name!.txt"), "my_file_name_.txt", "SafeFileName");
			Assert.AreEqual(Strings.ParaSquishCase("first name"), "Firstname", "ParaSquishCase");
			Assert.AreEqual(Strings.FilterWordsRx("a bad  word", new RegularExpression("bad")), "a word", "FilterWordsRx");
			Assert.AreEqual(Strings.WordJoin(" a ", null), "a", "WordJoin");
			Assert.AreEqual(Strings.Reduce("  a  "), " a ", "Reduce");
			Assert.AreEqual(Strings.Times(3, "ab"), "ababab", "Times");
			// 31 "ab" is 62 characters, so Shorten keeps 30 from each end with "..." between; the
			// one-character "x" comes back unchanged.
			Assert.AreEqual(Strings.Shorten("x") + "|" + Strings.Shorten(Strings.Times(31, "ab")), "x|" + Strings.Times(15, "ab") + "..." + Strings.Times(15, "ab"), "Shorten keeps short text and cuts long text in the middle");
			Assert.AreEqual(Strings.FnStringify(new Dictionary("a", 1)), "{\"a\":1}", "FnStringify");
			// Spaces become &nbsp; and the newline becomes <br/>. The "&" is escaped once, so the
			// entities it produces are not escaped again.
			Assert.AreEqual(Transform.Htmlize("a <b> & c\nd"), "a&nbsp;&lt;b&gt;&nbsp;&amp;&nbsp;c<br/>d", "Htmlize escapes each character once");
			Assert.AreEqual(Transform.Htmlize("<b>", true), "<b>", "Htmlize passes the text when asked");
			Assert.AreEqual(Rx.PrettyJson(new Dictionary("a", 1)), "{\n\t\"a\": 1\n}", "PrettyJson indents with a tab");
			Assert.AreEqual(Rx.AddCommas("1234567"), "1,234,567", "AddCommas");
			Assert.IsTrue(Rx.EmailFilter.Test("A.b@c.org") && !Rx.EmailFilter.Test("a@b"), "EmailFilter");
			Assert.IsTrue(Rx.HasEndSpace.Test("ab ") && !Rx.HasEndSpace.Test("ab") && Rx.CssFilter.Test("12px"), "HasEndSpace and CssFilter");
		}

		public void SanitizeTagsKeepsOnlyAllowedMarkup()
		{
			// b and img are kept, script is escaped, a lone "&" is escaped, and an existing &amp;
			// is left as it is.
			Assert.AreEqual(Strings.SanitizeTags("<b>x</b><script>y</script> & z &amp; <img src='a'>"),
				"<b>x</b>&lt;script&gt;y&lt;/script&gt; &amp; z &amp; <img src='a'>", "other tags and lone ampersands are escaped");
			Assert.AreEqual(Strings.SanitizeTags("<span class='c'>a</span><span onclick='go()'>b</span>"),
				"<span class='c'>a</span>&lt;span onclick='go()'&gt;b</span>", "a tag with an event handler is escaped");
		}

		public void UriParts()
		{
			Assert.AreEqual(Uri.Join("http://a.com/", "/b/", "c"), "http://a.com/b/c", "Join keeps the two slashes of http://");
			Assert.AreEqual(Uri.Join("a", null, "b"), "a/b", "Join skips empty parts");
			// The query holds an encoded space, a name with no value ("c") and a value with no
			// name ("=z").
			string u = "x/y.js?a=1&b=x%20y&c&=z";
			Assert.AreEqual(Uri.Path(u) + "|" + Uri.Query(u) + "|" + Uri.Front(u) + "|" + Uri.End(u) + "|" + Uri.Ext(u) + "|" + Uri.Ext("x/y"),
				"x/y.js|a=1&b=x%20y&c&=z|x|y.js|.js|", "Path, Query, Front, End and Ext");
			Assert.AreEqual(Uri.RemoveExt("a.b.c") + "|" + Uri.RemoveExt("abc"), "a.b|abc", "RemoveExt");
			// "k=a=b" splits only at its first "=", "c" gets an empty value, and "=z" is dropped
			// because its name is empty.
			Assert.AreEqual(Json.Stringify(Uri.Pairs("?" + Uri.Query(u) + "&k=a=b")), "{\"a\":\"1\",\"b\":\"x y\",\"c\":\"\",\"k\":\"a=b\"}", "Pairs decodes and skips empty names");
			Assert.AreEqual(Uri.GetValue(u, "b"), "x y", "GetValue");
			Assert.AreEqual(Uri.Serialize(new Dictionary("a", "x y", "b", 2)), "a=x%20y&b=2", "Serialize");
			Assert.AreEqual(Uri.AddPair("p?a=1", "b", "2"), "p?a=1&b=2", "AddPair");
			Assert.AreEqual(Uri.ParseFromCss("url( img/a.png )"), "img/a.png", "ParseFromCss");
			Assert.IsTrue(Uri.ParseFromCss(null) == "" && Uri.ParseFromCss("none") == "", "ParseFromCss without a url is empty");
			Assert.IsTrue(Uri.IsHttp("HTTPS://x") && !Uri.IsHttp("/x"), "IsHttp");
			Assert.AreEqual(Uri.Host, Window.Location.Protocol + "//" + Window.Location.HostnameAndPort, "Host");
			Assert.AreEqual(Json.Stringify(Uri.QueryData), "{}", "QueryData of a page without a query");
		}

		public void UriVersionsAndPlaces()
		{
			// BumpVersion stores a new master version, and every versioned result below must carry
			// that value v.
			string v = Uri.BumpVersion();
			Assert.AreEqual(Uri.MasterVersion, v, "MasterVersion is the stored version");
			// Only names with an extension get "?_=v", and inside url(...) the suffix goes before
			// the closing parenthesis.
			Assert.AreEqual(Uri.Versionize("a.js") + "|" + Uri.Versionize("noext") + "|" + Uri.Versionize("url(a.png)"),
				"a.js?_=" + v + "|noext|url(a.png?_=" + v + ")", "Versionize");
			Assert.AreEqual(Uri.Scripts("a.js"), "Scripts/a.js?_=" + v, "Scripts");
			ThemeBase.DevServer = true;
			Assert.AreEqual(Uri.DebugJs("a.js"), "a.debug.js?_=" + v, "DebugJs on a development server");
			ThemeBase.DevServer = false;
			Assert.AreEqual(Uri.App("x.php"), Dirt.PluginUrl + "App/x.php?_=" + v, "App");
			Assert.AreEqual(Uri.DbPath("logs"), Dirt.PluginUrl + "App/db/logs", "DbPath");
			// Scripts/ paths keep their form, and data/ and app/ paths move under the plugin's App
			// folder without their prefix. Each of them gets the version.
			Assert.AreEqual(Uri.Smart("Scripts/b.js") + "|" + Uri.Smart("data/c.txt") + "|" + Uri.Smart("app/d.txt") + "|" + Uri.Smart("e.css"),
				"Scripts/b.js?_=" + v + "|" + Dirt.PluginUrl + "App/c.txt?_=" + v + "|" + Dirt.PluginUrl + "App/d.txt?_=" + v + "|e.css?_=" + v, "Smart");
			Assert.AreEqual(Uri.Img("a.png"), "Scripts/Media/Img/a.png", "Img");
			Assert.IsTrue(new RegularExpression("^a\\.js\\?_=\\d+$").Test(Uri.Uniqueify("a.js")), "Uniqueify");
		}
	}
}
