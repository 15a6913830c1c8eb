/*
 * Builds error exceptions and messages, shows them through Inform.RawError, and appends them to a
 * remote "errors" log through SaveLog. Error prefixes the message with the calling function's
 * name. It marks the exception as logged in two ways: a "mylogged" field and the " (LOGGED=true)"
 * text suffix. LogException checks either mark and returns early, so one failure is not reported
 * twice. AjaxError adds HTTP status details before calling Error. When the "DevStopOnError"
 * setting read through Storage.GetLocal is truthy, Error and LogException stop in the script
 * debugger.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Html;
using System.Serialization;
using jQueryApi;

namespace Sytenex.Classes
{
    [IgnoreNamespace]
    public static class Exceptions
    {
        public const string AjaxLoadError = "Ajax Load Error";
        public const string AjaxSaveError = "Ajax Save Error";
        public const string IsLoggedTxt = " (LOGGED=true)";
        public const string MissingAwaitDoneEr = "Missing Await Done Callback";
        public const string MissingDomElement = "Missing Dom Element";
        public const string ArgumentNull = "Argument Null";
        public const string NullReference = "Null Reference";
        public const string RecordNotExists = "Record doesn't exist";
        public const string NewRecordExists = "Record already exists";
        public const string InvalidName = "Invalid Name";
        public const string UserCancelled = "User Cancelled";
        public const string OutOfSequence = "Out Of Sequence";
        public const string ServiceLoginFailure = "Service Login Failure";
        public const string FileIsNewer = "File is newer";
        public const string NewUser = "New User";
        public const string InvalidPageException = "Invalid Top Level Page";
        public const string SendMailError = "Send Mail Error";
        public const string InvalidTestCaseName = "Invalid Test Case Name";
        public const string InvalidTestSuiteName = "Invalid Test Suite Name";
        public const string InvalidDataOperation = "Invalid Database Operation";
        public const string NotImplementedExceptionString = "Not Implimented";

        /// <summary>
        /// Reading this property never yields a value; every read throws an Exception carrying the
        /// NullReference text.
        /// </summary>
        public static object NullReferenceException { get { throw new Exception(NullReference); } }

        public static Exception NotImplementedException() { return new Exception(NotImplementedExceptionString); }

        public static string Format(string ex, string msg) { return ex + " : " + msg; }

        /// <summary>
        /// Reads callee.name from a JavaScript arguments object and falls back to "unknown" only
        /// when that name is null or undefined.
        /// </summary>
        public static string Fn(object args) { return (string)Script.Literal("{0}.callee.name", args) ?? ("unknown"); }

        public static Exception Error(string exType, string msg, object fnArgs)
        {
            if ((bool)Storage.GetLocal("DevStopOnError")) Script.Literal("debugger");
            
            string preMsg = "";
            // fnArgs may be a function name string, used as given, or an arguments object, whose
            // callee name is used. Any other script type adds no prefix. For example, fnArgs
            // "Load" gives the prefix "Load() ".
            if (Type.GetScriptType(fnArgs) == "string") preMsg = ((string)fnArgs ?? "anonymous") + "() ";
            else if (Type.GetScriptType(fnArgs) == "object") preMsg = (fnArgs == null) ? "" :  (((string)Script.Literal("{0}.callee.name", fnArgs)??"anonymous") + "() ");

            string postMsg = "";

            // The exception text carries the logged suffix. Error(AjaxLoadError, "x", "Load")
            // gives the message "Ajax Load Error: x (LOGGED=true)", and the reported line is
            // "Load() " followed by the exception text.
            var ex = new Exception(exType + ": " + msg + IsLoggedTxt);
            msg = preMsg + ex + ((!string.IsNullOrEmpty(postMsg)) ? "\n" + postMsg : "");
            // This flag makes a later LogException call for the same exception return without
            // reporting it again.
            Type.SetField(ex, "mylogged", true);
            Inform.RawError(msg);
            SaveLog("errors", msg);
            return ex;
        }

        public static Exception AjaxError(string exname, string msg, jQueryXmlHttpRequest request, string verboseMsg, object fnArgs)
        {
            // Extra text is added on its own line only when it differs from both jQuery's generic
            // "error" and the status text. For example, status 404 with "Not Found" as both status
            // text and verboseMsg gives "msg: (404) Not Found".
            return (verboseMsg != "error" && verboseMsg != request.StatusText) ?
                    Error(exname, string.Format("{0}: ({1}) {2}\n{3}", msg, request.Status, request.StatusText, verboseMsg), fnArgs)
                :
                    Error(exname, string.Format("{0}: ({1}) {2}", msg, request.Status, request.StatusText), fnArgs);
        }

        public static void LogException(Exception ex, string msg)
        {
            if ((bool)Storage.GetLocal("DevStopOnError")) Script.Literal("debugger");
            // Stops here if Error or an earlier LogException call already marked this exception by
            // field or by message suffix.
            if((bool)Type.GetField(ex, "mylogged") || ex.Message.IndexOf(IsLoggedTxt) != -1) return;
            try {
                // Appends the exception text only when the caller's message does not already
                // contain it.
                if(msg.IndexOf(ex.ToString()) == -1) msg += " : " + ex;
                Inform.RawError(msg);
                Type.SetField(ex, "mylogged", true);
                msg += IsLoggedTxt;
                SaveLog("errors", msg);
                // The message is rewritten to include the suffix so the text check above also
                // catches it. The empty catch keeps any failure while reporting from reaching the
                // caller.
                Type.SetField(ex, "message", msg);
            }
            catch { }
        }

        [PreserveName, PreserveCase]
        public static void SaveLog(string log, string msg)
        {
            var dt = new Date();
            // Each log entry is one JSON object: t is epoch milliseconds, d is readable date and
            // time, i and e are the user id and email from Dirt, u is the page URL, m is the
            // message and b is the browser user agent.
            msg = Json.Stringify(new Dictionary(
                                    "t", dt.GetTime(),
                                    "d", dt.ToDateString() + " " + dt.ToTimeString(),
                                    "i", Dirt.UserId,
                                    "e", Dirt.Email,
                                    "u", Window.Location.Href,
                                    "m", msg,
                                    "b", Window.Navigator.UserAgent
                                ));
            // Asks file.app.php to write the entry to "<log>.txt" under the db "logs" path,
            // creating the path and file if needed.
            var d = new Dictionary(     "password", FileBlobBase.Password,
                                        "path", Uri.DbPath("logs"),
                                        "file", log + ".txt",
                                        "content", msg,
                                        "createPath", true,
                                        "createFile", true
                                        );
            // Sent without waiting, and both callbacks are empty, so a failed log write goes
            // unreported.
            jQuery.Ajax(new jQueryAjaxOptions()
            {
                Url = Uri.App("file.app.php"),
                Success = (a, b, c) => { },
                DataType = "jsonp",
                Data = d,
                Type = "POST",
                Error = (a, b, c) => { }
            });
        }
    }
}
