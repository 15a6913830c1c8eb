/*
 * Exercises DomElement, Cluster and Actor against the live page. It covers building and binding
 * elements, key handlers, small checks, deferred and polled calls, scrolling and jar animations,
 * focus, the nested hider, spinner and glass overlays, and an actor that follows the mouse and
 * replays frames. Mouse builds the jQuery events that these tests and FormTests trigger.
 * Asynchronous tests end through ResumeOnAsyncCompleted in a timer or an Await step.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Html;
using System.Testing;
using Awaiter;
using jQueryApi;
using Sytenex.Classes;

namespace Sytenex.Tests
{
	/// <summary>An actor that reports when the mouse stops.</summary>
	internal class Follower : Actor
	{
		/// <summary>
		/// The number of times WhenMouseStops has run.
		/// </summary>
		public int Stops;
		/// <summary>
		/// Exposes Acting to the tests, which poll it to wait until Shake is over.
		/// </summary>
		public bool IsActing { get { return Acting; } }
		/// <summary>
		/// Setting TrackingDone is what ends a pending WaitTrackingDoneAw, so WaitAw finishes after
		/// the first stop.
		/// </summary>
		public override void WhenMouseStops() { Stops++; TrackingDone = true; }
		public void WaitAw(Await awp) { WaitTrackingDoneAw(awp); }
	}

	[SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Tests don't have internal consumers. They're only compiled into .test.js scripts.")]
	internal sealed class PageTests : TestClass
	{
		/// <summary>
		/// Builds a jQuery event of the given type with pageX and pageY set, then copies the
		/// entries of more over them. This lets more add keys such as shiftKey, target or offsetX.
		/// </summary>
		public static jQueryEvent Mouse(string type, int x, int y, Dictionary more)
		{
			return (jQueryEvent)Script.Literal("jQuery.Event({0}, jQuery.extend({ pageX: {1}, pageY: {2} }, {3}))", type, x, y, more);
		}

		public void DomElementBuildsAndBinds()
		{
			// Each builder call returns the DomElement, so the calls chain. In the expected html,
			// em was prepended last so it comes first, u comes before the Html content, and b was
			// appended at the end.
			DomElement de = new DomElement().FromHtml("<div class='DeTest'/>").AddClass("More").Attribute("title", 5).Html("<i>x</i>");
			de.AppendTo("body");
			de.Append(new DomElement().FromHtml("<b>c</b>")).Prepend(jQuery.FromHtml("<u/>"));
			new DomElement().FromHtml("<em/>").PrependTo(de);
			new DomElement().FromHtml("<s class='DeAfter'/>").InsertAfter(de.Element);
			Assert.AreEqual(DomElement.OuterHtml(de.Element), "<div class=\"DeTest More\" title=\"5\"><em></em><u></u><i>x</i><b>c</b></div>", "the builder");
			Assert.IsTrue(de.Select("b").GetHtml() == "c" && de.Element.Next("s").Length == 1, "Select looks inside; InsertAfter places after");
			object got = "none";
			DomElement.Bind("DeEv", (e, arg) => { got = arg; });
			DomElement.Bind("DeEv", (e, arg) => { got = "second:" + arg; });
			DomElement.Trigger("DeEv", "v");
			// Binding the same event name twice keeps only the second handler, so got shows
			// "second:v" and never "v".
			Assert.AreEqual(got, "second:v", "Bind keeps one handler a name, and Trigger hands it the argument");
			DomElement.Trigger("DeEv");
			// With no argument the handler's arg is undefined, which string concatenation writes
			// as "undefined".
			Assert.AreEqual(got, "second:undefined", "Trigger with no argument hands none");
			de.ClearElement();
			Assert.AreEqual(de.Element.GetHtml(), "", "ClearElement empties");
			de.Element.Remove();
			jQuery.Select(".DeAfter").Remove();
		}

		public void KeyEventsOfAnElement()
		{
			DomElement de = new DomElement();
			string keys = "";
			de.AddKeyEvent(13, e => { keys += "ctrl-enter,"; }, new Dictionary("ctrlKey", true));
			de.EscapeKeyAction(e => { keys += "esc,"; });
			// Trace of keys: plain Enter lacks ctrlKey and adds nothing, Ctrl+Enter adds
			// ctrl-enter, and Escape adds esc. The second EscapeKeyAction replaces the first and
			// adds esc2. After both handlers are set to null, the last two keys add nothing.
			jQuery.Document.Trigger(StateTests.Key(13, new Dictionary()));
			jQueryEvent ctrlEnter = StateTests.Key(13, new Dictionary("ctrlKey", true));
			jQuery.Document.Trigger(ctrlEnter);
			jQuery.Document.Trigger(StateTests.Key(27, new Dictionary()));
			de.EscapeKeyAction(e => { keys += "esc2,"; });
			jQuery.Document.Trigger(StateTests.Key(27, new Dictionary()));
			de.AddKeyEvent(13, null);
			de.AddKeyEvent(27, null);
			jQuery.Document.Trigger(StateTests.Key(13, new Dictionary("ctrlKey", true)));
			jQuery.Document.Trigger(StateTests.Key(27, new Dictionary()));
			Assert.AreEqual(keys, "ctrl-enter,esc,esc2,", "a key event fires only with its qualifiers, a new one replaces it, until removed");
			// ctrlEnter is kept in a variable so its propagation flag can be read after it was
			// handled.
			Assert.IsTrue((bool)Script.Literal("{0}.isPropagationStopped()", ctrlEnter), "a handled key event is cancelled");
			// ObjectsHave checks only the first dictionary's keys against the second. {a:1} is
			// found in {a:1,b:2} but not in {a:2}, and an empty first matches even a null second.
			Assert.IsTrue(de.ObjectsHave(new Dictionary("a", 1), new Dictionary("a", 1, "b", 2)) && !de.ObjectsHave(new Dictionary("a", 1), new Dictionary("a", 2)) && de.ObjectsHave(new Dictionary(), null), "ObjectsHave compares the first object's keys");
		}

		public void SmallRules()
		{
			string a = DomElement.LclId, b = DomElement.LclId;
			// The two ids share the part before the first x and differ after it.
			Assert.IsTrue(a != b && a.Substr(0, a.IndexOf("x")) == b.Substr(0, b.IndexOf("x")), "LclId counts up from one load time");
			Assert.IsTrue(DomElement.IsValidName(" a ") && !DomElement.IsValidName(null) && !DomElement.IsValidNames("a", " ") && DomElement.CleanName(" a ") == "a", "names");
			Assert.IsTrue(DomElement.HasClass("a bc", "bc") && !DomElement.HasClass("abc", "bc") && DomElement.RegMe("/x+/").Test("xx"), "HasClass and RegMe");
			// NotFail rejects only false. NotFailOrEmpty also rejects "" and null but accepts 0.
			Assert.IsTrue(!DomElement.NotFail(false) && DomElement.NotFail(null) && DomElement.NotFail(""), "NotFail fails only false");
			Assert.IsTrue(!DomElement.NotFailOrEmpty("") && !DomElement.NotFailOrEmpty(false) && !DomElement.NotFailOrEmpty(null) && DomElement.NotFailOrEmpty(0), "NotFailOrEmpty");
			Assert.IsTrue(DomElement.IsjQueryObject(jQuery.Select("body")) && !DomElement.IsjQueryObject(new Dictionary()), "IsjQueryObject");
			int[] dim = DomElement.GetCodeDim("<div style='width:50px;height:20px;position:absolute'/>");
			Assert.AreEqual(dim[0] + "x" + dim[1], "50x20", "GetCodeDim measures markup");
			Assert.IsTrue(DomElement.WindowWidth() > 0 && DomElement.WindowWidth() <= Window.Self.InnerWidth && DomElement.WindowHeight() > 0 && DomElement.WindowHeight() <= Window.Self.InnerHeight && DomElement.DocumentWidth() >= DomElement.WindowWidth(), "window and document sizes");
			jQueryObject spot = jQuery.FromHtml("<div style='position:absolute;top:30px;left:40px;width:20px;height:20px'/>").AppendTo(Document.Body);
			// The point 45,35 lies inside the div, which spans 40 to 60 across and 30 to 50 down.
			Assert.AreEqual(DomElement.ElementFromPoint(45, 35), spot[0], "ElementFromPoint");
			DomElement.Unselectable(spot);
			Assert.AreEqual(spot[0].GetField("unselectable"), "on", "Unselectable");
			spot.Remove();
		}

		public void DeferAndWaitOn()
		{
			string order = "";
			// Trace of order: Defer with -1 runs at once and adds "now,", while the plain Defer
			// waits. "after," is added next. WaitOn with a selector that already matches calls
			// back at once with one match, adding "1,". Only then does "later," run.
			DomElement.Defer(() => { order += "now,"; }, -1);
			DomElement.Defer(() => { order += "later,"; });
			order += "after,";
			jQuery.FromHtml("<i class='WaitOnTest'/>").AppendTo(Document.Body);
			DomElement.WaitOn((jQueryObject found) => { order += found.Length + ","; }, ".WaitOnTest");
			bool ready = false;
			Window.SetTimeout(() => { ready = true; }, 100);
			// This WaitOn has no maxWait and polls ready, which the timer sets after 100 ms. The
			// nested WaitOn's condition is never true, so it can end only at its 50 ms limit.
			DomElement.WaitOn(() => {
				Assert.AreEqual(order, "now,after,1,later,", "Defer -1 runs at once, else later; a selector condition that holds hands its matches at once");
				Assert.IsTrue(ready, "WaitOn with no maxWait waits for its condition");
				jQuery.Select(".WaitOnTest").Remove();
				DomElement.WaitOn(() => {
					Assert.IsTrue(true, "WaitOn gives up after maxWait");
					TestEngine.ResumeOnAsyncCompleted();
				}, () => false, 50);
			}, () => ready);
			TestEngine.WaitForAsyncCompletion();
		}

		public void ScrollingAndJars()
		{
			// The 3000 px div makes the page tall enough to scroll far, which spans 2000 to 2010,
			// into view.
			jQueryObject tall = jQuery.FromHtml("<div style='height:3000px'/>").AppendTo(Document.Body);
			jQueryObject far = jQuery.FromHtml("<p style='position:absolute;top:2000px;height:10px;margin:0'>far</p>").AppendTo(Document.Body);
			DomElement de = new DomElement().FromHtml("<div><span class='Jar'>j</span><span class='Jar'>k</span></div>");
			// The two .Jar spans are what the fade and slide steps act on; once both are removed,
			// HideJar hides the element itself. FadeOutAw of 30 ms plus Sleep(50) must take at
			// least 80 ms, so the chain waits for the fade once before sleeping.
			de.Element.AppendTo(Document.Body);
			long start = 0;
			// ScrollInViewAw is expected to bring far's bottom, 2010, to 5 px above the window's
			// bottom. The second call, with far already in view, must still finish. ScrollToAw is
			// expected to stop at 1998, 2 px above far's top.
			new Await()
				.AddAw(DomElement.ScrollToPosAw, 500)
				.AddDx(aw => { Assert.AreEqual(DomElement.DocumentScrollTop(), 500, "ScrollToPosAw"); })
				.AddDl(aw => DomElement.ScrollInViewAw(aw, far))
				.AddDx(aw => { Assert.AreEqual(DomElement.DocumentScrollTop(), 2010 - DomElement.WindowHeight() + 5, "ScrollInViewAw brings the element's bottom into view"); })
				.AddDl(aw => DomElement.ScrollInViewAw(aw, far))
				.AddAw(de.ScrollToAw, far)
				.AddDx(aw => { Assert.AreEqual(DomElement.DocumentScrollTop(), 1998, "ScrollToAw goes to the element's top"); start = new Date().GetTime(); })
				.AddAw(de.FadeOutAw, 30)
				.Sleep(50)
				.AddDx(aw => { Assert.IsTrue(de.Element.Is(":visible") && !de.Select(".Jar").Is(":visible") && new Date().GetTime() - start >= 80, "FadeOutAw fades the jars only, and is done once for both"); de.ShowJar(); })
				.AddAw(de.SlideUpAw, 30)
				.AddDx(aw => { Assert.IsFalse(de.Select(".Jar").Is(":visible"), "SlideUpAw"); })
				.AddAw(de.SlideDownAw, 30)
				.AddDx(aw => { Assert.IsTrue(de.Select(".Jar").Is(":visible"), "SlideDownAw"); de.HideJar(); })
				.AddAw(de.FadeInAw, 30)
				.AddDx(aw => { Assert.IsTrue(de.Select(".Jar").Is(":visible"), "HideJar, then FadeInAw"); de.Select(".Jar").Remove(); de.HideJar(); })
				.AddDx(aw => { Assert.IsFalse(de.Element.Is(":visible"), "with no jar the element itself"); })
				.AddAw(de.RemoveAw)
				.AddDx(aw => {
					Assert.AreEqual(de.Element.Parent().Length, 0, "RemoveAw");
					tall.Remove();
					far.Remove();
					// Scrolls back to the body's top so later tests start unscrolled.
					DomElement.ScrollToElement(jQuery.Select("body"));
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void FocusAndTargets()
		{
			// The input is 200x20 at 20,10, so the CalcTargets check below works with round
			// numbers.
			jQueryObject input = jQuery.FromHtml("<input style='position:absolute;top:10px;left:20px;width:200px;height:20px'/>").AppendTo(Document.Body);
			int clicks = 0;
			input.Click(e => { clicks++; });
			DomElement.FocusElement(input);
			// Focus is checked in 20 ms timers, after the browser has handled it. Focus on a new
			// DomElement is expected to take effect only after the current event.
			Window.SetTimeout(() => {
				Assert.IsTrue(Script.Literal("document.activeElement") == input[0] && clicks == 1, "FocusElement focuses and clicks");
				DomElement.Unfocus();
				Assert.AreEqual(Script.Literal("document.activeElement.id"), "OtherFocus", "Unfocus moves focus to the hidden target");
				new DomElement().Focus(input);
				Window.SetTimeout(() => {
					Assert.AreEqual(Script.Literal("document.activeElement"), input[0], "Focus focuses after the event");
					TargetEvent t = DomElement.CalcTargets(Mouse("click", 70, 15, new Dictionary("target", input[0], "offsetX", 50, "offsetY", 5)));
					// offsetX 50 of the 200 px width is 0.25, and offsetY 5 of the 20 px height is
					// also 0.25.
					Assert.AreEqual(t.OffsetX + "," + t.OffsetY + "," + t.TargetX + "," + t.TargetY, "50,5,0.25,0.25", "CalcTargets");
					input.Remove();
					TestEngine.ResumeOnAsyncCompleted();
				}, 20);
			}, 20);
			TestEngine.WaitForAsyncCompletion();
		}

		public void HiderNestsAndSwallowsClicks()
		{
			// Hider calls nest. Two on calls share one #HiderSurface, which keeps the 0.3 opacity
			// of the first, and the surface goes only when a second off balances them.
			jQueryObject h1 = Cluster.Hider(true, 0.3);
			jQueryObject h2 = Cluster.Hider(true);
			Assert.IsTrue(jQuery.Select("#HiderSurface").Length == 1 && h1[0] == h2[0] && h1.GetCSS("opacity") == "0.3", "nested Hider calls share one surface");
			int clicks = 0;
			jQuery.Document.Bind("click.HiderTest", e => { clicks++; });
			// The click is triggered on the surface itself, so a document handler that counts
			// nothing shows that the surface stops it from bubbling.
			h1.Click();
			jQuery.Document.Unbind("click.HiderTest");
			Assert.AreEqual(clicks, 0, "the hider swallows clicks");
			Cluster.Hider(false);
			Assert.AreEqual(jQuery.Select("#HiderSurface").Length, 1, "an inner Hider(false) keeps it");
			Assert.IsTrue(Cluster.Hider(false) == null && jQuery.Select("#HiderSurface").Length == 0, "the last one removes it");
			Follower a = new Follower();
			a.FromHtml("<div/>");
			// HiderAw(true) is expected to raise the actor's element with AboveHider over a new
			// surface, and HiderAw(false) to undo both.
			new Await()
				.AddAw(a.HiderAw, true)
				.AddDx(aw => { Assert.IsTrue(a.Element.Is(".AboveHider") && jQuery.Select("#HiderSurface").Length == 1, "HiderAw raises the element above the hider"); })
				.AddAw(a.HiderAw, false)
				.AddDx(aw => {
					Assert.IsTrue(!a.Element.Is(".AboveHider") && jQuery.Select("#HiderSurface").Length == 0, "and lowers it");
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void SpinnerFollowsItsEvent()
		{
			// The Spinner event and Cluster.Spinner each count one on, so two offs are needed. The
			// third off, at zero, must not leave a count below zero, and the two Hider pairs that
			// follow check this.
			jQuery.Document.Trigger("Spinner", true);
			Cluster.Spinner(true);
			Cluster.SpinnerMsg("Busy");
			Assert.IsTrue(jQuery.Select("#HiderSpinner").Length == 1 && jQuery.Select("#HiderSurface").Length == 1, "the Spinner event and Spinner nest on one spinner");
			Assert.AreEqual(jQuery.Select("#HiderSpinner img").GetAttribute("src") + " " + jQuery.Select("#HiderSpinner p").GetHtml(), Dirt.SytenexPluginUrl + "images/fbloading.gif Busy", "the spinner picture and its message");
			Cluster.Spinner(false);
			Assert.AreEqual(jQuery.Select("#HiderSpinner").Length, 1, "the inner off keeps it");
			jQuery.Document.Trigger("Spinner", false);
			Assert.AreEqual(jQuery.Select("#HiderSpinner, #HiderSurface").Length, 0, "the last off removes the spinner and its hider");
			jQuery.Document.Trigger("Spinner", false);
			Cluster.Hider(true);
			Cluster.Hider(true);
			bool one = jQuery.Select("#HiderSurface").Length == 1;
			Cluster.Hider(false);
			Cluster.Hider(false);
			Assert.IsTrue(one && jQuery.Select("#HiderSurface").Length == 0, "an extra off changes nothing, so the hider still nests");
			bool ready = false;
			Window.SetTimeout(() => { ready = true; }, 60);
			// SpinWaitOn shows the spinner at once, as the check after it shows. It removes the
			// spinner before its callback runs, once ready turns true after 60 ms.
			Cluster.SpinWaitOn(() => {
				Assert.IsTrue(ready && jQuery.Select("#HiderSpinner").Length == 0, "SpinWaitOn spins until its condition holds");
				TestEngine.ResumeOnAsyncCompleted();
			}, () => ready);
			Assert.AreEqual(jQuery.Select("#HiderSpinner").Length, 1, "SpinWaitOn spins while it waits");
			TestEngine.WaitForAsyncCompletion();
		}

		public void GlassClosesOnlyWithACallback()
		{
			int n = 0;
			// A second Glass call while one is up must still leave only one .VirtualGlass.
			Cluster.Glass();
			jQueryObject g = Cluster.Glass(e => { n++; });
			Assert.AreEqual(jQuery.Select(".VirtualGlass").Length, 1, "one glass at a time");
			Assert.AreEqual(Cluster.GlassCss("red")["width"], DomElement.DocumentWidth(), "GlassCss covers the document");
			// Trace of n: the click on the glass with a callback makes n 1 and removes that glass.
			// GlassStay lets GlassOff call the next callback, making n 2, but keep the glass.
			// GlassOff(true) then removes it without a call, so n stays 2.
			g.Trigger(Mouse("mousedown", 1, 1, new Dictionary()));
			Assert.IsTrue(n == 1 && jQuery.Select(".VirtualGlass").Length == 0, "a glass with a callback closes on a click and calls it");
			jQueryObject plain = Cluster.Glass();
			plain.Trigger(Mouse("mousedown", 1, 1, new Dictionary()));
			Assert.AreEqual(jQuery.Select(".VirtualGlass").Length, 1, "a glass without one stays");
			Cluster.Glass(e => { n++; });
			Cluster.GlassStay();
			Cluster.GlassOff();
			Assert.IsTrue(n == 2 && jQuery.Select(".VirtualGlass").Length == 1, "GlassStay keeps the glass after its callback");
			Cluster.GlassStay(false);
			Cluster.GlassOff(true);
			Assert.IsTrue(n == 2 && jQuery.Select(".VirtualGlass").Length == 0, "GlassOff(true) removes it without the callback");
			Cluster.FlashWindow();
			Assert.AreEqual(jQuery.Select("#FlashGlass").Length, 1, "FlashWindow flashes");
			// The #FlashGlass of FlashWindow must be gone within 400 ms.
			Window.SetTimeout(() => {
				Assert.AreEqual(jQuery.Select("#FlashGlass").Length, 0, "and is gone");
				TestEngine.ResumeOnAsyncCompleted();
			}, 400);
			TestEngine.WaitForAsyncCompletion();
		}

		public void ActorFollowsTheMouseAndStops()
		{
			Follower f = new Follower();
			// The 5x5 absolute div is what FollowMouse moves to the pointer.
			f.FromHtml("<div style='position:absolute;width:5px;height:5px'/>").AppendTo("body");
			f.FollowMouse();
			jQuery.Window.Trigger(Mouse("mousemove", 40, 60, new Dictionary()));
			// WaitAw ends when WhenMouseStops first sets TrackingDone, so the chain pauses until
			// the single move to 40,60 is judged a stop.
			new Await()
				.AddAw(f.WaitAw)
				.AddDx(aw => {
					Assert.AreEqual(f.Element.GetCSS("left") + " " + f.Element.GetCSS("top") + " " + f.Stops, "40px 60px 1", "the actor follows, and a stop is reported once");
					f.UnfollowMouse();
					jQuery.Window.Trigger(Mouse("mousemove", 90, 90, new Dictionary()));
				})
				.Sleep(700)
				.AddDx(aw => {
					// After UnfollowMouse, the move to 90,90 must not shift the div or, over the
					// 700 ms Sleep, add a stop.
					Assert.AreEqual(f.Element.GetCSS("left") + " " + f.Stops, "40px 1", "UnfollowMouse stops following and stop detection");
					f.Element.Remove();
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void ActorFramesAndMotion()
		{
			Follower a = new Follower();
			a.FromHtml("<div style='position:absolute;top:100px;left:400px'>one</div>").AppendTo("body");
			// RecordFrame stores the element as it is, at top 100 and left 400 with the text one.
			// RewindTo(0) then restores that frame over the changed html and class.
			a.RecordFrame();
			a.Html("two").AddClass("Changed");
			a.RewindTo(0);
			Assert.IsTrue(a.Element.GetHtml() == "one" && jQuery.Select(".Changed").Length == 0 && a.Element.Parent().Is("body"), "RewindTo puts the recorded frame back in the page");
			a.Viewit("/site/test/fixtures/text.html?v=1");
			// The expected src adds &output=embed to the query that the url already has.
			Assert.AreEqual(a.Element.Find("iframe").GetAttribute("src"), "/site/test/fixtures/text.html?v=1&output=embed", "Viewit embeds the url");
			a.Element.Find("div").Remove();
			bool completed = false;
			// Shake sets Acting at once. WaitDx polls for it to clear for up to 2000 ms, and then
			// the element must be back at top 100, left 400.
			a.Shake(60);
			Assert.IsTrue(a.IsActing, "Shake acts");
			new Await()
				.WaitDx(() => !a.IsActing, 2000)
				.AddDx(aw => { Assert.AreEqual(a.Element.GetCSS("top") + " " + a.Element.GetCSS("left"), "100px 400px", "Shake ends where it started"); })
				.AddAw(a.AnimateAw, new Dictionary("left", "50px"), new Dictionary("duration", 20, "complete", (Action)(() => { completed = true; })))
				.AddDx(aw => { Assert.IsTrue(completed && a.Element.GetCSS("left") == "50px", "AnimateAw runs the caller's complete, then goes on"); a.Element.CSS("left", "400px"); })
				.AddAw(a.SlideInAw)
				.AddDx(aw => {
					// left was set back to 400px just before, and SlideInAw must end there.
					Assert.AreEqual(a.Element.GetCSS("left"), "400px", "SlideInAw slides in to its left");
					a.Element.Remove();
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}
	}
}
