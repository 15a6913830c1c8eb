/*
 * Async tests for the Awaiter chain. TestStepsAndHandler queues steps that finish at once, after a
 * timeout, or by throwing, with a HandleDl step for the thrown message. It expects exactly six
 * asserts, and its final AddDx step resumes the test engine, which waits after Commit starts the
 * chain. TestAsyncWait only checks that waiting and resuming can run back to back.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Html;
using System.Testing;
using Sytenex.Classes;

namespace Sytenex.Tests
{
	[SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Tests don't have internal consumers. They're only compiled into .test.js scripts.")]
	internal sealed class AwaitClassTests : TestClass
	{
		static Awaiter.AwaitDelegate ga;
		static Awaiter.AwaitDelegate gb;
		static Awaiter.AwaitDelegate gc;
		static Awaiter.AwaitDelegate gd;
		static Awaiter.AwaitDelegate ge;
		static Awaiter.AwaitDelegate gf;
		static Awaiter.AwaitDelegate gg;

		public void TestStepsAndHandler()
		{
			// Counts the six IsTrue calls: two Que steps, three AddDl steps and the handler.
			Assert.ExpectAsserts(6);
			new Awaiter.Await()
				.Que(aw => {
					Window.SetTimeout(() => {
						Assert.IsTrue(true, "Await 1 Delayed");
						Inform.Debug("Await 1");
						aw["aw1"] = "1";
						aw.Done();
					}, 50);
				})
				.Que(aw => {
					Assert.IsTrue(true, "Await 2 Immediate");
					Inform.Debug("Await 2");
					aw.DoneWith("aw2", "2");
				})
				.AddDl(aw => {
					Window.SetTimeout(() => {
						Assert.IsTrue(true, "Await 3 Delayed 2");
						Inform.Debug("Await 3");
						aw.DoneWith("aw3", "3");
					}, 200);
				})
				.AddDl(aw => {
					Assert.IsTrue(true, "Await 4 No delay");
					Inform.Debug("Await 4 throw");
					aw["aw4"] = "4";
					// The check always holds, so this step throws and Done is not reached; the
					// message matches the HandleDl string below.
					if ((string)aw["aw4"] == "4")
						throw new Exception("xxx exception");
					aw.Done();
				})
				.HandleDl("xxx exception", aw => {
					Assert.IsTrue(true, "HandleDl 1");
					Inform.Debug("Await handler");
					aw["aw4"] = "thrown";
					aw.Done();
				})
				.AddDl(aw => {
					Assert.IsTrue(true, "AddDl 5 Inline");
					Inform.Debug("Await 5");
					aw.DoneWith("aw5", "5");
				})
				.AddDx(a => {
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			// Suspends the test until ResumeOnAsyncCompleted runs in the last step.
			TestEngine.WaitForAsyncCompletion();
		}

		public void TestAsyncWait()
		{
			TestEngine.WaitForAsyncCompletion();
			Assert.IsTrue(true, "TestAsyncWait");
			TestEngine.ResumeOnAsyncCompleted();
		}
	}
}
