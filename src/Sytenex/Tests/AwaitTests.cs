/*
 * Drives the Await step chain through its public behaviour: parallel Que steps, serial Add steps,
 * child chains committed into a parent, variables shared between them, control steps, error
 * handlers keyed by message text, and loaders for scripts, JSON, text and CSS. Each asynchronous
 * test commits its chain and then blocks in TestEngine.WaitForAsyncCompletion until a final step
 * calls ResumeOnAsyncCompleted. A path that never reaches that call leaves the test waiting. The
 * loader tests read fixture files from one folder, which must be served with the page.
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
	internal sealed class AwaitTests : TestClass
	{
		const string Fixtures = "/site/test/fixtures/";

		public void SerialAndParallelSteps()
		{
			string order = "";
			// Each step appends a tag to order. q1 ends 30 ms after it starts, so the expected
			// "q2,q1," shows that the Que steps run side by side and both end before s1. The child
			// chain committed into this one then writes x, y and child for the assertions to read
			// back.
			new Await()
				.Que(aw => { Window.SetTimeout(() => { order += "q1,"; aw.Done(); }, 30); })
				.QueFn(() => { order += "q2,"; })
				.AddDl(aw => { order += "s1,"; aw["@x"] = 1; aw.Done(); })
				.AddAw((Await aw, string a) => { order += "s2:" + a + ","; aw.DoneWith("y", 2); }, "arg")
				.AddFn((string s) => { order += "fn:" + s; }, "f")
				.AddDl(aw => new Await().AddDx(c => { c["child"] = "c"; c["x"] = 99; c["y"] = 3; }).Commit(aw))
				.AddDx(aw => {
					Assert.AreEqual(order, "q2,q1,s1,s2:arg,fn:f", "parallel steps are done before the serial ones run in order");
					// s1 set x through the "@x" key, so the child's 99 must not replace it. y was
					// set by DoneWith and is expected to take the child's 3.
					Assert.AreEqual(aw["x"], 1, "a variable the parent set is not overwritten by its child");
					Assert.AreEqual(aw["y"], 3, "DoneWith leaves a variable that a child may replace");
					Assert.AreEqual(aw["child"], "c", "the child's own variable reaches the parent");
					aw.Result = "r";
				})
				.AddDx(aw => {
					Assert.AreEqual(aw.Result, "r", "Result is the result variable");
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void ControlSteps()
		{
			bool after = false;
			object triggered = null;
			// jQuery hands an extra trigger argument after the event object, so the payload is the
			// second entry of arguments.
			jQuery.Document.Bind("AwaitTestEv", e => { triggered = Script.Literal("arguments[1]"); });
			Await.Trigger("AwaitTestEv", "payload");
			long start = new Date().GetTime();
			// Result is set to 5 so that AbortWhen, whose function returns 5, matches and ends the
			// chain before the step that sets after. start is read before Commit, so the Sleep(40)
			// check measures the whole chain.
			new Await()
				.AddDx(aw => { aw.Result = 5; })
				.AddDl(aw => { aw.InsertDl(a => { a["inserted"] = true; a.Done(); }); aw.Done(); })
				.Sleep(40)
				.SimulateAsync()
				.WaitDx(() => true)
				.AbortWhen(aw => 5)
				.AddDx(aw => { after = true; })
				.Always(aw => {
					Assert.AreEqual(triggered, "payload", "Trigger hands its argument to the document's handlers");
					Assert.AreEqual(aw["inserted"], true, "InsertDl runs next");
					Assert.IsTrue(new Date().GetTime() - start >= 40, "Sleep waits");
					Assert.IsFalse(after, "AbortWhen stops the chain when Result matches");
					jQuery.Document.Unbind("AwaitTestEv");
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void FinishAbortAndWaitRules()
		{
			// Four asserts must run: Finish, the WaitDx timeout, Always and the replay. The assert
			// after the aborting child would be a fifth and always fails, so the count also proves
			// that it is skipped.
			Assert.ExpectAsserts(4);
			bool skipped = true;
			new Await()
				.AddDl(aw => new Await().AddDl(c => { c["f"] = 1; c.Finish(); }).AddDx(c => { skipped = false; }).Commit(aw))
				.AddDx(aw => {
					Assert.IsTrue(skipped && (int)aw["f"] == 1, "Finish skips the child's later steps and hands its variables up");
				})
				.WaitDx(() => false, 50)
				.AddDx(aw => { Assert.IsTrue(true, "a WaitDx that times out goes on"); })
				.AddDl(aw => new Await().AddDl(c => c.Abort()).Commit(aw))
				.AddDx(aw => { Assert.IsTrue(false, "a child's Abort aborts the parent"); })
				.Always(aw => {
					Assert.IsTrue(true, "Always runs after an abort");
					int runs = 0;
					// The Always callback commits the chain again while runs is 1. The second pass
					// finds 2 and ends the test, so the step must replay when the chain is
					// committed again.
					Await again = new Await().AddDx(a => { runs++; });
					again.Always(a => {
						if (runs == 1) again.Commit();
						else {
							Assert.AreEqual(runs, 2, "a chain committed again replays its steps");
							TestEngine.ResumeOnAsyncCompleted();
						}
					}).Commit();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void ErrorsGoToHandlers()
		{
			// The child's HandleDl for "Bad Thing" rethrows through RethrowAw. The parent's
			// HandleDx catches it because its key is the text before the colon of "Bad Thing:
			// detail".
			new Await()
				.AddDl(aw => new Await()
					.AddDx(c => { throw new Exception("Bad Thing: detail"); })
					.HandleDl("Bad Thing", Await.RethrowAw)
					.Commit(aw))
				.HandleDx("Bad Thing", aw => { aw["handled"] = "parent"; })
				.AddDl(aw => aw.ThrowAjax("Ajax Load Error", "x.js", (jQueryXmlHttpRequest)(object)new Dictionary("status", 404, "statusText", "Not Found"), "error", "AwaitTests"))
				.HandleDl("Ajax Load Error", aw => { aw["ajax"] = aw.Result; aw.Done(); })
				.AddDx(aw => {
					Assert.AreEqual(aw["handled"], "parent", "RethrowAw passes the exception to the parent's handler, picked by the text before the colon");
					// The Dictionary cast to jQueryXmlHttpRequest gives status 404 and statusText
					// Not Found. The expected Result begins with the error name, the url and
					// "(404) Not Found", joined by ": ", and only that start is checked.
					Assert.IsTrue(((string)aw["ajax"]).IndexOf("Ajax Load Error: x.js: (404) Not Found") == 0, "ThrowAjax puts the message in Result: " + aw["ajax"]);
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void UnhandledErrorIsLoggedAndRethrownAtRoot()
		{
			string caught = null;
			try {
				// A root chain with no handler is expected to throw synchronously inside this try.
				// Its message also carries Exceptions.IsLoggedTxt.
				new Await().ThrowEx(new Exception("Nobody Handles: this"));
			}
			catch (Exception ex) {
				caught = ex.Message;
			}
			Assert.IsTrue(caught != null && caught.IndexOf("Nobody Handles: this") != -1, "the root rethrows: " + caught);
			Assert.IsTrue(caught.IndexOf(Exceptions.IsLoggedTxt) != -1, "and the exception is marked as logged");
		}

		public void LoadScriptOnceWithFollowUp()
		{
			string url = Fixtures + "counter.js";
			// One url is loaded three ways: by a child chain, by LoadScript with a follow-up step,
			// and by LoadAndDo. The fixture counts its loads in window.FixtureLoads, so 1 shows
			// that the later two reuse the first.
			new Await()
				.AddDl(aw => new Await().LoadScript(url).Commit(aw))
				.LoadScript(url, aw => { aw["follow"] = true; aw.Done(); })
				.LoadAndDo(url, "Fixture.Hello", new Dictionary("opt", 1))
				.AddDx(aw => {
					Assert.AreEqual(Script.Literal("window.FixtureLoads"), 1, "a url is requested once per page");
					Assert.AreEqual(aw["follow"], true, "the follow-up step runs after the load");
					Assert.AreEqual(((Dictionary)Script.Literal("window.FixtureCalled"))["opt"], 1, "LoadAndDo calls Namespace.Member with the options");
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void SlowLoadScriptShowsTheDelayedSpinner()
		{
			bool spun = false;
			// The two Que steps run together. One loads slow.js with delay=2000, and the other
			// polls for up to 1900 ms for #HiderSpinner, so spun is true only if the spinner shows
			// within that time.
			new Await()
				.Que(aw => { new Await().LoadScript(Fixtures + "slow.js?delay=2000").Commit(aw); })
				.Que(aw => { DomElement.WaitOn(() => { spun = jQuery.Select("#HiderSpinner").Length > 0; aw.Done(); }, () => jQuery.Select("#HiderSpinner").Length > 0, 1900); })
				.AddDx(aw => {
					Assert.IsTrue(spun, "the spinner shows while the script is slow to load");
					Assert.AreEqual(Script.Literal("window.FixtureSlowLoaded"), true, "the script loaded");
					Assert.AreEqual(jQuery.Select("#HiderSpinner").Length, 0, "and the spinner is gone once it has");
				})
				.LoadScript(Fixtures + "missing.js")
				.HandleDl("Ajax Load Error", aw => { aw["failures"] = (int)(aw["failures"] ?? 0) + 1; aw.Done(); })
				.LoadScript(Fixtures + "missing.js")
				.Sleep(1400)
				.AddDx(aw => {
					// One handler counts both failed loads of missing.js, so 2 shows that the
					// second load is tried anew. The 1400 ms Sleep gives a delayed spinner time to
					// appear before the check that none did.
					Assert.AreEqual(aw["failures"], 2, "a missing script goes to the handler, and a later load of it tries again");
					Assert.AreEqual(jQuery.Select("#HiderSpinner").Length, 0, "and its poll stops, so the delayed spinner never shows");
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void LoadJsonTextAndCss()
		{
			new Await()
				.LoadJson("data", Fixtures + "data.json")
				.LoadText("text", Fixtures + "text.html")
				.LoadCss(Fixtures + "style.css")
				.AddDx(aw => {
					Assert.AreEqual(Await.Vita("data", "rec")["name"], "Ann", "Vita reads a record of a loaded file");
					Assert.AreEqual(Await.FileDictionary("data")["other"] != null, true, "FileDictionary gives the loaded object");
					Assert.AreEqual(Await.Files["text"], "plain <b>text</b>\n", "LoadText keeps the text");
					Assert.AreEqual(jQuery.FromHtml("<div class='FixtureCss'/>").AppendTo(Document.Body).GetWidth(), 123, "LoadCss applies the sheet");
					jQuery.Select(".FixtureCss").Remove();
				})
				.LoadJson("missing", Fixtures + "missing.json")
				.HandleDl("Ajax Load Error", aw => {
					Assert.IsTrue(Await.Files.ContainsKey("missing") && Await.Files["missing"] == null, "a failed LoadJson leaves a null entry and raises Ajax Load Error");
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}
	}
}
