/*
 * Runs chains of asynchronous steps on timers and loads scripts, JSON, text and stylesheets into
 * caches shared by every chain. Steps are added to a saved list (serial) or a parallel list, and
 * Commit copies the serial list, sets the counters and starts every parallel step on its own short
 * timer. Each step must end with Done; once no parallel step is pending, Next runs the serial
 * steps one at a time, and when the count reaches zero Finish runs the Always action and calls
 * Done on the parent chain. Vars are copied up to the parent at each ending. Exceptions go to a
 * handler matched by message prefix, then to the parent, and otherwise abort the chain and are
 * thrown again.
 */
using System;
using System.Html;
using System.Script;
using System.Dom;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Diagnostics;

using jQueryApi;

using Sytenex;
using Sytenex.Classes;


// ReSharper disable RedundantArgumentName

namespace Awaiter {
    /// <summary>
    /// A chain can be committed more than once, because Commit rebuilds the running serial list
    /// from the saved one each time.
    /// </summary>
    [IgnoreNamespace]
    public class Await {
        /// <summary>
        /// LogActions turns on the debug trace in LogDoFn. PassExceptions makes every step wrapper
        /// call its function without try/catch, so synchronous exceptions escape instead of going
        /// to ThrowEx.
        /// </summary>
        public static bool LogActions, PassExceptions;

        /// <summary>
        /// The timers of this chain. Commit clears all of them first, so polls and delays left from
        /// an earlier run are dropped.
        /// </summary>
        public readonly AwaitTimers AwaitTimer = new AwaitTimers();
        /// <summary>
        /// Filled by AddEv, one handler per name; no code in this class reads it.
        /// </summary>
        public Dictionary<string, jQueryEventHandler> Events;

        /// <summary>
        /// Maps a trimmed script url to false while it is loading and to true after success; failed
        /// urls are removed. Because it is static, each url is fetched once per page and every
        /// chain shares the result.
        /// </summary>
        private static readonly Dictionary<string, bool> Scripts = new Dictionary<string, bool>();
        /// <summary>
        /// The delay in ms used by SimulateAsync: 600 when the page host is one of the two listed
        /// names, otherwise 0.
        /// </summary>
        private static readonly int SimulatedLatency = new[] {"192.168.1.19", "localhost"}.Contains(Window.Location.Hostname) ? 600 : 0;

        /// <summary>
        /// Static cache shared by every chain: LoadJson and LoadText store fetched data under the
        /// given name, and LoadCss stores the stylesheet object under its path key.
        /// </summary>
        public static Dictionary<string, object> Files = new Dictionary<string, object>();

        /// <summary>
        /// Set by Abort and cleared by Commit; while set, Done and Next go to DoAbort instead of
        /// moving on.
        /// </summary>
        private bool _abort;
        private AwaitDelegate _alwaysAction;
        /// <summary>
        /// The parent chain given to Commit; it gets Done, Abort or the exception when this chain
        /// ends, and receives this chain's Vars.
        /// </summary>
        private Await _awp;
        /// <summary>
        /// Steps not yet done, serial and parallel together; Next finishes the chain when it is
        /// zero or less.
        /// </summary>
        private int _count;
        private Dictionary<string, AwaitDelegate> _exceptionHandlers;
        /// <summary>
        /// Set when the chain ends (Finish, DoAbort, RethrowAw), so later Done or Next calls, for
        /// example from late callbacks, return at once and the chain ends only once.
        /// </summary>
        private bool _ignore;
        private List<AwaitDelegate> _parallelActions;
        /// <summary>
        /// Parallel steps still pending; serial steps start only when it is zero or less.
        /// </summary>
        private int _queCount;
        /// <summary>
        /// When it has entries, Done traces and removes the last one.
        /// </summary>
        readonly List<string> _traceList = new List<string>();
        /// <summary>
        /// The running serial list, taken from the front by Next and cleared by no other method;
        /// _serialSaved is the template the Add methods append to and Commit clones.
        /// </summary>
        private List<AwaitDelegate> _serialActions;
        private List<AwaitDelegate> _serialSaved;
        /// <summary>
        /// Set just before an exception handler runs, so RethrowAw can pass the same exception on
        /// to the parent.
        /// </summary>
        private Exception _thrown;

        /// <summary>
        /// Longest time in ms that LoadCss polls for a new stylesheet before it gives up.
        /// </summary>
        private int _maxWaitStyleSheet = 20000;

