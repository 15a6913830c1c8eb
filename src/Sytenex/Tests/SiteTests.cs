/*
 * Browser tests of the site layer: Facebook login and user lookup, the URLs and paths worked out
 * from the page's location, storing a page action, and loading the back office from a stored flag.
 * An asynchronous test ends with TestEngine.WaitForAsyncCompletion and resumes through
 * ResumeOnAsyncCompleted in its last callback, so a path that never reaches that call leaves the
 * test waiting. The iframe tests load fixture pages and read the frame's own globals through
 * Script.Literal, and they remove the frame before resuming. Static values such as Dirt.PluginUrl
 * and the back-office storage flag are changed only briefly and are restored inside the same test.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Html;
using System.Testing;
using Awaiter;
using jQueryApi;
using Sytenex.Classes;
using ThemeChain;

namespace Sytenex.Tests
{
	[SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Tests don't have internal consumers. They're only compiled into .test.js scripts.")]
	internal sealed class SiteTests : TestClass
	{
		/// <summary>
		/// Runs the whole login flow as one ordered Await chain. Each AddDl step writes what it saw
		/// into the Await's named slots and calls Done to move on, and the later asserts read those
		/// slots. The expected values assume a logged-out start and the users 1000001 and 1000002.
		/// </summary>
		public void FacebookLoginAndUser()
		{
			new Await()
				.AddDl(aw => FbApi.GetLoginStatus(rsp => { aw["status"] = rsp.status; aw.Done(); }))
				.AddDl(aw => FbApi.ForLogin(r => { aw["before"] = "in"; aw.Done(); }, () => { aw["before"] = "out"; aw.Done(); }))
				.AddDl(aw => FbApi.Login(rsp => aw.Done(), "email,publish_stream"))
				.AddDl(aw => FbApi.ForLogin(r => { aw["after"] = r.userID; aw.Done(); }, () => { aw["after"] = "out"; aw.Done(); }))
				.AddDl(aw => FbApi.GetUserAw(aw, FbApi.AuthResponse.userID))
				.AddDx(aw => {
					// Joining the two slots lets one assert check both: "unknown" from
					// GetLoginStatus and "out" from ForLogin's second callback.
					Assert.AreEqual(aw["status"] + " " + aw["before"], "unknown out", "logged out before Login, and ForLogin takes its logged-out branch");
					Assert.IsTrue(FbApi.AuthStatus == "connected" && FbApi.Scope.publish_stream && FbApi.Scope.installed, "Login connects and GetScope fills Scope");
					Assert.AreEqual(aw["after"], "1000001", "ForLogin takes its logged-in branch after Login");
					Assert.AreEqual(FbApi.FbData.name + " " + Dirt.UserId + " " + Dirt.Email, "Test User 1000001 test.user@example.com", "GetUserAw reads the user from the graph");
				})
				.AddAw(FbApi.ReGetUserAw, "1000002")
				.AddAw(FbApi.GetUserAw, "1000001")
				.AddDx(aw => {
					// GetUserAw for 1000001 runs after ReGetUserAw for 1000002 and does not fetch
					// again, so FbData and UserId still hold the second person, whose Email comes
					// back empty.
					Assert.AreEqual(FbApi.FbData.name + "|" + Dirt.UserId + "|" + Dirt.Email, "Second Person|1000002|", "ReGetUserAw reads again; GetUserAw keeps what it has");
					Assert.AreEqual(FbApi.PictureUrl("1000002"), "https://graph.facebook.com/1000002/picture", "PictureUrl names the graph picture");
				})
				.AddAw(FbApi.GetDataAw, "999")
				.HandleDl("Record doesn't exist", aw => {
					// GetDataAw for id 999 fails, and HandleDl catches the failure named "Record
					// doesn't exist"; the error object on aw.Result carries code 803.
					Assert.AreEqual(((FbDataResult)aw.Result).error.code, 803, "an unknown id ends in Record doesn't exist");
					// This handler is the test's only exit, so if id 999 unexpectedly succeeds the
					// test is left waiting.
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		/// <summary>
		/// Checks the URL values derived from this page's address under /site/test/. It then loads
		/// a fixture page twice, once under /pages/ and once with #root, to see what those pages
		/// compute.
		/// </summary>
		public void SiteAndPluginUrls()
		{
			Assert.AreEqual(Dirt.FrontUrl + " " + Dirt.SiteUrl + " " + Dirt.SytenexPluginUrl, "/site/ " + Uri.Host + "/site/ /site/wp-content/plugins/belrinia-sytenex/", "FrontUrl, SiteUrl and SytenexPluginUrl");
			Assert.AreEqual(Dirt.AppUrl, Dirt.PluginUrl + "App", "AppUrl is under the plugin");
			Assert.AreEqual(Dirt.Pluginify("url(%PluginUrl%a.png)"), "url(" + Dirt.PluginUrl + "a.png)", "Pluginify");
			string plugin = Dirt.PluginUrl;
			// Setting PluginUrl to null shows that AppUrl and Pluginify are worked out from it on
			// each read. The saved value is put back straight away so the later asserts and tests
			// see it.
			Dirt.PluginUrl = null;
			Assert.IsTrue(Dirt.AppUrl == null && Dirt.Pluginify("%PluginUrl%") == "%PluginUrl%", "with no plugin url there is no app url and nothing to put in");
			Dirt.PluginUrl = plugin;
			Assert.AreEqual(ThemeBase.IsStaticPage + " " + ThemeBase.RootPath + " " + ThemeBase.DbPath + " " + ThemeBase.BaseName + " " + ThemeBase.KeyPrefix + " " + ThemeBase.CuratePasswordKey,
				"false ../ db test test test/CuratePassword", "ThemeBase's paths for a page outside /pages/");
			Assert.AreEqual(ThemeBase.BaseUri, Uri.Host + "/site/test/", "BaseUri");
			Assert.IsFalse(ThemeBase.IsLocalhost, "127.0.0.1 is not one of the development hosts");
			// The remaining checks run in the load handler and read ThemeBase from the frame's
			// contentWindow, not from this page.
			jQueryObject frame = jQuery.FromHtml("<iframe src='/site/test/fixtures/pages/item.html'/>").AppendTo(Document.Body);
			frame.Bind("load", e => {
				Assert.AreEqual(Script.Literal("{0}.baseName + ' ' + {0}.keyPrefix", Script.Literal("{0}[0].contentWindow.ThemeBase", frame)), "fixtures fixtures", "on a page under /pages/, BaseName is the folder above it, as KeyPrefix");
				// WaitDx polls the frame for up to 1000 ms until its OtherFocus element exists.
				// The next step asserts that it exists and then swaps in a second frame with
				// #root.
				new Await().WaitDx(() => Script.Literal("{0}[0].contentWindow.document.getElementById('OtherFocus')", frame) != null, 1000).AddDx(a => {
					Assert.IsTrue(Script.Literal("{0}[0].contentWindow.document.getElementById('OtherFocus')", frame) != null, "with the library in the head and a slow script after it, the focus target is added once the body exists");
					frame.Remove();
					jQueryObject root = jQuery.FromHtml("<iframe src='/site/test/fixtures/pages/item.html#root'/>").AppendTo(Document.Body);
					root.Bind("load", e2 => {
						Assert.AreEqual(Script.Literal("{0}.frontUrl + ' ' + {0}.sytenexPluginUrl", Script.Literal("{0}[0].contentWindow.Sytenex.Dirt", root)), "/ /wp-content/plugins/belrinia-sytenex/", "on a page at the site root, FrontUrl is /");
						root.Remove();
						TestEngine.ResumeOnAsyncCompleted();
					});
				}).Commit();
			});
			TestEngine.WaitForAsyncCompletion();
		}

		/// <summary>
		/// PageAction stores the function's source text in session storage under PageActionKey.
		/// Evaluating that text must run the function, which shows as the window counter reaching
		/// 1; the "|| 0" makes a missing global start from 0.
		/// </summary>
		public void PageActionStoresAFunctionToRun()
		{
			ThemeBase.PageAction(() => { Script.Literal("window.PageActionRan = (window.PageActionRan || 0) + 1"); });
			string stored = (string)Storage.GetSession(ThemeBase.PageActionKey);
			Script.Eval(stored);
			Assert.IsTrue(stored.IndexOf("(function") == 0 && (int)Script.Literal("window.PageActionRan") == 1, "PageAction stores the function's source, run by eval: " + stored);
			// The lambda uses this, so it becomes a bound delegate, and FnToObject must still
			// reach its source, found by the "never run" text. The lambda itself is never called.
			Action bound = () => { Assert.IsTrue(this != null, "never run"); };
			Assert.IsTrue(ThemeBase.FnToObject(bound).IndexOf("never run") != -1, "FnToObject finds the function behind a bound delegate");
		}

		/// <summary>
		/// The flag is stored before the fixture page loads so that page finds it, and it is
		/// removed on load so it does not carry over to other pages.
		/// </summary>
		public void BackOfficeLoadsWhenItsFlagIsStored()
		{
			Storage.SetLocal(Dirt.BackOfficeKey, true);
			jQueryObject frame = jQuery.FromHtml("<iframe src='/site/test/fixtures/page.html'/>").AppendTo(Document.Body);
			frame.Bind("load", e => {
				Storage.RemoveLocal(Dirt.BackOfficeKey);
				// Registers a Bo callback and a BackOfficeOnEv listener inside the frame. Both run
				// only later, which is why backOfficeReady is still false right after.
				Script.Literal("var w = {0}[0].contentWindow; w.Sytenex.Dirt.bo(function () { w.BoRan = w.Sytenex.Dirt.backOfficeReady; }); w.Sytenex.Classes.DomElement.bind('BackOfficeOnEv', function () { w.OnEv = true; })", frame);
				Assert.IsFalse((bool)Script.Literal("{0}[0].contentWindow.Sytenex.Dirt.backOfficeReady", frame), "the back office loads later");
				// WaitOn runs the checks once the frame's BoRan is set, waiting up to 8000 ms.
				DomElement.WaitOn(() => {
					Assert.IsTrue((bool)Script.Literal("!!({0}.BelriniaDollops && {0}.BelriniaMinions)", Script.Literal("{0}[0].contentWindow", frame)), "the two back-office scripts loaded");
					Assert.IsTrue((bool)Script.Literal("{0}[0].contentWindow.OnEv === true && {0}[0].contentWindow.BoRan === true", frame), "BackOfficeOnEv fired and Bo waited for the back office");
					frame.Remove();
					TestEngine.ResumeOnAsyncCompleted();
				}, () => (bool)Script.Literal("{0}[0].contentWindow.BoRan !== undefined", frame), 8000);
			});
			TestEngine.WaitForAsyncCompletion();
		}
	}
}
