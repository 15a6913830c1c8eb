/*
 * Logging helpers that write to the browser console only when a console exists. Debug output is
 * switched by a flag read once from local storage and is prefixed with the milliseconds since the
 * class was initialized. Trace output is switched by the public Tracing flag, while Warn, Error
 * and RawError always print. Error also saves each message to the "errors" log through
 * Exceptions.SaveLog. Event and LogFn take a JavaScript arguments object and log the name of the
 * calling function, and MarkSt with Mark measures intervals between points in the code.
 */
using System;
using System.Runtime.CompilerServices;
using jQueryApi;
using System.Html;
using jQueryApi.UI.Widgets;

namespace Sytenex.Classes
{
	[IgnoreNamespace]
    public static class Inform
    {
    	public static bool Tracing;
    	public static bool PassExceptions;
    	public static bool LogActions;

		/// <summary>
		/// Read only once, in the static constructor, so changing the stored value takes effect
		/// only after the script is loaded again.
		/// </summary>
		private static readonly bool SytenexDebug;
		static Inform()
		{
			// Baseline for the "D<ms>:" prefix: a Debug call made 1500 ms after this runs prints
			// "D1500: ...".
			InitialTm = new Date().GetTime();
			SytenexDebug = (bool)Storage.GetLocal("SytenexDebug");
		}

	    /// <summary>
	    /// Each shorter overload is an alternate signature of the five-argument method, so a call
	    /// binds to the same function and the missing values are left undefined.
	    /// </summary>
	    [AlternateSignature]
        public static extern void Debug(string msg);
	    [AlternateSignature]
        public static extern void Debug(string msg, object v1);
	    [AlternateSignature]
        public static extern void Debug(string msg, object v1, object v2);
	    [AlternateSignature]
        public static extern void Debug(string msg, object v1, object v2, object v3);
        public static void Debug(string msg, object v1, object v2, object v3, object v4)
		{
		    if(SytenexDebug)
            	Script.Literal("if (window.console) console.warn({0})", string.Format("D" + (new Date().GetTime() - InitialTm) + ": " + msg, v1, v2, v3, v4));
		}
        [AlternateSignature]
		public static extern void Trace(string msg);
		[AlternateSignature]
		public static extern void Trace(string msg, object v1);
		[AlternateSignature]
		public static extern void Trace(string msg, object v1, object v2);
		[AlternateSignature]
		public static extern void Trace(string msg, object v1, object v2, object v3);
		public static void Trace(string msg, object v1, object v2, object v3, object v4)
		{
			if(Tracing)
				Script.Literal("if (window.console) console.log({0})", string.Format("Trace: " + msg, v1, v2, v3, v4));
		}

        [AlternateSignature]
	    public static extern void Warn(string msg);
	    [AlternateSignature]
        public static extern void Warn(string msg, object v1);
	    [AlternateSignature]
        public static extern void Warn(string msg, object v1, object v2);
	    [AlternateSignature]
        public static extern void Warn(string msg, object v1, object v2, object v3);
        public static void Warn(string msg, object v1, object v2, object v3, object v4)
        {
            Script.Literal("if (window.console) console.warn({0})", string.Format(msg, v1, v2, v3, v4));
        }

        [AlternateSignature]
		public static extern void Error(string msg);
	    [AlternateSignature]
        public static extern void Error(string msg, object v1);
	    [AlternateSignature]
        public static extern void Error(string msg, object v1, object v2);
	    [AlternateSignature]
        public static extern void Error(string msg, object v1, object v2, object v3);
        public static void Error(string msg, object v1, object v2, object v3, object v4)
        {
            msg = string.Format(msg, v1, v2, v3, v4);
            // A message that already holds " (LOGGED=true)" is dropped entirely: it is neither
            // printed nor saved again.
            if (msg.IndexOf(" (LOGGED=true)") == -1)
            {
                Script.Literal("if (window.console) console.error({0})", msg);
                Exceptions.SaveLog("errors", msg);
            }
        }
        [AlternateSignature]
        public static extern void RawError(string msg);
        [AlternateSignature]
        public static extern void RawError(string msg, object v1);
        [AlternateSignature]
        public static extern void RawError(string msg, object v1, object v2);
        [AlternateSignature]
        public static extern void RawError(string msg, object v1, object v2, object v3);
        /// <summary>
        /// Like Error, but it only prints and never writes to the saved log.
        /// </summary>
        public static void RawError(string msg, object v1, object v2, object v3, object v4)
        {
            msg = string.Format(msg, v1, v2, v3, v4);
            Script.Literal("if (window.console) console.error({0})", msg);
        }

        [AlternateSignature]
        public static extern void Dump(object item);
        public static void Dump(object item, string name)
		{
			try
			{
				// The heading goes through Debug, so it appears only when debugging is on, but the
				// JSON below is printed with console.log in every case.
				Debug("D" + (new Date().GetTime() - InitialTm) + ": Dump of object \"{0}\"", 
					Script.IsValue(name)? name : "Type=" + item.GetType());
				string itemJson = Rx.PrettyJson(item);
				Script.Literal("if (window.console) console.log({0})", itemJson);
			}
			catch (Exception) { }
		}

        [AlternateSignature]
        public static extern void Event(object args);
        public static void LogFn(object args) 
        {
            // args is expected to be a function's arguments object, and callee.name is the name of
            // that function. Nothing is logged for an empty name.
            string name = (string)Script.Literal("{0}.callee.name", args);
            if (!string.IsNullOrEmpty(name)) Debug("Doing {0}", name);
        }

        public static void Event(object args, string msg)
        {
            string name;
            // A string is used as the name directly, so callers may pass a label instead of an
            // arguments object.
            if (args is string) name = (string)args;
            else name = (string)Script.Literal("{0}.callee.name", args);
            // For example, name "save" with msg "done" gives "[save] done", and a null name with
            // an empty msg gives "[anonymous]".
            msg = !string.IsNullOrEmpty(msg)? string.Format("[{0}] {1}", name?? "anonymous", msg) : string.Format("[{0}]", name?? "anonymous");
            Debug(msg);
        }

        private static int _mark;
        private static readonly int InitialTm;
        public static void MarkSt()
        {
            _mark = new Date().GetTime();
        }

        public static void Mark()
        {
            int now = new Date().GetTime();
            // Logs the seconds since the last MarkSt or Mark call and resets the mark, so 2500 ms
            // apart logs "Mark 2.5".
            Debug("Mark {0}", (now - _mark) / 1000.0);
            _mark = now;
        }
    }
}