        #region Members
        public object this[string n] {
            get { return Vars[n.Substr(0, 1) == "@" ? n.Substr(1) : n]; }
            set {
                n = n.Substr(0, 1) == "@" ? n.Substr(1) : n;
                Vars[n] = value;
                VarsModified[n] = true;
            }
        }
        /// <summary>
        /// Stored as the var "result", so it is copied up to the parent like any other var.
        /// </summary>
        public object Result { get { return this["result"]; } set { this["result"] = value; } }
        public Await Awp { get { return _awp; } }
        /// <summary>
        /// Values shared by the steps of a chain; at each ending they are copied into the parent
        /// for every key the parent has not set through its indexer.
        /// </summary>
        public readonly Dictionary<string, object> Vars = new Dictionary<string, object>();
        public readonly Dictionary<string, bool> VarsModified = new Dictionary<string,bool>();
        #endregion Members

        #region Reserved AddAw overloads
        /// <summary>
        /// A step: when required is a function, it is called with Result and a false return aborts
        /// the chain; otherwise Result must equal required. Either way it ends the step with Abort
        /// or Done.
        /// </summary>
        public static void RequireResultAw(Await awp, object required) {
            if (jQuery.IsFunction(required)) {
                AwaitBoolDelegateObject fn = (AwaitBoolDelegateObject)required;
                if (!fn(awp.Result)) {
                    awp.Abort();
                }
                else {
                    awp.Done();
                }
            }
            else if (awp.Result != required) {
                awp.Abort();
            }
            else {
                awp.Done();
            }
        }

        /// <summary>
        /// These extern overloads only add C# signatures for the one implemented method of the same
        /// name; in script every form reaches that method with the arguments actually passed.
        /// </summary>
        [AlternateSignature]
        public static extern void RequireResultAw(Await awp, bool required);

        [AlternateSignature]
        public static extern void RequireResultAw(Await awp, AwaitBoolDelegateObject fn);

        [AlternateSignature]
        // ReSharper disable once MemberCanBeMadeStatic.Local
        private extern void LogDoFn(object fn);

        // ReSharper disable once MemberCanBeMadeStatic.Local
        private void LogDoFn(object fn, object arg1, object arg2, object arg3) {
            // Logs only while LogActions is set, and only for delegates that carry a _targets
            // array. It logs the function name held at index 1, or the type name of the target at
            // index 0 when the name is empty. The arguments appear only when arg1 has a value.
            if (!LogActions) {
                return;
            }
            object[] tgt = (object[])Script.Literal("{0}._targets", fn);
            if (Script.IsValue(tgt)) {
                string strArgs = "()";
                if (Script.IsValue(arg1)) {
                    strArgs = string.Format("({0},{1},{2})", arg1, arg2, arg3);
                }

                if (tgt.Length > 1 && Script.IsValue(tgt[1])) {
                    string name = (string)Script.Literal("{0}._targets[1].name", fn);
                    if (Script.IsValue(name) && !string.IsNullOrEmpty(name)) {
                        Inform.Debug(string.Format("Await doing {0}{1}", name, strArgs));
                    }
                    else {
                        name = Script.Literal("{0}._targets[0]", fn).GetType().Name;
                        Inform.Debug(string.Format("Await doing (anonymous delegate){0}{1}", name, strArgs));
                    }
                }
            }
        }

        [AlternateSignature]
        // ReSharper disable once MemberCanBeMadeStatic.Local
        private extern void LogDoFn(object fn, object arg1);

        [AlternateSignature]
        // ReSharper disable once MemberCanBeMadeStatic.Local
        private extern void LogDoFn(object fn, object arg1, object arg2);


        // Reserved AddAw overloads, 1 parameter
        //
        [AlternateSignature]
        public extern Await AddAw(Action<Await, AwaitBoolDelegateObject> fn, AwaitBoolDelegateObject arg1);
        /// <summary>
        /// Each form reaches the four-argument AddAw below, and arguments that are not passed
        /// arrive undefined. The step gets the chain as its first argument and must call Done
        /// itself.
        /// </summary>
        [AlternateSignature]
        public extern Await AddAw(Action<Await> fn);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, int> fn, int arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, object> fn, object arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, Dictionary> fn, Dictionary arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, StoreParams> fn, StoreParams arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, bool> fn, bool arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, string> fn, string arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, DropResult> fn, DropResult arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, Action<object>> fn, Action<object> arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, Await> fn, Await arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, jQueryObject> fn, jQueryObject arg1);

