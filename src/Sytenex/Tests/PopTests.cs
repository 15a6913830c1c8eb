/*
 * Drives the popup dialogs, the box editor and the in-place html editor through what they show:
 * markup placed in the page, clicks and Enter or Escape keys, and the results that come back.
 * Tests that need a result run inside Await chains, where an AddDl step opens an editor or dialog
 * and clicks or keys it, and the AddDx step after it checks aw.Result and the page. Each
 * asynchronous test waits with WaitForAsyncCompletion and resumes only in its last step. Tests
 * close their dialogs and remove their elements before ending, so later selectors find only new
 * dialogs.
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
	[SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Tests don't have internal consumers. They're only compiled into .test.js scripts.")]
	internal sealed class PopTests : TestClass
	{
		/// <summary>
		/// A mousedown at 1,1, used to click the virtual glass behind a dialog or editor.
		/// </summary>
		static jQueryEvent Down() { return PageTests.Mouse("mousedown", 1, 1, new Dictionary()); }

		public void OkCancelReachesTheChainAndCallbacks()
		{
			string outcome = "";
			new Await()
				.AddDl(aw => {
					// OkCancelAw ends this chain step when a button is pressed; OkFn and CancelFn
					// append to outcome, so the order of the calls can be checked.
					Pop.OkCancelAw(aw, po => { po.Msg = "Sure?"; po.OkFn = e => { outcome += "ok,"; }; po.CancelFn = e => { outcome += "cancel,"; }; });
					Assert.IsTrue(jQuery.Select(".PnxPop .SytenexPopMsg").GetHtml() == "Sure?" && jQuery.Select("#HiderSurface").Length == 1, "the dialog shows its message over a hider");
					jQuery.Select(".PnxPop .OkBtn").Click();
				})
				.AddDx(aw => { Assert.IsTrue(aw.Result == (object)true && outcome == "ok," && jQuery.Select(".PnxPop, #HiderSurface").Length == 0, "OK closes with success through OkFn"); })
				.AddDl(aw => { Pop.OkCancelAw(aw, po => { po.OkFn = e => { outcome += "ok,"; }; po.CancelFn = e => { outcome += "cancel,"; }; }); jQuery.Select(".PnxPop .CancelBtn").Click(); })
				.AddDx(aw => {
					// outcome still holds the earlier ok, so ok,cancel, shows that each callback
					// ran once, in order.
					Assert.IsTrue(aw.Result == (object)false && outcome == "ok,cancel,", "Cancel closes without success through CancelFn");
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void EnterAndEscapeKeys()
		{
			// Key code 13 is Enter and 27 is Escape; both are sent to the document, and the dialog
			// reacts to them there.
			new Await()
				.AddDl(aw => { Pop.Aw(aw, po => { po.Msg = "k"; }); jQuery.Document.Trigger(StateTests.Key(13, new Dictionary())); })
				.AddDx(aw => { Assert.AreEqual(aw.Result, true, "Enter closes with success"); })
				.AddDl(aw => { Pop.Aw(aw, po => { }); jQuery.Document.Trigger(StateTests.Key(27, new Dictionary())); })
				.AddDx(aw => { Assert.AreEqual(aw.Result, false, "Escape cancels"); })
				.AddDl(aw => {
					// With both keys turned off, neither key may close the dialog; CloseAll then
					// closes it, and the chain goes on to the next step.
					Pop.Aw(aw, po => { po.NoRetKey = true; po.NoEscKey = true; });
					jQuery.Document.Trigger(StateTests.Key(13, new Dictionary()));
					jQuery.Document.Trigger(StateTests.Key(27, new Dictionary()));
					Assert.AreEqual(jQuery.Select(".PnxPop").Length, 1, "NoRetKey and NoEscKey keep the dialog open");
					Pop.CloseAll();
				})
				.AddDx(aw => { TestEngine.ResumeOnAsyncCompleted(); })
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void OptionsShapeTheDialog()
		{
			Pop p = new Pop().Configure(po => {
				// Fade 0 makes the dialog show at once, so the checks can read it straight after
				// Configure.
				po.Glass = true; po.Closer = true; po.DragBar = true; po.Id = "PopT"; po.Classes = "PopTC"; po.Css = new Dictionary("color", "rgb(1, 2, 3)");
				po.Style = ".PopTC { letter-spacing: 7px; }"; po.Width = 333; po.Top = 40; po.Left = 50; po.Fade = 0; po.Msg = "<b>m</b>";
			});
			jQueryObject el = jQuery.Select("#PopT");
			Assert.IsTrue(el.Is(".PopTC.AboveGlass:visible") && el.GetCSS("color") == "rgb(1, 2, 3)" && el.GetCSS("letter-spacing") == "7px", "id, classes, css and style; shown at once with no fade");
			Assert.AreEqual(el.GetCSS("width") + " " + el.GetCSS("top") + " " + el.GetCSS("left") + " " + el.Find(".SytenexPopMsg").GetHtml(), "333px 40px 50px <b>m</b>", "width, top, left and message");
			Assert.IsTrue(el.Find(".SytenexPopHandle").Length == 1 && el.Is(".ui-draggable") && jQuery.Select(".VirtualGlass").Length == 1, "drag bar and glass");
			// The closer image comes from the images folder under SytenexPluginUrl.
			Assert.AreEqual(el.Find("img.Closer").GetAttribute("src"), Dirt.SytenexPluginUrl + "images/close20.png", "the closer picture");
			// A mousedown on the glass is expected to cancel the dialog and remove both the dialog
			// and the glass.
			jQuery.Select(".VirtualGlass").Trigger(Down());
			Assert.IsTrue(p.Closed && jQuery.Select("#PopT, .VirtualGlass").Length == 0, "a click on the glass cancels");
			// Same glass, but with NoGlassClose the mousedown must leave the dialog open, and the
			// closer image then cancels it.
			Pop q = new Pop().Configure(po => { po.Glass = true; po.NoGlassClose = true; po.Closer = true; po.Fade = 0; });
			jQuery.Select(".VirtualGlass").Trigger(Down());
			Assert.IsFalse(q.Closed, "NoGlassClose keeps it");
			q.Element.Find("img.Closer").Click();
			Assert.IsTrue(q.Closed, "the closer cancels");
			Pop r = new Pop().Configure(po => { po.Fade = 0; });
			// With no Top or Left, the dialog's top is expected 150px below the scrolled top of
			// the window.
			Assert.AreEqual(r.Element.GetOffset().Top - jQuery.Window.GetScrollTop(), 150, "with no top or left it shows 150px below the window's top");
			r.Close();
		}

		public void ListsSplashesAndInfo()
		{
			Pop a = new Pop().Configure(po => { po.Fade = 0; });
			Pop b = new Pop().Configure(po => { po.Fade = 0; po.Msg = "b"; po.Top = 200; po.Left = 100; });
			// NoAddList keeps c out of the dialog list, so CloseOthers and CloseAll pass it by and
			// it is closed by hand.
			Pop c = new Pop().Configure(po => { po.Fade = 0; po.NoAddList = true; });
			// A click event whose target is b's message element; GetPop is expected to map that
			// inner element back to b.
			Assert.AreEqual(Pop.GetPop(PageTests.Mouse("click", 0, 0, new Dictionary("target", b.Msg[0]))), b, "GetPop finds the dialog of an inner element");
			b.CloseOthers();
			Assert.IsTrue(a.Closed && !b.Closed && !c.Closed, "CloseOthers closes the other listed dialogs");
			// Margins are top 10, right 20, bottom 30, left 40: with b at top 200 and left 100,
			// the splash starts at 200 - 10 = 190 and 100 - 40 = 60, and its right padding is
			// 20px.
			jQueryObject splash = b.AddSplash(10, 20, 30, 40);
			Assert.IsTrue(b.Element.Parent()[0] == splash[0] && splash.GetOffset().Top == 190 && splash.GetOffset().Left == 60 && splash.GetCSS("padding-right") == "20px", "AddSplash wraps the dialog with its margins");
			Pop.CloseAll();
			// CloseAll also removes the splash wrapper, while the unlisted c stays open.
			Assert.IsTrue(b.Closed && jQuery.Select(".PnxPopSplash").Length == 0 && !c.Closed, "CloseAll closes every listed dialog");
			c.Close();
			Pop.Info("info");
			// The three shortcuts are told apart by their buttons: none but a closer, then one,
			// then two.
			Assert.IsTrue(jQuery.Select(".PnxPop.SytenexPopInfo.PnxPopOk img.Closer").Length == 1 && jQuery.Select(".PnxPop button").Length == 0, "Info: a closer and no buttons");
			Pop.CloseAll();
			Pop.Ok("ok");
			Assert.IsTrue(jQuery.Select(".PnxPop .OkBtn").Length == 1 && jQuery.Select(".PnxPop .CancelBtn").Length == 0, "Ok: one button");
			Pop.CloseAll();
			Pop.OkCancel("both");
			Assert.AreEqual(jQuery.Select(".PnxPop button").Length, 2, "OkCancel: two buttons");
			Pop.CloseAll();
			Assert.AreEqual(jQuery.Select(".PnxPop, #HiderSurface").Length, 0, "all closed");
		}

		public void ChoiceRunsOkOnlyOnOk()
		{
			string calls = "";
			// Choice runs its first callback only on OK and its second callback on either button.
			PopCommon.Choice("Pick?", () => { calls += "ok,"; }, () => { calls += "always,"; });
			// WaitOn hands over the OK button once it appears, polling up to 1000ms, because the
			// dialog is not yet in the page when Choice returns.
			DomElement.WaitOn((jQueryObject ok) => {
				ok.Click();
				// DeleteForSure is answered with Cancel, so deleted must never be added to calls.
				PopCommon.DeleteForSure(() => { calls += "deleted,"; }, () => { calls += "always,"; });
				DomElement.WaitOn((jQueryObject cancel) => {
					Assert.AreEqual(jQuery.Select(".PnxPop .SytenexPopMsg").GetHtml(), "Remove for sure?", "DeleteForSure asks");
					cancel.Click();
					// The short delay lets the cancel callbacks run first; ok,always,always, is OK
					// with its always call, then the cancel's always call alone.
					Window.SetTimeout(() => {
						Assert.AreEqual(calls, "ok,always,always,", "okFn only on OK, alwaysFn always");
						TestEngine.ResumeOnAsyncCompleted();
					}, 20);
				}, ".PnxPop .CancelBtn", 1000);
			}, ".PnxPop .OkBtn", 1000);
			TestEngine.WaitForAsyncCompletion();
		}

		public void BoxEditStoresOnEnterAndCancelsOnEscape()
		{
			// An absolute div at top 50 and left 60 with known text, so the edit box's place and
			// contents can be checked.
			jQueryObject el = jQuery.FromHtml("<div style='position:absolute;top:50px;left:60px;width:100px'>Hello</div>").AppendTo(Document.Body);
			string stored = null;
			int stores = 0;
			// StoreFn records each store, and stores counts them so that a second store would
			// show.
			BoxEdit.Edit(el).StoreFn(t => { stored = t; stores++; });
			jQueryObject ta = jQuery.Select(".BoxEditTa");
			// While editing, the element is hidden but keeps its space, the textarea holds its
			// text, and the box sits 4px above it at 46.
			Assert.IsTrue(ta.GetValue() == "Hello" && el.GetCSS("visibility") == "hidden" && jQuery.Select(".BoxEdit").GetOffset().Top == 46, "the text is edited in a box over the element");
			// The caret check waits 30ms; the caret should then be at the end of Hello, offset 5.
			Window.SetTimeout(() => {
				Assert.IsTrue((int)ta[0].GetField("selectionStart") == 5 && (int)ta[0].GetField("selectionEnd") == 5, "the caret is at the end");
				ta.Value("Hello world");
				ta.Trigger(StateTests.Key(13, new Dictionary()));
				Assert.IsTrue(stored == "Hello world" && el.GetHtml() == "Hello world" && el.GetCSS("visibility") == "visible" && jQuery.Select(".BoxEdit").Length == 0, "Enter stores");
				// A glass click after Enter must not store again: stores stays 1 and the glass is
				// already gone.
				jQuery.Select(".VirtualGlass").Trigger(Down());
				Assert.IsTrue(stores == 1 && jQuery.Select(".VirtualGlass").Length == 0, "and nothing is left to store again");
				BoxEdit.Edit(el).StoreFn(t => { stores++; });
				// Escape drops the typed text: the store function is not called and the element
				// keeps Hello world.
				jQuery.Select(".BoxEditTa").Value("Dropped").Trigger(StateTests.Key(27, new Dictionary()));
				Assert.IsTrue(stores == 1 && el.GetHtml() == "Hello world" && el.GetCSS("visibility") == "visible" && jQuery.Select(".BoxEdit, .VirtualGlass").Length == 0, "Escape cancels");
				BoxEdit.Edit(el).StoreFn(t => { stored = t; });
				jQuery.Select(".BoxEditTa").Value("By glass");
				// Here a glass mousedown ends the edit with a store, while a glass mousedown on a
				// dialog cancels it.
				jQuery.Select(".VirtualGlass").Trigger(Down());
				Assert.IsTrue(stored == "By glass" && el.GetHtml() == "By glass" && jQuery.Select(".BoxEdit").Length == 0, "a click on the glass stores");
				el.Remove();
				TestEngine.ResumeOnAsyncCompleted();
			}, 30);
			TestEngine.WaitForAsyncCompletion();
		}

		public void EditHtmlInPlace()
		{
			jQueryObject el = jQuery.FromHtml("<div style='color: rgb(0, 0, 255)'>One &amp; two</div>").AppendTo(Document.Body);
			string changes = "";
			new Await()
				.AddDl(aw => {
					// The setup callback sets OnChange, which receives the new html, and the html
					// is appended to changes.
					new EditHtmlExAw(aw, el, e => { e.OnChange = (r, x) => { changes += r + ","; }; });
					jQueryObject ta = jQuery.Select(".SytenexEditContent textarea");
					// The editor shows the html as decoded text, One & two, and makes the
					// element's text transparent while the editor covers it.
					Assert.IsTrue(ta.GetValue() == "One & two" && el.GetCSS("color") == "rgba(0, 0, 0, 0)", "the html is edited as text over the element");
					ta.Value("New <b>text</b>").Trigger(StateTests.Key(13, new Dictionary()));
				})
				.AddDx(aw => {
					// changed is set in the chain's data, and the element gets its blue color
					// back.
					Assert.IsTrue(aw.Result == (object)true && (bool)aw["changed"] && el.GetHtml() == "New <b>text</b>" && el.GetCSS("color") == "rgb(0, 0, 255)", "Enter keeps the new html");
					Assert.AreEqual(changes + jQuery.Select(".SytenexEditContent, .VirtualGlass").Length, "New <b>text</b>,0", "OnChange is told, and nothing is left over");
				})
				.AddDl(aw => { new EditHtmlAw(aw, el); jQuery.Select(".SytenexEditContent textarea").Trigger(StateTests.Key(13, new Dictionary())); })
				.AddDx(aw => { Assert.IsFalse((bool)aw["changed"], "unchanged text is not a change"); })
				.AddDl(aw => { new EditHtmlAw(aw, el); jQuery.Select(".SytenexEditContent textarea").Value("lost").Trigger(StateTests.Key(27, new Dictionary())); })
				.AddDx(aw => { Assert.IsTrue(aw.Result == (object)false && el.GetHtml() == "New <b>text</b>", "Escape cancels"); })
				.AddDl(aw => {
					// Without glass, a blur finishes and keeps the text; OnChange is not set this
					// time, so changes keeps only its first entry.
					new EditHtmlExAw(aw, el, e => { e.UseGlass = false; });
					jQuery.Select(".SytenexEditContent textarea").Value("blurred").Trigger("blur");
				})
				.AddDx(aw => {
					Assert.IsTrue(aw.Result == (object)true && el.GetHtml() == "blurred" && changes == "New <b>text</b>,", "without glass, a blur finishes; OnChange only where set and changed");
					// EditTextEv returns a handler that opens the editor on the clicked element
					// with the element's current text; Escape then closes that editor before the
					// element is removed.
					el.Bind("click", EditHtmlExAw.EditTextEv());
					el.Click();
					Assert.AreEqual(jQuery.Select(".SytenexEditContent textarea").GetValue(), "blurred", "EditTextEv edits the clicked element");
					jQuery.Select(".SytenexEditContent textarea").Trigger(StateTests.Key(27, new Dictionary()));
					el.Remove();
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}
	}
}
