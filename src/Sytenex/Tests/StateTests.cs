/*
 * Browser tests for Storage, Undo, Keys, Inform and Exceptions. Two helpers build keydown events
 * and capture console output; a test that captures calls restore before asserting, so the list
 * stops growing and the real console comes back. The Storage keys start with "StTest.", and each
 * Undo test clears every buffer first so leftover entries cannot shift its walks. Only the
 * exceptions test is asynchronous: it waits briefly, then reads the log files that SaveLog and
 * LogException wrote on the server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Html;
using System.Testing;
using Awaiter;
using jQueryApi;
using Sytenex.Classes;

namespace Sytenex.Tests
{
	[SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Tests don't have internal consumers. They're only compiled into .test.js scripts.")]
	internal sealed class StateTests : TestClass
	{
		/// <summary>A keydown event with the given key code and other fields.</summary>
		public static jQueryEvent Key(int which, Dictionary more)
		{
			// jQuery.extend copies the extra fields over { which }, so a which given in more would
			// replace the code. For example, Key(65, {ctrlKey: true}) gives which 65 with ctrlKey
			// set.
			return (jQueryEvent)Script.Literal("jQuery.Event('keydown', jQuery.extend({ which: {0} }, {1}))", which, more);
		}

		/// <summary>Catches console output until the returned list's restore() is called.</summary>
		public static List<string> CaptureConsole()
		{
			// Keeps a shallow copy of console and replaces log, warn and error with functions that
			// push "kind:message", keeping only the first argument. The restore function hung on
			// the array copies the saved methods back.
			return (List<string>)Script.Literal("(function () { var log = [], saved = jQuery.extend({}, console); ['log', 'warn', 'error'].forEach(function (k) { console[k] = function (m) { log.push(k + ':' + m); }; }); log.restore = function () { jQuery.extend(console, saved); }; return log; })()");
		}

		public void StorageKeepsTypes()
		{
			Storage.SetLocal("StTest.obj", new Dictionary("a", 1, "b", new Dictionary("c", "d")));
			Storage.SetLocal("StTest.true", true);
			Storage.SetLocal("StTest.false", false);
			Storage.SetLocal("StTest.null", null);
			Storage.SetSession("StTest.text", "hello");
			Assert.AreEqual(((Dictionary)((Dictionary)Storage.GetLocal("StTest.obj"))["b"])["c"], "d", "an object comes back as an object");
			Assert.IsTrue((bool)Storage.GetLocal("StTest.true") == true && Storage.GetLocal("StTest.false") == (object)false, "booleans come back as booleans");
			Assert.IsTrue(Script.IsNull(Storage.GetLocal("StTest.null")), "null comes back as null");
			Storage.SetLocal("StTest.undefined", Script.Literal("undefined"));
			// Undefined is written to localStorage as the text "undefined" and turns back into
			// undefined when read through Storage.
			Assert.IsTrue(Window.LocalStorage.GetItem("StTest.undefined") == (object)"undefined" && Type.GetScriptType(Storage.GetLocal("StTest.undefined")) == "undefined", "undefined is stored and comes back as undefined");
			Assert.AreEqual(Storage.GetSession("StTest.text"), "hello", "session storage keeps text");
			Assert.IsTrue(Storage.CompareLocal("StTest.obj", new Dictionary("a", 1, "b", new Dictionary("c", "d"))), "CompareLocal compares the stored object");
			// CompareObjects(null, null) is false, so the combined check passes only when both
			// calls return false.
			Assert.IsFalse(Storage.CompareObjects(null, null) || Storage.CompareObjects(new Dictionary("a", 1), new Dictionary("a", 2)), "CompareObjects: null never equals, other values differ");
			Storage.RemoveLocal("StTest.obj");
			Storage.RemoveSession("StTest.text");
			Assert.IsTrue(Type.GetScriptType(Storage.GetLocal("StTest.obj")) == "undefined" && Type.GetScriptType(Storage.GetSession("StTest.text")) == "undefined", "a removed or missing key is undefined");
			// Writes raw text past Storage, so GetLocal has to deal with text that starts like an
			// object but is not JSON.
			Window.LocalStorage.SetItem("StTest.bad", "{not json}");
			Assert.AreEqual(Type.GetScriptType(Storage.GetLocal("StTest.bad")), "undefined", "text that looks like an object but does not parse is undefined");
			// StringValue maps "null" to null and "undefined" to undefined, and passes other text
			// through as it is.
			Assert.IsTrue(Storage.StringValue("null") == null && Type.GetScriptType(Storage.StringValue("undefined")) == "undefined" && Storage.StringValue("42") == (object)"42", "StringValue");
		}

		/// <summary>
		/// Start takes effect only on an empty buffer, so "ignored" is dropped and the buffer holds
		/// s0, s1 and s2. Walking back to s0 and forward to s1, then saving "n", discards s2, so
		/// Next is null and Prior gives s1.
		/// </summary>
		public void UndoWalksBackAndForth()
		{
			Undo.ClearAll();
			Undo.Start("s0", "UT");
			Undo.Start("ignored", "UT");
			Undo.Save("s1", "UT");
			Undo.Save("s2", "UT");
			Assert.IsTrue(Undo.HasPrior("UT") && !Undo.HasNext("UT"), "at the newest there is a prior and no next");
			// From s2, three Prior calls give s1, then s0, then null, which concatenates as
			// "null".
			Assert.AreEqual(Undo.Prior("UT") + "," + Undo.Prior("UT") + "," + Undo.Prior("UT"), "s1,s0,null", "Prior walks back to the start");
			Assert.AreEqual(Undo.Next("UT"), "s1", "Next walks forward");
			Undo.Save("n", "UT");
			Assert.IsTrue(Undo.Next("UT") == null && Undo.Prior("UT") == (object)"s1", "a save drops what came after");
			Undo.ClearAll();
			Assert.IsFalse(Undo.HasPrior("UT"), "ClearAll empties the buffer");
		}

		/// <summary>
		/// Start plus eleven saves gives twelve states, s0 to s11. Walking back from s11 reaches
		/// only s10 down to s1, so the buffer keeps the newest state plus ten before it, and s0 is
		/// gone.
		/// </summary>
		public void UndoKeepsTenPlaces()
		{
			Undo.ClearAll();
			Undo.Start("s0", "UT10");
			for (int i = 1; i <= 11; i++) Undo.Save("s" + i, "UT10");
			string back = "";
			object p;
			while ((p = Undo.Prior("UT10")) != null) back += p + ",";
			Assert.AreEqual(back, "s10,s9,s8,s7,s6,s5,s4,s3,s2,s1,", "the ten places before the newest");
			Undo.ClearAll();
		}

		public void KeysMapAndDispatch()
		{
			// The three results are "Acs" for Ctrl+Shift+65, "13:a" for Alt+13 and "a" for 97.
			// Visible letters appear as themselves, other codes are followed by a colon, and
			// modifiers add c, s or a.
			Assert.AreEqual(Keys.MapKey(Key(65, new Dictionary("ctrlKey", true, "shiftKey", true))) + Keys.MapKey(Key(13, new Dictionary("altKey", true))) + Keys.MapKey(Key(97, new Dictionary())),
				"Acs13:aa", "MapKey: visible letters, codes with a colon, and the modifiers");
			string got = "";
			Dictionary<string, KeyAction> map = new Dictionary<string, KeyAction>();
			map["Ac"] = e => { got += "ctrl-a,"; };
			// DoKeys returns null after running a mapped handler; for an unmapped key it returns
			// the key's mapped name, here "B" for 66.
			Assert.IsTrue(Keys.DoKeys(Key(65, new Dictionary("ctrlKey", true)), map) == null && Keys.DoKeys(Key(66, new Dictionary()), map) == "B", "DoKeys runs a mapped key and returns an unmapped one");
			jQueryEventHandler h = e => { got += e.Which + ","; };
			// Of these six calls, key 14 adds nothing and only one of the two ShiftRetKey calls
			// adds 13. That gives the two 13s in the expected string.
			Keys.RetKey(Key(13, new Dictionary()), h);
			Keys.RetKey(Key(14, new Dictionary()), h);
			Keys.ShiftRetKey(Key(13, new Dictionary()), h);
			Keys.ShiftRetKey(Key(13, new Dictionary("shiftKey", true)), h);
			Keys.EscKey(Key(27, new Dictionary()), h);
			Keys.TabKey(Key(9, new Dictionary()), h);
			Assert.AreEqual(got, "ctrl-a,13,13,27,9,", "RetKey, ShiftRetKey, EscKey and TabKey call on their key only");
			jQueryEvent cancelled = Key(13, new Dictionary());
			Keys.OnKey(cancelled, 13, true, h);
			Assert.IsTrue((bool)Script.Literal("{0}.isDefaultPrevented()", cancelled), "OnKey cancels the event it handles");
		}

		/// <summary>
		/// n counts the document handler's runs. The first trigger counts. The input's keydown,
		/// under FilterAll, does not reach the document. After DocKeyReleaseAll for the same
		/// ".KeysTest" namespace, the last trigger is ignored, so n is 1.
		/// </summary>
		public void DocumentKeysAndFilters()
		{
			int n = 0;
			Keys.DocKeyDown(".KeysTest", 27, true, e => { n++; });
			jQuery.Document.Trigger(Key(27, new Dictionary()));
			jQueryObject input = jQuery.FromHtml("<input/>").AppendTo(Document.Body);
			Keys.FilterAll(input);
			input.Trigger(Key(27, new Dictionary()));
			Keys.DocKeyReleaseAll(".KeysTest");
			jQuery.Document.Trigger(Key(27, new Dictionary()));
			Assert.AreEqual(n, 1, "DocKeyDown handles the document's key until released; FilterAll keeps an element's keys to itself");
			jQueryObject select = jQuery.FromHtml("<select/>").AppendTo(Document.Body);
			Assert.IsTrue(Keys.ArrowKey(Key(37, new Dictionary())) && !Keys.ArrowKey(Key(41, new Dictionary())), "ArrowKey");
			Assert.IsTrue(Keys.BlackKey(Key(8, new Dictionary())) && Keys.BlackKey(Key(65, new Dictionary())) && !Keys.BlackKey(Key(13, new Dictionary())), "BlackKey");
			// ChangeKey depends on the event's target: in a select only arrows count, and in other
			// elements visible keys count.
			Assert.IsTrue(Keys.ChangeKey(Key(38, new Dictionary("target", select[0]))) && !Keys.ChangeKey(Key(65, new Dictionary("target", select[0])))
				&& Keys.ChangeKey(Key(65, new Dictionary("target", input[0]))), "ChangeKey: arrows in a select, visible keys elsewhere");
			input.Remove();
			select.Remove();
		}

		/// <summary>
		/// Trace prints only while Tracing is on. Debug, Event, Dump and Mark print only while the
		/// global Inform.sytenexDebug is true, so that flag is set around them and cleared again.
		/// </summary>
		public void InformLogsByLevel()
		{
			List<string> log = CaptureConsole();
			Inform.Tracing = false;
			Inform.Trace("hidden {0}", 1);
			Inform.Debug("hidden");
			Inform.Tracing = true;
			Inform.Trace("shown {0}", 1);
			Inform.Tracing = false;
			Inform.Warn("warn {0}{1}", "a", "b");
			Inform.RawError("raw {0}", 2);
			// A message ending in IsLoggedTxt counts as already logged, so Error prints nothing
			// for it.
			Inform.Error("already" + Exceptions.IsLoggedTxt);
			Script.Literal("Inform.sytenexDebug = true");
			Inform.Event("Named", "happened");
			Inform.Dump(new Dictionary("k", 1), "thing");
			Inform.MarkSt();
			Inform.Mark();
			Script.Literal("Inform.sytenexDebug = false");
			Script.Literal("{0}.restore()", log);
			// Entries are "kind:message", so joining them with "|" allows plain string searches
			// across all of them.
			string all = string.Format("{0}", Script.Literal("{0}.join('|')", log));
			Assert.IsTrue(all.IndexOf("hidden") == -1 && all.IndexOf("log:Trace: shown 1") != -1, "Trace shows only while Tracing, Debug only behind SytenexDebug: " + all);
			Assert.IsTrue(all.IndexOf("warn:warn ab") != -1 && all.IndexOf("error:raw 2") != -1 && all.IndexOf("already") == -1, "Warn and RawError print; Error prints no logged message");
			Assert.IsTrue(new RegularExpression("warn:D\\d+: \\[Named\\] happened").Test(all) && all.IndexOf("Dump of object \"thing\"") != -1 && all.IndexOf("log:{\n\t\"k\": 1\n}") != -1, "Event and Dump print through Debug");
			// Mark right after MarkSt prints 0 or a small fraction of a second.
			Assert.IsTrue(new RegularExpression("warn:D\\d+: Mark 0(\\.\\d+)?($|\\|)").Test(all), "Mark prints the seconds since MarkSt");
		}

		public void ExceptionsAreLoggedOnceAndSaved()
		{
			List<string> log = CaptureConsole();
			// Error and AjaxError print while they build their exceptions, and the first
			// LogException of plain prints once, giving three lines. The second LogException of
			// plain and the one of ex find the marker and print nothing.
			Exception ex = Exceptions.Error("Some Error", "what", "Caller");
			Exception ajax = Exceptions.AjaxError("Ajax Load Error", "f.txt", (jQueryXmlHttpRequest)(object)new Dictionary("status", 500, "statusText", "Server Error"), "parsererror", null);
			Exception plain = new Exception("Plain");
			Exceptions.LogException(plain, "first");
			// The first call rewrites plain's message to "first : Error: Plain" plus the marker;
			// that marker is what stops the second call.
			Exceptions.LogException(plain, "second");
			Exceptions.LogException(ex, "not again");
			Script.Literal("{0}.restore()", log);
			Assert.AreEqual(ex.Message, "Some Error: what" + Exceptions.IsLoggedTxt, "Error builds the message and marks it logged");
			Assert.AreEqual(ajax.Message, "Ajax Load Error: f.txt: (500) Server Error\nparsererror" + Exceptions.IsLoggedTxt, "AjaxError adds the status and a verbose message");
			Assert.AreEqual(log.Count, 3, "each exception is printed once: " + Script.Literal("{0}.join('|')", log));
			Assert.IsTrue(log[0].IndexOf("Caller() Error: Some Error: what") != -1 && plain.Message == "first : Error: Plain" + Exceptions.IsLoggedTxt, "the caller's name leads; LogException marks the message");
			// SaveLog writes to the server, so the chain sleeps 400 ms before reading
			// db/logs/testlog and db/logs/errors.
			Exceptions.SaveLog("testlog", "saved line");
			new Await()
				.Sleep(400)
				.AddAw(FileBlobBase.RetrieveBlobStringAw, "db/logs", "testlog")
				.AddDx(aw => {
					Assert.IsTrue(((string)aw.Result).IndexOf("\"m\":\"saved line\"") != -1, "SaveLog appends to the server's log file: " + aw.Result);
				})
				.AddAw(FileBlobBase.RetrieveBlobStringAw, "db/logs", "errors")
				.AddDx(aw => {
					string errors = (string)aw.Result;
					// Splitting on the text and getting two parts shows it appears exactly once in
					// the errors file.
					Assert.IsTrue(errors.Split("first : Error: Plain").Length == 2 && errors.IndexOf("first : Error: Plain" + Exceptions.IsLoggedTxt) != -1, "LogException saves an error once, with its marker: " + errors);
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}
	}
}
