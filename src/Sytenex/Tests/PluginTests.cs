/*
 * Exercises the jQuery plugin helpers on elements built in the page: content and field-value
 * conversion, event swallowing, placement and sizing, selection and link toggling, fades, the
 * expando list, and the static helper functions. Most tests make their elements with J and remove
 * them at the end, so later tests start from a bare body. The fade test is asynchronous. It calls
 * WaitForAsyncCompletion and resumes the engine inside its last timer callback, so its cleanup
 * runs there and not at the end of the method.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Html;
using System.Serialization;
using System.Testing;
using jQueryApi;
using Sytenex.Classes;

namespace Sytenex.Tests
{
	[SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Tests don't have internal consumers. They're only compiled into .test.js scripts.")]
	internal sealed class PluginTests : TestClass
	{
		/// <summary>
		/// Appends the parsed markup to the body before wrapping it in the plugin, so the element
		/// is in the document where the browser styles it, measures it and lets it take events.
		/// </summary>
		static Jewl J(string html) { return jQuery.FromHtml(html).AppendTo(Document.Body).Plugin<Jewl>(); }

		public void ContentGoesInAndOut()
		{
			Jewl text = J("<input type='text'/>"), area = J("<textarea/>"), box = J("<input type='checkbox'/>"), div = J("<div/>");
			text.SetContent("t");
			area.SetContent("a");
			box.SetContent("true");
			div.SetContent("<b>d</b>");
			// The joined result traces each round trip: t, a, true for the checked box, and the
			// div's content read back as markup, not as text.
			Assert.AreEqual(text.GetContent() + area.GetContent() + box.GetContent() + div.GetContent(), "tatrue<b>d</b>", "SetContent and GetContent for each kind of element");
			Assert.IsTrue(text.GetAttribute("value") == "t" && area.GetHtml() == "a", "the markup holds the content too");
			// Setting false on a box that was true checks that content can turn a checkbox off as
			// well as on.
			box.SetContent("false");
			Assert.AreEqual(box.GetContent(), "false", "a checkbox is cleared");
			text.Remove(); area.Remove(); box.Remove(); div.Remove();
		}

		public void FieldValuesConvertMarkupBothWays()
		{
			Jewl area = J("<textarea/>"), div = J("<div/>"), box = J("<input type='checkbox'/>"), pass = J("<input type='password'/>");
			// Round trip from stored markup to edit text and back: br becomes a newline, &amp; and
			// &lt;x&gt; decode to plain characters, and the allowed b tag survives both ways.
			area.FValueString("one<br>two &amp; <b>three</b> &lt;x&gt;");
			Assert.AreEqual(area.GetValue(), "one\ntwo & <b>three</b> <x>", "FValueString turns markup into edit text");
			Assert.AreEqual(area.GetFValue(), "one<br>two &amp; <b>three</b> &lt;x&gt;", "GetFValue turns it back, keeping allowed tags");
			// Expected trace: the outer spaces are trimmed, the double space keeps one space as
			// &nbsp;, the smile and line words become numeric character references, and the CR LF
			// pair becomes a single br.
			area.Value(" a  b <smile><line>\r\nc ");
			Assert.AreEqual(area.GetFValueString(), "a&nbsp; b &#9786;&#8212;<br>c", "spaces, symbols and line breaks");
			// The edit form keeps the trailing space that the value form above trims.
			Assert.AreEqual(area.GetFEditString(), "a&nbsp; b &#9786;&#8212;<br>c ", "GetFEditString keeps a typed end space");
			area.Value("x <right>y");
			Assert.AreEqual(area.GetFValue(), "x <span style=\"float:right\">y</span><br>", "<right> floats the rest of the line");
			// Feeding the stored form back in checks that the float span turns back into the right
			// word and the closing br into a final newline.
			area.FValueString((string)area.GetFValue());
			Assert.AreEqual(area.GetValue(), "x <right>y\n", "and comes back as <right>");
			div.FValue(null);
			box.FValue(true);
			pass.FValueString("p&amp;");
			// The casts to object make these reference comparisons; the password's markup string
			// is expected to pass through unconverted.
			Assert.IsTrue(div.GetHtml() == "" && box.GetFValue() == (object)true && pass.GetFValue() == (object)"p&amp;", "FValue of null, a checkbox, and a password kept as it is");
			// A selector that matches nothing yields an empty string, not a failure.
			Assert.AreEqual(jQuery.Select(".NoSuchField").Plugin<Jewl>().GetFValue(), "", "no element, no value");
			div.Html("a <i>b</i>");
			div.VertHtml();
			Assert.AreEqual(div.GetHtml(), "a <i>b</i>", "VertHtml puts the html through the browser and back");
			area.Remove(); div.Remove(); box.Remove(); pass.Remove();
		}

		public void EventsAndMouse()
		{
			int doc = 0, fn = 0;
			// Counts the click, mousedown and dblclick events that reach the document; the
			// PluginTest namespace lets the test unbind only its own handlers later.
			jQuery.Document.Bind("click.PluginTest mousedown.PluginTest dblclick.PluginTest", e => { doc++; });
			Jewl swallow = J("<div/>");
			swallow.SwallowAllMouseEvents();
			swallow.Click();
			swallow.Trigger("mousedown");
			swallow.Trigger("dblclick");
			Jewl click = J("<div/>");
			// Count trace: the swallowing div lets none of its three events reach the document, so
			// doc stays 0; this div lets mousedown through (doc 1) and runs its handler on click
			// (fn 1) without passing the click on, giving 1 1.
			click.SwallowClick(e => { fn++; });
			click.Trigger("mousedown");
			click.Click();
			jQueryEvent ev = StateTests.Key(1, new Dictionary());
			Assert.AreEqual(click.EndEvent(ev), click, "EndEvent returns the element");
			jQuery.Document.Unbind(".PluginTest");
			Assert.AreEqual(doc + " " + fn, "1 1", "swallowed events stop at the element; SwallowClick still runs its handler");
			// Script.Literal calls the event's isDefaultPrevented and the plugin's info method
			// straight from script.
			Assert.IsTrue((bool)Script.Literal("{0}.isDefaultPrevented()", ev) && Script.Literal("{0}.info('x')", click) == click, "EndEvent cancels the event; Info gives back the element");
			swallow.Remove(); click.Remove();
		}

		public void PlacesAndSizes()
		{
			// Placed above the window and far past its right side, 30 by 20 with 2px padding, so
			// its outer width is 34.
			Jewl el = J("<div style='position:absolute;top:-50px;left:5000px;width:30px;height:20px;padding:2px;font-size:13px;border-radius:4px'/>");
			el.FitIntoWindow();
			// Expected trace: top -50 is pulled to 0px, and left 5000 is pulled back until the
			// right edge meets the window edge, so window width minus outer width minus left is 0.
			Assert.AreEqual(el.GetCSS("top") + " " + (jQuery.Window.GetInnerWidth() - el.GetOuterWidth() - Css.Pint(el, "left")), "0px 0", "FitIntoWindow pulls an element into the window");
			Dictionary css = el.CloneEditCSS();
			// The copy reports top as 0 after fitting and width as the outer 34 with padding,
			// while font size and padding keep their px units.
			Assert.AreEqual(css["position"] + " " + css["top"] + " " + css["width"] + " " + css["font-size"] + " " + css["padding-left"], "absolute 0 34 13px 2px", "CloneEditCSS");
			el.CopyRadius(new Dictionary("border-radius", "4"), 2);
			// The expected 6px is the given radius 4 plus the extra 2; CssInt still reads the
			// inner width of 30.
			Assert.AreEqual(el.GetCSS("border-top-left-radius") + " " + el.CssInt("width"), "6px 30", "CopyRadius and CssInt");
			// Gives the wrapper class absolute positioning, which the check on the wrapper's
			// offset top of 77 relies on.
			Css.AddStyleOnce(".GigMu { position: absolute; }");
			Jewl target = J("<p style='position:absolute;top:77px;left:33px;margin:0'>t</p>");
			Jewl menu = J("<div>m</div>");
			bool off = false;
			// GearsOff holds an action that the mouseleave removal is expected to call; off
			// records that it ran.
			menu.Data("GearsOff", (Action)(() => { off = true; }));
			menu.CloneToBody(target);
			Assert.IsTrue(menu.Parent().Is(".GigMu.MenuZee") && menu.Parent().GetOffset().Top == 77, "CloneToBody shows the element in a wrapper at the target");
			menu.Trigger("mouseleave");
			Assert.IsTrue(off && menu.Parent().Length == 0 && jQuery.Select(".GigMu").Length == 0, "and takes it away on mouseleave");
			// A second clone checks that the mouseleave removal is set up again for each new
			// wrapper.
			menu.CloneToBody(target);
			menu.Trigger("mouseleave");
			Assert.AreEqual(jQuery.Select(".GigMu").Length, 0, "a later clone's wrapper goes too");
			el.Remove(); target.Remove();
		}

		public void SelectionLinksAndFades()
		{
			Jewl area = J("<textarea>abcdef</textarea>");
			// Selects characters 2 to 4 of abcdef, which is cd.
			area[0].SetField("selectionStart", 2);
			area[0].SetField("selectionEnd", 4);
			Dictionary sel = area.GetSelection();
			Assert.AreEqual(sel["start"] + "-" + sel["end"], "2-4", "GetSelection");
			Helpers.InsertText(area, "XY");
			// Trace: cd is replaced by XY, giving abXYef, and the caret lands after the insert at
			// 2 + 2 = 4.
			Assert.AreEqual(area.GetValue() + " " + area[0].GetField("selectionStart"), "abXYef 4", "InsertText replaces the selection");
			area.CarotToEnd();
			Assert.AreEqual(area[0].GetField("selectionStart") + " " + area[0].GetField("selectionEnd"), "6 6", "CarotToEnd");
			Jewl a = J("<a href='/x'>x</a>");
			a.DisableLink(true, "off");
			Assert.IsTrue(a.GetAttribute("href") == null && a.GetAttribute("title") == "off", "DisableLink takes the href away");
			a.DisableLink(false, "on");
			Assert.AreEqual(a.GetAttribute("href"), "/x", "and gives it back");
			Jewl fader = J("<div>f</div>");
			int before = FileBlobBase.SvCnt;
			// In the fade-out callback the count is one above the start. FadeInW is then checked
			// after 200ms, well past its 20ms length, by which time the count is back and the div
			// shows again.
			fader.FadeOutW(20, () => {
				Assert.AreEqual(FileBlobBase.SvCnt, before + 1, "FadeOutW counts the fade while its callback runs");
				fader.FadeInW(20, null);
				Window.SetTimeout(() => {
					Assert.IsTrue(FileBlobBase.SvCnt == before && fader.Is(":visible"), "FadeInW, and the count is back");
					area.Remove(); a.Remove(); fader.Remove();
					TestEngine.ResumeOnAsyncCompleted();
				}, 200);
			});
			TestEngine.WaitForAsyncCompletion();
		}

		public void ExpandoOpensAndCloses()
		{
			jQueryObject dl = jQuery.FromHtml("<dl><dt>Title</dt><dd>Body</dd></dl>").AppendTo(Document.Body);
			dl.Plugin<ExpandoObject>().Expando();
			jQueryObject mark = dl.Find(".expandoPluginMark");
			// The default expando starts closed, with a ► mark as the first child of the dt, and
			// each click on the mark switches the dd and the mark between hidden with ► and shown
			// with ▼.
			Assert.IsTrue(!dl.Find("dd").Is(":visible") && mark.GetHtml() == "►" && dl.Find("dt").Children().First()[0] == mark[0], "a closed list with its mark on the left");
			mark.Click();
			Assert.IsTrue(dl.Find("dd").Is(":visible") && mark.GetHtml() == "▼", "a click opens it");
			mark.Click();
			Assert.IsTrue(!dl.Find("dd").Is(":visible") && mark.GetHtml() == "►", "another closes it");
			jQueryObject right = jQuery.FromHtml("<dl><dt>T</dt><dd>B</dd></dl>").AppendTo(Document.Body);
			ExpandoOptions opts = new ExpandoOptions();
			// These options start the list open, put the mark last in the dt, and let a click
			// anywhere on the title toggle it.
			opts.side = "right";
			opts.initiallyClosed = false;
			opts.fullSurface = true;
			right.Plugin<ExpandoObject>().Expando(opts);
			Assert.IsTrue(right.Find("dd").Is(":visible") && right.Find("dt").Children().Last().GetHtml() == "▼", "options: open, mark on the right");
			right.Find("dt").Click();
			Assert.IsFalse(right.Find("dd").Is(":visible"), "with fullSurface the whole title toggles");
			// Two title and body pairs check that the first mark still toggles its own body when
			// there is more than one title.
			jQueryObject two = jQuery.FromHtml("<dl><dt>A</dt><dd>a</dd><dt>B</dt><dd>b</dd></dl>").AppendTo(Document.Body);
			two.Plugin<ExpandoObject>().Expando();
			jQueryObject first = two.Find(".expandoPluginMark").First();
			first.Click();
			bool opened = two.Find("dd").First().Is(":visible") && first.GetHtml() == "▼";
			first.Click();
			Assert.IsTrue(opened && !two.Find("dd").First().Is(":visible") && first.GetHtml() == "►", "with two titles the first title's mark opens and closes too");
			dl.Remove(); right.Remove(); two.Remove();
		}

		public void HelpersAndText()
		{
			string got = "";
			// ClosureEv binds null, x and 2 to a, b and c, and the handler it returns takes only
			// the event; calling it with Which 9 gives 9:x:2.
			jQueryEventHandler h = Helpers.ClosureEv((e, a, b, c) => { got = e.Which + ":" + b + ":" + c; }, null, "x", 2);
			h(StateTests.Key(9, new Dictionary()));
			Assert.AreEqual(got, "9:x:2", "ClosureEv closes over its arguments");
			// MethodName keeps the part after the last dot; the second half checks the stored name
			// of RetrieveBlobStringAw.
			Assert.AreEqual(Helpers.MethodName("a.b.c") + " " + FileBlobBase.RetrieveBlobStringAwName, "c retrieveBlobStringAw", "MethodName");
			// Merge trace: x stays 1, o gains r next to p, the lists merge by index so 1 becomes 9
			// and the object at index 1 gains s next to q, and y is added.
			object merged = Helpers.ClassExtend(Json.Parse("{\"x\":1,\"o\":{\"p\":1},\"l\":[1,{\"q\":1}]}"), Json.Parse("{\"o\":{\"r\":2},\"l\":[9,{\"s\":3}],\"y\":\"n\"}"));
			Assert.AreEqual(Json.Stringify(merged), "{\"x\":1,\"o\":{\"p\":1,\"r\":2},\"l\":[9,{\"q\":1,\"s\":3}],\"y\":\"n\"}", "ClassExtend merges deeply");
			// A source that is not an object replaces the target, and ListExtend with a null
			// target builds a new list from the source.
			Assert.IsTrue(Helpers.ClassExtend(1, "b") == (object)"b" && Json.Stringify(Helpers.ListExtend(null, (List<object>)Json.Parse("[1]"))) == "[1]", "a plain value replaces; ListExtend starts a list");
			Assert.AreEqual(Json.Stringify(Helpers.ClassExtend(Json.Parse("{\"title\":\"Shop\"}"), Json.Parse("{\"colors\":{\"bg\":\"navy\"}}"))) + Json.Stringify(Helpers.ListExtend(null, (List<object>)Json.Parse("[{\"w\":1}]"))),
				"{\"title\":\"Shop\",\"colors\":{\"bg\":\"navy\"}}[{\"w\":1}]", "an object that the target lacks is made and filled");
			Script.Literal("window.HelperA = { a: 1 }; window.HelperB = { b: 2 }");
			// StaticInheritClass is expected to leave both global names pointing at one object
			// that holds both a and b.
			Helpers.StaticInheritClass("HelperA", "HelperB");
			Assert.IsTrue((bool)Script.Literal("window.HelperA === window.HelperB && window.HelperB.a === 1 && window.HelperB.b === 2"), "StaticInheritClass");
			jQueryObject p = jQuery.FromHtml("<p>pick me</p>").AppendTo(Document.Body);
			// Selects the paragraph's text with the DOM Range API, so GetSelectedText has a real
			// page selection to read; the selection is cleared again afterwards.
			Script.Literal("var r = document.createRange(); r.selectNodeContents({0}[0]); getSelection().removeAllRanges(); getSelection().addRange(r)", p);
			Assert.AreEqual(Text.GetSelectedText(), "pick me", "GetSelectedText");
			Script.Literal("getSelection().removeAllRanges()");
			p.Remove();
			// Stubs a global Test whose addInstance records the class it is handed, so the test
			// can see which AddInstance call got through.
			Script.Literal("window.Test = { addInstance: function (c) { window.TestAdded = c; } }");
			TestInstance.AddInstance("first");
			TestInstance.TheTest = "on";
			// Only this call runs while TheTest is set, so only second is recorded; TheTest goes
			// back to null afterwards.
			TestInstance.AddInstance("second");
			TestInstance.TheTest = null;
			Assert.AreEqual(Script.Literal("window.TestAdded"), "second", "AddInstance hands the class on only while a test runs");
		}
	}
}
