/*
 * Checks the Css helpers against computed page styles: colour parsing and fading, background
 * lookup, copying and filling styles, style tags added once, border and padding sums from a CSS
 * dictionary, and the LZW and base64 encoders. DOM checks append elements to the body and remove
 * them before returning.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Html;
using System.Testing;
using jQueryApi;
using Sytenex.Classes;

namespace Sytenex.Tests
{
	[SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Tests don't have internal consumers. They're only compiled into .test.js scripts.")]
	internal sealed class CssTests : TestClass
	{
		public void ColorsParseAndFade()
		{
			// In #abc each hex digit is doubled, a to aa, so the channels are 170, 187 and 204,
			// the same as #AABBCC.
			Assert.AreEqual(Css.GetColor("#abc").ToString(), "rgba(170, 187, 204, 1)", "GetColor reads #abc");
			Assert.AreEqual(Css.GetColor("#AABBCC").ToString(), "rgba(170, 187, 204, 1)", "GetColor reads #aabbcc");
			Assert.AreEqual(Css.GetColor("rgb(1, 2, 3)").ToString(), "rgba(1, 2, 3, 1)", "GetColor reads rgb()");
			Assert.AreEqual(Css.GetColor("rgba(1,2,3,0.5)").ToString(), "rgba(1, 2, 3, 0.5)", "GetColor reads rgba()");
			Assert.AreEqual(Css.GetColor("transparent").ToString() + Css.GetColor("junk").ToString(), "rgba(0, 0, 0, 0)rgba(0, 0, 0, 1)", "transparent, and black for what it cannot read");
			// Fade subtracts from the alpha: 0.8 - 0.3 gives 0.5. The alpha 1 of #000 minus 2 is
			// held at 0 instead of going negative.
			Assert.AreEqual(Css.Fade("rgba(0, 0, 0, 0.8)", 0.3) + Css.Fade("#000", 2), "rgba(0, 0, 0, 0.5)rgba(0, 0, 0, 0)", "Fade lowers the opacity down to 0");
			Assert.IsTrue(Css.AlphaPercent("rgba(0,0,0,0.25)") == "25" && Css.AlphaPercent(null) == null, "AlphaPercent");
			// In doubles, 0.29 * 100 comes out just under 29, so a truncating conversion would
			// give "28". All three values are expected as rounded percents.
			Assert.AreEqual(Css.AlphaPercent("rgba(0,0,0,0.29)") + Css.AlphaPercent("rgba(0,0,0,0.57)") + Css.AlphaPercent("rgba(0,0,0,0.58)"), "295758", "AlphaPercent rounds");
			Assert.IsTrue(Css.IsPartialColor("rgba(1,1,1,0.5)") && !Css.IsPartialColor("#fff") && !Css.IsPartialColor(null), "IsPartialColor");
			jQueryObject outer = jQuery.FromHtml("<div style='background-color: rgb(255, 0, 0)'><p>x</p></div>").AppendTo(Document.Body);
			// The p has no background of its own, so its transparent one is passed over and the
			// red of its div is returned.
			Assert.AreEqual(Css.RealBgColor(outer.Find("p")), "rgb(255, 0, 0)", "RealBgColor climbs to the first opaque background");
			outer.Remove();
			outer = jQuery.FromHtml("<p>y</p>").AppendTo(Document.Body);
			Assert.AreEqual(Css.RealBgColor(outer), jQuery.Select("body").GetCSS("background-color"), "and with no coloured ancestor gives the body's colour");
			outer.Remove();
		}

		public void NColorParsesAndWrites()
		{
			NColor c = new NColor().Parse("#ff8000");
			// #ff8000 is 255, 128, 0, and ToPhp joins the channels with commas and no spaces.
			Assert.AreEqual(c.ToHex() + " " + c.ToRgb() + " " + c.ToPhp(), "#ff8000 rgb(255, 128, 0) 255,128,0", "#rrggbb");
			c = new NColor().Parse("rgba(1, 2, 3, 0.5)");
			Assert.AreEqual(c.ToRgba() + " " + c.ToPhpa(), "rgba(1, 2, 3, 0.5) 1,2,3,0.5", "rgba()");
			Assert.AreEqual(new NColor().Parse("#f80").ToRgb() + " " + new NColor().Parse("rgb(4,5,6)").ToHex(), "rgb(255, 136, 0) #040506", "#rgb and rgb()");
			// In #aarrggbb the leading pair is alpha: 0x80 is 128, and 128 / 255 is about 0.502,
			// written as 0.5.
			Assert.AreEqual(new NColor().Parse("#80ff0000").ToRgba() + " " + new NColor().Parse("transparent").ToHex(), "rgba(255, 0, 0, 0.5) transparent", "#aarrggbb and transparent");
			Assert.AreEqual(new NColor().R(1).G(2).B(3).A(0.4).ToRgba(), "rgba(1, 2, 3, 0.4)", "R, G, B and A set the parts");
		}

		public void CssOnElements()
		{
			jQueryObject from = jQuery.FromHtml("<div style='color: rgb(0, 128, 0); width: 33px; padding-top: 4px'/>").AppendTo(Document.Body);
			jQueryObject to = jQuery.FromHtml("<span/>").AppendTo(Document.Body);
			Css.Clone(from, to, new string[] { "color" });
			Assert.IsTrue(to.GetCSS("color") == "rgb(0, 128, 0)" && to.GetCSS("width") != "33px", "Clone with names copies those");
			Css.Clone(from, to);
			Assert.AreEqual(to.GetCSS("display") + " " + to.GetCSS("width"), "block 33px", "Clone copies all of from's styles");
			// The text is split into property: value pairs. A value of null clears the inline
			// paddingTop, so the expected text ends with an empty part after the last space.
			Css.Fill(to, "color: rgb(1, 2, 3); width: 10px; padding-top: null");
			Assert.AreEqual(to.GetCSS("color") + " " + Css.Pint(to, "width") + " " + to[0].Style.GetField("paddingTop"), "rgb(1, 2, 3) 10 ", "Fill sets each property, null clears");
			Css.Fill(to, "background-image: url(" + Uri.Host + "/site/images/sizor.png)");
			// The whole url is expected back, so a colon inside a value must not cut it.
			Assert.AreEqual(to.GetCSS("background-image"), "url(\"" + Uri.Host + "/site/images/sizor.png\")", "Fill keeps a value with a colon in it");
			Css.ResetCss(to);
			Assert.AreEqual(to[0].Style.GetField("color") + "|" + to[0].Style.GetField("verticalAlign"), "|baseline", "ResetCss");
			from.Remove();
			to.Remove();
			// TrueId and TrueClass add # or . only when it is missing, giving "#a#b.c.d".
			// UnitsOf("12px") then adds "px".
			Assert.AreEqual(Css.TrueId("a") + Css.TrueId("#b") + Css.TrueClass("c") + Css.TrueClass(".d") + Css.UnitsOf("12px"), "#a#b.c.dpx", "TrueId, TrueClass and UnitsOf");
		}

		public void StylesAreAddedOnce()
		{
			int before = jQuery.Select("head style").Length;
			Css.AddStyleOnce("CssTestsOnce", ".CssTestsOnce { width: 7px; }");
			Css.AddStyleOnce("CssTestsOnce", ".CssTestsOnce { width: 8px; }");
			Css.AddStyleOnce(".CssTestsOnce2 { width: 9px; }");
			Css.AddStyleOnce(".CssTestsOnce2 { width: 9px; }");
			// The two named calls share a name and the two unnamed calls share their text, so only
			// two new style tags are expected.
			Assert.AreEqual(jQuery.Select("head style").Length - before, 2, "AddStyleOnce adds a style once per name");
			Css.AddStyle(".CssTestsImg { background-image: url(%PluginUrl%images/sizor.png); }");
			Assert.IsTrue(jQuery.Select("head style").Last().GetHtml().IndexOf(Dirt.PluginUrl + "images/sizor.png") > 0, "AddStyle puts in the plugin url");
			Css.AddStyleTag("/site/test/fixtures/style.css?tag");
			Assert.AreEqual(jQuery.Select("head link[href='/site/test/fixtures/style.css?tag']").Length, 1, "AddStyleTag");
		}

		public void BorderAndPaddingFromCss()
		{
			Dictionary css = new Dictionary("border-style", "solid", "border-width", "3", "padding-top", "4", "padding-bottom", "5", "padding-left", "1", "padding-right", "2");
			Assert.AreEqual(Css.BorderWidth(css), 3, "BorderWidth");
			Assert.AreEqual(Css.BorderWidth(new Dictionary("border-style", "none", "border-width", "3")), 0, "no border style, no width");
			Assert.AreEqual(Css.BorderWidth(new Dictionary("border-style", "solid"), 2), 2, "the default width");
			// For css, PaddingHorz is 1 + 2 = 3 and PaddingVert is 4 + 5 = 9, so 3 + 9 * 10 = 93
			// checks both in one number.
			Assert.AreEqual(Css.PaddingHorz(css) + Css.PaddingVert(css) * 10, 93, "PaddingHorz and PaddingVert");
			Assert.AreEqual(Css.PaddingTop(new Dictionary(), 7) + Css.PaddingLeft(new Dictionary()), 7, "a default padding, else 0");
			// The 4 + 5 of padding plus the 3 px border at top and bottom gives 15.
			Assert.AreEqual(Css.OffsetVert(css, 0), 15, "OffsetVert is the paddings and both borders");
		}

		public void EncoderRoundTrips()
		{
			// The text mixes characters of two, three and four UTF-8 bytes, one of them a
			// surrogate pair. It then adds 150 characters of repeated abc for LZW to compress.
			string text = "Grüße, ☀ 日本語 😀 " + Strings.Times(50, "abc");
			string lzw = Encoder.LzwEncode(text);
			Assert.IsTrue(lzw.Length < text.Length, "LZW shortens repeated text");
			Assert.AreEqual(Encoder.LzwDecode(Encoder.Decode64(Encoder.Encode64(lzw))), text, "LZW and base64 round-trip Unicode");
			Assert.AreEqual(Encoder.Encode64("é"), "w6k=", "base64 is over UTF-8");
			Assert.AreEqual(Encoder.Decode64(Encoder.Encode64(text)), text, "base64 round-trips Unicode");
		}
	}
}