        // Reserved AddAw overloads, 2 parameters
        //
        [AlternateSignature]
        public extern Await AddAw(Action<Await, jQueryObject, int> fn, jQueryObject arg1, int arg2);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, object, object> fn, object arg1, object arg2);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, object, Dictionary> fn, object arg1, Dictionary arg2);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, Dictionary, string> fn, Dictionary arg1, string arg2);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, Dictionary, jQueryObject> fn, Dictionary arg1, jQueryObject arg2);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, string, object> fn, string arg1, object arg2);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, string, int> fn, string arg1, int arg2);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, string, int, int> fn, string arg1, int arg2, int arg3);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, BlobTransfer> fn, BlobTransfer arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, object, BlobTransfer> fn, object arg1, BlobTransfer arg2);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, Action<BlobTransfer>> fn, Action<BlobTransfer> arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, PopOptions> fn, PopOptions arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, Action<PopOptions>> fn, Action<PopOptions> arg1);

        [AlternateSignature]
        public extern Await AddAw(Action<Await, object, Action<BlobTransfer>> fn, object arg1, Action<BlobTransfer> arg2);

        [AlternateSignature]
        public extern Await AddAw(Action<Await, string, bool> fn, string arg1, bool arg2);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, string, jQueryObject> fn, string arg1, jQueryObject arg2);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, string, string> fn, string arg1, string arg2);

        // Reserved AddAw overloads, 3 parameters
        //
        [AlternateSignature]
        public extern Await AddAw(Action<Await, string, string, string> fn, string arg1, string arg2, string arg3);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, string, string, object> fn, string arg1, string arg2, object arg3);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, string, string, Dictionary> fn, string arg1, string arg2, Dictionary arg3);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, string, string, Action<object>> fn, string arg1, string arg2, Action<object> arg3);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, string, string, Action<object,object[]>> fn, string arg1, string arg2, Action<object,object[]> arg3);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, List<object>> fn, List<object> arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, List<object>, string> fn, List<object> arg1, string arg2);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, List<object>, string, object> fn, List<object> arg1, string arg2, object arg3);

        // Reserved AddFn overloads
        //
        [AlternateSignature]
        public extern Await AddFn(Action fn);
        /// <summary>
        /// Each form reaches the two-argument AddFn, which calls Done after the function returns.
        /// </summary>
        [AlternateSignature]
        public extern Await AddFn(Action<int> fn, int arg1);
        [AlternateSignature]
        public extern Await AddFn(Action<bool> fn, bool arg1);
        [AlternateSignature]
        public extern Await AddFn(Action<string> fn, string arg1);
        [AlternateSignature]
        public extern Await AddFn(Action<string, string> fn, string arg1, string arg2);
        [AlternateSignature]
        public extern Await AddFn(Action<bool, double> fn, bool arg1, double arg2);
        [AlternateSignature]
        public extern Await AddFn(Action<object> fn, object arg1);
        [AlternateSignature]
        public extern Await AddFn(Action<jQueryObject> fn, jQueryObject arg1);

        /// <summary>
        /// Reaches Done(object) with no result, so Result is left as it is.
        /// </summary>
        [AlternateSignature]
        public extern Await Done();

        /// <summary>
        /// Reaches the Func form; a value that is not a function is compared with Result directly.
        /// </summary>
        [AlternateSignature]
        public extern Await AbortWhen(bool ic);

        /// <summary>
        /// With maxWaitMs missing, Script.Value falls back to 10000 ms.
        /// </summary>
        [AlternateSignature]
        public extern Await WaitDx(AwaitBoolDelegate fn);

        /// <summary>
        /// With no parent passed, the chain ends without telling anyone but its Always action.
        /// </summary>
        [AlternateSignature]
        public virtual extern Await Commit();

        [AlternateSignature]
        public extern Await LoadAndDo(string url, string className);

        [AlternateSignature]
        public extern Await LoadAndDo(string url, string className, Dictionary opts);

        [AlternateSignature]
        public extern Await LoadScript(string url);

        #endregion Reserved AddAw overloads

        #region helper constructor
        /// <summary>
        /// Each read builds a new, empty chain.
        /// </summary>
        public static Await AsyncAw { get { return new Await(); } }
        #endregion helper constructor

        #region helper delegates
        // could move to separate class, but this seems convenient
        public static void Trigger(string nm, object arg) {
            // Raises the named jQuery event on the document, with arg as its single extra handler
            // argument.
            jQuery.Document.Trigger(nm, new[] {arg});
        }

        /// <summary>
        /// Reads one record from a dictionary that a load step already stored in Files under key.
        /// </summary>
        public static Dictionary Vita(string key, string record) {
            return (Dictionary)((Dictionary)Files[key])[record];
        }
        #endregion helper delegates

        #region Internal closure methods & delegate helpers
        /// <summary>
        /// With an Always action set, that action runs on a 1 ms timer and then fn runs right after
        /// it; with none, fn runs at once. Finish, DoAbort and RethrowAw all end through here.
        /// </summary>
        private void DoAlways(Action<Await> fn) {
            Await my = this;
            if (_alwaysAction != null) {
                AwaitTimer.SetTimeout(delegate { _alwaysAction(my); fn(my); }, 1);
            }
            else {
                fn(my);
            }
        }

        public void ThrowEx(Exception ex) {
            // The handler key is the message text before its first colon, trimmed: "Ajax Load
            // Error: x.js" gives "Ajax Load Error". A message with no value gives "none".
            string exName = (Script.IsValue(ex.Message) ? ex.Message : "none").Split(":")[0].Trim();
            // Lookup order: a handler on this chain, then the parent chain (after copying Vars
            // up), and last a log entry, an abort and a throw.
            if (_exceptionHandlers != null && _exceptionHandlers.ContainsKey(exName)) {
                Inform.Trace(string.Format("Handling await exception: {0}", ex));
                AwaitDelegate f = _exceptionHandlers[exName];
                _thrown = ex;
                f(this);
            }
            else if (_awp != null) {
                ProxyVars();
                _awp.ThrowEx(ex);
            }
            else {
                Exceptions.LogException(ex, string.Format("Aborting await chain with exception: \"{0}\"", exName));
                Abort();
                // Thrown after Abort, so the chain and its parents have been told before the
                // exception leaves the current call.
                throw ex;
            }
        }

        public void ThrowAjax(string exType, string msg, jQueryXmlHttpRequest request, string verboseMsg, object fnArgs) {
            // Result is set to the message before the throw, so handlers and the parent can read
            // it.
            Exception e = Exceptions.AjaxError(exType, msg, request, verboseMsg, fnArgs);
            Result = e.Message;
            ThrowEx(e);
        }

        /// <summary>
        /// Static step helpers that suit HandleDl: AbortAw aborts, IgnoreAw counts the failed step
        /// as done, FinishAw ends the chain at once.
        /// </summary>
        public static void AbortAw(Await aw) {
            aw.Abort();
        }

        public static void IgnoreAw(Await aw) {
            aw.Done();
        }

        public static void FinishAw(Await aw) {
            aw.Finish();
        }

        /// <summary>
        /// Stops this chain from running more steps, then, after the Always action, passes the
        /// stored exception to the parent. With no parent or no stored exception nothing else
        /// happens.
        /// </summary>
        public static void RethrowAw(Await aw) {
            aw._ignore = true;
            aw.DoAlways(delegate {
                if (aw.Awp != null && aw._thrown != null) {
                    aw.ProxyVars();
                    aw.Awp.ThrowEx(aw._thrown);
                }
            });
        }

        /// <summary>
        /// _ignore is set first so repeated aborts do nothing more. The parent's Abort then aborts
        /// its own parent in turn, up to the top chain.
        /// </summary>
        private Await DoAbort() {
            _ignore = true;
            DoAlways(delegate {
                if (_awp != null) {
                    ProxyVars();
                    _awp.Abort();
                }
            });
            return this;
        }

        /// <summary>
        /// Each parallel step starts from its own 1 ms timer, so Commit returns before any step
        /// runs.
        /// </summary>
        private void ActionClosure(AwaitDelegate f) {
            Await my = this;
            AwaitTimer.SetTimeout(delegate { f(my); }, 1);
        }

        public static Dictionary FileDictionary(string key) {
            return (Dictionary)Files[key];
        }

        /// <summary>
        /// The parent's own assignments win: a key it marked in VarsModified is left alone.
        /// </summary>
        private void ProxyVars() {
            if (_awp != null) {
                foreach (KeyValuePair<string, object> kvp in Vars) {
                    if (!_awp.VarsModified[kvp.Key]) {
                        _awp.Vars[kvp.Key] = kvp.Value;
                    }
                }
            }
        }

        private void LoadScriptWait(string url) {
            // This polls every 13 ms until the script's success callback marks the url as true. If
            // the load fails, the error callback removes the entry and the poll ends here.
            if (!Scripts.ContainsKey(url)) {
                return;
            }
            // A pending url keeps the delayed spinner on and polls again; success stops the
            // spinner and ends the step.
            if (!Scripts[url]) {
                AwaitTimer.StartDelayedSpinner();
                AwaitTimer.SetTimeout(delegate { LoadScriptWait(url); }, 13);
            }
            else {
                AwaitTimer.StopDelayedSpinner();
                Done();
            }
        }
        #endregion Internal closure methods & delegate helpers

        #region Public methods
        #region Chain management

        /// <summary>
        /// Adds a parallel step. All parallel steps start together at Commit, before any serial
        /// step, and each must call Done itself.
        /// </summary>
        public Await Que(AwaitDelegate fn) {
            Await my = this;
            if (_parallelActions == null) {
                _parallelActions = new List<AwaitDelegate>();
            }
            // The wrapper logs and then runs fn. Unless PassExceptions is set, an exception thrown
            // while fn runs goes to ThrowEx of this chain; exceptions from its later callbacks are
            // not caught here.
            _parallelActions.Add(aw => {
                LogDoFn(fn);
                if (Await.PassExceptions) {
                    fn(aw);
                }
                else {
                    try {
                        fn(aw);
                    }
                    catch (Exception ex) {
                        my.ThrowEx(ex);
                    }
                }
            });

            // Commit recomputes both counters from the lists, so these increments only matter for
            // a chain that is already running.
            _count++;
            _queCount++;

            return this;
        }

        // AddDl doesn't call Done or Finish
        public Await AddDl(AwaitDelegate fn) {
            // Adds a serial step to the saved list, so it runs from the next Commit on. fn must
            // call Done, now or from a callback, or the chain does not move on.
            Await my = this;
            if (_serialSaved == null) {
                _serialSaved = new List<AwaitDelegate>();
            }
            _serialSaved.Add(aw => {
                LogDoFn(fn);
                if (Await.PassExceptions) {
                    fn(aw);
                }
                else {
                    try {
                        fn(aw);
                    }
                    catch (Exception ex) {
                        my.ThrowEx(ex);
                    }
                }
            });

            _count++;

            return this;
        }

        // AddDx calls Done
        public Await AddDx(AwaitDelegate fn) {
            // For synchronous work: Done is called right after fn returns. If fn throws, Done is
            // skipped and ThrowEx handles the exception.
            Await my = this;
            if (_serialSaved == null) {
                _serialSaved = new List<AwaitDelegate>();
            }
            _serialSaved.Add(aw => {
                LogDoFn(fn);
                if (Await.PassExceptions) {
                    fn(aw);
                    aw.Done();
                }
                else {
                    try {
                        fn(aw);
                        aw.Done();
                    }
                    catch (Exception ex) {
                        my.ThrowEx(ex);
                    }
                }
            });

            _count++;

            return this;
        }

        /// <summary>
        /// The arguments are captured when the step is added, not when it runs. The step must call
        /// Done itself.
        /// </summary>
        public virtual Await AddAw(Action<Await, object, object, object> fn, object arg1, object arg2, object arg3) {
            Await my = this;
            if (_serialSaved == null) {
                _serialSaved = new List<AwaitDelegate>();
            }
            _serialSaved.Add(aw => {
                LogDoFn(fn, arg1, arg2, arg3);
                if (Await.PassExceptions) {
                    fn(aw, arg1, arg2, arg3);
                }
                else {
                    try {
                        fn(aw, arg1, arg2, arg3);
                    }
                    catch (Exception ex) {
                        my.ThrowEx(ex);
                    }
                }
            });

            _count++;

            return this;
        }

        /// <summary>
        /// A parallel step that calls Done after fn returns, so it suits synchronous work.
        /// </summary>
        public Await QueFn(Action fn) {
            Await my = this;
            Que(aw => {
                LogDoFn(fn);
                if (Await.PassExceptions) {
                    fn();
                    aw.Done();
                }
                else {
                    try {
                        fn();
                        aw.Done();
                    }
                    catch (Exception ex) {
                        my.ThrowEx(ex);
                    }
                }
            });

            return this;
        }

        /// <summary>
        /// A serial step that runs fn with the captured arguments and then calls Done.
        /// </summary>
        public Await AddFn(Action<object, object> fn, object arg1, object arg2) {
            Await my = this;
            if (_serialSaved == null) {
                _serialSaved = new List<AwaitDelegate>();
            }
            _serialSaved.Add(aw => {
                LogDoFn(fn, arg1, arg2);
                if (Await.PassExceptions) {
                    fn(arg1, arg2);
                    aw.Done();
                }
                else {
                    try {
                        fn(arg1, arg2);
                        aw.Done();
                    }
                    catch (Exception ex) {
                        my.ThrowEx(ex);
                    }
                }
            });

            _count++;

            return this;
        }

        /// <summary>
        /// A second handler with the same name replaces the first.
        /// </summary>
        public Await AddEv(string name, jQueryEventHandler fn) {
            if (Events == null) {
                Events = new Dictionary<string, jQueryEventHandler>();
            }
            Events[name] = fn;
            return this;
        }
        
        #endregion Chain management

        #region Special Callbacks, Control, & Helpers
        /// <summary>
        /// Unlike the indexer, this writes Vars directly and leaves VarsModified unchanged.
        /// </summary>
        public void DoneWith(string n, object v) {
            Vars[n] = v;
            Done();
        }

        /// <summary>
        /// A null result keeps the earlier Result. _ignore is checked before _abort, so a chain
        /// that has already ended ignores late Done calls.
        /// </summary>
        public Await Done(object result) {
            if (result != null) {
                Result = result;
            }
            if (_ignore) {
                return this;
            }
            if (_abort) {
                return DoAbort();
            }

            // Traces and removes the last trace entry, when there is one.
            if (_traceList.Count > 0) {
                Inform.Trace("Done: "+_traceList[_traceList.Count-1]);
                _traceList.RemoveAt(_traceList.Count-1);
            }

            // Both counters fall on every Done. With 2 parallel and 1 serial step, Commit sets
            // 3/2; the parallel Done calls give 2/1 and then 1/0, which starts the serial step;
            // its Done gives 0/-1, and Next finishes.
            _count--;
            _queCount--;
            return Next();
        }

        /// <summary>
        /// Adds a serial step: fn is called with the chain when it is a function, or used as the
        /// value when it is not. A match with Result aborts the chain, and any other value ends the
        /// step.
        /// </summary>
        public Await AbortWhen(Func<Await, object> fn) {
            return AddDl(aw => {
                var compare = (bool)Script.Literal("typeof({0}) === 'function'", fn) ? fn(this) : fn;
                if (compare == Result) {
                    Abort();
                }
                else {
                    Done();
                }
            });
        }

        /// <summary>
        /// Puts fn at the head of the running serial list, so it runs next; it does nothing after
        /// an abort. fn is not wrapped, it is not added to _serialSaved, and the list must already
        /// exist from Commit.
        /// </summary>
        public Await InsertDl(AwaitDelegate fn) {
            if (!_abort) {
                System.Diagnostics.Debug.Assert(fn != null, "InsertDl fn != null");
                _serialActions.Insert(0, fn);
                _count++;
            }
            return this;
        }

        /// <summary>
        /// Only one action is kept, and a later call replaces it. It runs on a 1 ms timer before
        /// the parent is told.
        /// </summary>
        public Await Always(AwaitDelegate fn) {
            _alwaysAction = fn;
            return this;
        }

        /// <summary>
        /// exceptionName is matched against the text before the first colon of the message. The
        /// handler must end the step itself, for example with Done, Abort or RethrowAw.
        /// </summary>
        public Await HandleDl(string exceptionName, AwaitDelegate fn) {
            if (_exceptionHandlers == null) {
                _exceptionHandlers = new Dictionary<string, AwaitDelegate>();
            }
            _exceptionHandlers[exceptionName] = fn;
            return this;
        }

        /// <summary>
        /// Runs fn and then Done, so the failed step counts as completed and the chain goes on.
        /// </summary>
        public Await HandleDx(string exceptionName, AwaitDelegate fn) {
            Await my = this;
            return HandleDl(exceptionName, aw => {
                fn(my);
                my.Done();
            });
        }

        /// <summary>
        /// _abort is set before DoAbort, so any later Done or Next also goes to DoAbort.
        /// </summary>
        public Await Abort() {
            _abort = true;
            return DoAbort();
        }

        /// <summary>
        /// The timer belongs to AwaitTimer, so a new Commit cancels a pending sleep.
        /// </summary>
        public Await Sleep(int ms) {
            Await my = this;
            return AddDl(aw => {
                my.AwaitTimer.SetTimeout(delegate { my.Done(); }, ms);
            });
        }

        /// <summary>
        /// Polls Fn every 13 ms. Reaching the deadline still calls Done, so a wait never fails the
        /// chain. A missing TargetMs gets now plus 10000 ms.
        /// </summary>
        private void WaitAw(Await awp, object waitTarget) {
            Await my = this ;
            WaitTarget t = (WaitTarget)waitTarget;
            t.TargetMs = Script.Value(t.TargetMs, new Date().GetTime() + 10000);

            if (t.Fn()) {
                awp.Done();
            }
            else if (new Date().GetTime() >= t.TargetMs) {
                Inform.Trace(string.Format("WaitAw waited {0} for {1}", t.TargetMs, t.Fn));
                awp.Done();
            }
            else {
                AwaitTimer.SetTimeout(delegate { my.WaitAw(awp, t); }, 13); // just another way of doing delayed recursion
            }
        }

        /// <summary>
        /// The deadline is fixed when WaitDx is called, not when the step runs: with maxWaitMs 500
        /// and the clock at T, the step gives up at T+500.
        /// </summary>
        public Await WaitDx(AwaitBoolDelegate fn, int maxWaitMs) {
            WaitTarget fOb = new WaitTarget();

            fOb.Fn = fn;
            fOb.TargetMs = new Date().GetTime() + Script.Value(maxWaitMs, 10000);
            // WaitAw gets the running chain as awp and fOb as its target.
            return AddAw(WaitAw, fOb);
        }

        /// <summary>
        /// Ends the step after SimulatedLatency ms, which is 0 on every host but the two listed
        /// ones.
        /// </summary>
        public Await SimulateAsync() {
            return AddDl(aw => {
                AwaitTimer.SetTimeout(delegate { Done(); }, SimulatedLatency);
            });
        }

        /// <summary>
        /// Resets the flags and parent before the counters are set, so a chain ended in an earlier
        /// run can run again.
        /// </summary>
        public virtual Await Commit(Await awp) {
            AwaitTimer.ClearAll();
            _ignore = _abort = false;
            _awp = Script.IsValue(awp) ? awp : null;

            if (_serialSaved != null) {
                _serialActions = _serialSaved.Clone();
            }
            // For example, 3 saved serial steps and 2 parallel steps give _queCount 2 and _count
            // 5.
            _queCount = _parallelActions == null ? 0 : _parallelActions.Count;
            // Every step, serial or parallel, must call Done before the chain finishes.
            _count = (_serialActions == null ? 0 : _serialActions.Count) + _queCount;

            return DoActions();
        }

        /// <summary>
        /// With parallel steps, each one starts on its own timer, and _abort is checked between
        /// starts; their Done calls later lead into the serial phase. With none, Next starts the
        /// first serial step right away.
        /// </summary>
        private Await DoActions() {
            if (_queCount > 0) {
                foreach (AwaitDelegate f in _parallelActions) {
                    if (_abort) {
                        return DoAbort();
                    }
                    ActionClosure(f);
                }
            }
            else {
                Next();
            }
            return this;
        }

        /// <summary>
        /// Runs one serial step at a time, each on a 1 ms timer, and only once no parallel step is
        /// pending; the step's own Done calls Next again.
        /// </summary>
        private Await Next() {
            Await my = this;
            if (_ignore) {
                return this;
            }
            if (_abort) {
                return DoAbort();
            }

            if (_queCount <= 0 && _count > 0) {
                AwaitDelegate f = _serialActions[0];
                _serialActions.RemoveAt(0);
                AwaitTimer.SetTimeout(delegate { f(my); }, 1);
                return this;
            }

            if (_count <= 0) {
                Finish();
            }

            return this;
        }

        /// <summary>
        /// Can be called directly to end the chain early: _ignore stops any remaining steps. The
        /// parent's Done counts as the end of the step that started this chain.
        /// </summary>
        public void Finish() {
            _ignore = true;
            DoAlways(delegate {
                if (Script.IsValue(_awp)) {
                    ProxyVars();
                    _awp.Done();
                }
            });
        }
        #endregion Control actions

        #region Special Actions
        /// <summary>
        /// After the script is loaded, className "A.B" is looked up as window["A"]["B"] and called
        /// with e and opts. A missing opts becomes an empty dictionary, and errors in this step are
        /// only logged.
        /// </summary>
        public Await LoadAndDo(string url, string className, Dictionary opts, jQueryEvent e) {
            opts = opts ?? new Dictionary();
            LoadScript(url);
            AddDx(delegate {
                try {
                    string[] parts = className.Split(".");
                    // Only the first two dotted parts are used.
                    Action<jQueryEvent, Dictionary> fn = (Action<jQueryEvent, Dictionary>)Script.Literal("window[{0}][{1}]", parts[0], parts[1]);

                    fn(e, opts);
                }
                catch (Exception ex) {
                    Exceptions.LogException(ex, string.Format("LoadAndDo({0}, {1})", url, className));
                }
            });

            return this;
        }

        /// <summary>
        /// The url is loaded at most once across all chains; a url another chain is still loading
        /// is only polled. When fn is passed, it is added as a following AddAw step.
        /// </summary>
        public Await LoadScript(string url, Action<Await> fn) {
            // quite poorly understood, so read carefully here!
            Await my = this;
            const string fnArgs = "Await.LoadScript";
            if (url == null) {
                return this;
            }
            url = url.Trim();

            AddDl(aw => {
                if (!Scripts.ContainsKey(url)) {
                    jQueryAjaxOptions opts = new jQueryAjaxOptions();
                    opts.Url = url;
                    opts.DataType = "script";
                    opts.Success = delegate {
                        Scripts[url] = true;
                    };
                    opts.Error = delegate(jQueryXmlHttpRequest request, string textStatus, Exception error) {
                        // A failed url is forgotten, so a later LoadScript of it tries again.
                        Scripts.Remove(url);
                        my.AwaitTimer.StopDelayedSpinner();
                        my.ThrowEx(Exceptions.AjaxError("Ajax Load Error", url, request, textStatus, fnArgs));
                    };

                    jQuery.Ajax(opts);
                    // The entry must exist before polling starts, or LoadScriptWait would return
                    // without ever calling Done.
                    Scripts[url] = false;

                    my.LoadScriptWait(url);
                }
                else {
                    if (!Scripts[url]) {
                        my.LoadScriptWait(url);
                    }
                    else {
                        my.Done();
                    }
                }
            });

            // Arguments.Length counts the arguments actually passed in script, so the one-argument
            // form adds no step.
            if (Arguments.Length > 1) {
                AddAw(fn);
            }
            return this;
        }

        /// <summary>
        /// Caching is off, so each call fetches again. Success stores the data under name and calls
        /// Done; failure stores null under name and sends an Ajax error to ThrowEx. A null name
        /// skips storing in both cases.
        /// </summary>
        public Await LoadJson(string name, string url) {
            Await my = this;
            const string fnArgs = "Await.LoadJson";

            return AddDl(aw => {
                jQuery.Ajax(new jQueryAjaxOptions {
                    Url = url,
                    DataType = "json",
                    Type = "GET",
                    Cache = false,
                    Success = delegate(object data, string textStatus, jQueryXmlHttpRequest request1) {
                        if (name != null) {
                            Files[name] = data;
                        }
                        my.Done();
                    },
                    Error = delegate(jQueryXmlHttpRequest request, string textStatus, Exception error) {
                        if (name != null) {
                            Files[name] = null;
                        }
                        my.ThrowEx(Exceptions.AjaxError("Ajax Load Error", url, request, textStatus, fnArgs));
                    },
                });
            });
        }

        /// <summary>
        /// Fetches the body as html text into Files[name]. A failure leaves Files unchanged and
        /// goes to ThrowEx.
        /// </summary>
        public Await LoadText(string name, string url) {
            Await my = this;
            const string fnArgs = "Await.LoadText";

            return AddDl(aw => {
                jQuery.Ajax(new jQueryAjaxOptions {
                    Url = url,
                    DataType = "html",
                    Type = "GET",
                    Cache = false,
                    Success = delegate(object data, string textStatus, jQueryXmlHttpRequest request1) {
                        Files[name] = data;
                        my.Done();
                    },
                    Error = delegate(jQueryXmlHttpRequest request, string textStatus, Exception error) {
                        my.ThrowEx(Exceptions.AjaxError("Ajax Load Error", url, request, textStatus, fnArgs));
                    },
                });
            });
        }

        /// <summary>
        /// urlKey is the url's path with the first ".." replaced by the theme base name; it is both
        /// the cache key and the text searched for in sheet hrefs.
        /// </summary>
        public Await LoadCss(string url) {
            Await my = this;
            string urlKey = Uri.Path(url).ReplaceFirst("..", ThemeChain.ThemeBase.BaseName);

            return AddDl(aw => {
                if (Files.ContainsKey(urlKey)) {
                    my.Done();
                    return;
                }
                // A sheet already in the document, for example from page markup, is cached without
                // adding a link.
                var sheet = HasStyleSheet(urlKey);
                if (sheet != null) {
                    Files[urlKey] = sheet;
                    my.Done();
                    return;
                }

                var link = jQueryApi.jQuery.FromHtml("<link/>")
                    .Attribute(new Dictionary(new object[] {
                            "rel", "stylesheet",
                            "type", "text/css",
                            "href", url,
                        }
                    ));

                link.AppendTo("head");
                // ReSharper disable ObjectCreationAsStatement
                if (Type.HasField(Window.Document, "styleSheets")) {
                    int mark = new Date().GetTime() + my._maxWaitStyleSheet;
                    // Declared before the call so the callback can clear its own interval.
                    int tmr = 0;
                    tmr = my.AwaitTimer.SetInterval(delegate {
                        sheet = my.HasStyleSheet(urlKey);
                        if (sheet != null || new Date().GetTime() > mark) {
                            my.AwaitTimer.ClearTimer(tmr);
                            Files[urlKey] = sheet;
                            my.Done();
                        }
                    }, 5);
                }
                else {
                    // Without styleSheets the load can't be checked, so the step ends after a
                    // fixed 250 ms.
                    my.AwaitTimer.SetTimeout(delegate { my.Done(); }, 250);
                }
            });
            // ReSharper restore ObjectCreationAsStatement
        }

        /// <summary>
        /// Returns the first sheet whose href contains url as a substring, so "theme/site.css"
        /// matches "/app/theme/site.css". Sheets without an href, such as inline styles, are
        /// skipped, and null means none matched.
        /// </summary>
        private DynamicStyleSheet HasStyleSheet(string url) {
            DynamicStyleSheet[] ssa = (DynamicStyleSheet[])Type.GetField(Window.Document, "styleSheets");
            foreach (DynamicStyleSheet sheet in ssa) {
                if (!string.IsNullOrEmpty(sheet.href) && sheet.href.IndexOf(url) >= 0) {
                    return sheet;
                }
            }
            return null;
        }

        #endregion Special Actions

        #endregion Public methods
    }
}
// ReSharper restore RedundantArgumentName
