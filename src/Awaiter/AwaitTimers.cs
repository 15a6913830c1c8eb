/*
 * Wraps browser timers so each token remembers which clear function cancels it, letting ClearTimer
 * and ClearAll stop timeouts and intervals alike. A separate static field holds one delayed
 * spinner that all instances share.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;

namespace Awaiter
{
    [IgnoreNamespace]
    public class AwaitTimers
    {
        /// <summary>
        /// Maps each timer token to the browser function that cancels it; entries are removed only
        /// in ClearTimer.
        /// </summary>
        readonly Dictionary<int, TimerClearDelegate> _timers = new Dictionary<int, TimerClearDelegate>();

        public int SetTimeout(Action fn, int ms)
        {
            var token = Window.SetTimeout(fn, ms);
            // Storing clearTimeout here lets ClearTimer cancel without knowing the timer's kind.
            _timers[token] = (TimerClearDelegate)Script.Literal("clearTimeout");
            return token;
        }

        public int SetInterval(Action fn, int ms)
        {
            var token = Window.SetInterval(fn, ms);
            _timers[token] = (TimerClearDelegate)Script.Literal("clearInterval");
            return token;
        }

        public int ClearTimer(int timer)
        {
            var fnClr = _timers[timer];
            if (fnClr != null)
            {
                // Returns the clear function's own result and forgets the token; a token with no
                // stored function returns 0.
                int ret = fnClr(timer);
                _timers.Remove(timer);
                return ret;
            }
            return 0;
        }

        public void ClearAll()
        {
            foreach (var timer in this._timers)
                ClearTimer(timer.Key);
        }

        /// <summary>
        /// 0 means idle; any other value is a waiting timeout token or the -1 on-state.
        /// </summary>
        static int _delayedSpinner;

        public void StartDelayedSpinner()
        {
            // One spinner however often this is called: after 1300 ms, as FileBlobBase.GetDirAw
            // waits, the document's "Spinner" event turns it on and _delayedSpinner becomes -1.
            if (_delayedSpinner != 0) return;
            _delayedSpinner = Window.SetTimeout(() => { _delayedSpinner = -1; Await.Trigger("Spinner", true); }, 1300);
        }

        public void StopDelayedSpinner()
        {
            // A spinner that is on is turned off; one still waiting never starts.
            if (_delayedSpinner == -1) Await.Trigger("Spinner", false);
            else Window.ClearTimeout(_delayedSpinner);
            // Back to 0 so a later StartDelayedSpinner can arm a new timeout.
            _delayedSpinner = 0;
        }
    }
}
