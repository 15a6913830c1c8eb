using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;

namespace Awaiter
{
    [IgnoreNamespace]
    public class AwaitTimers
    {
        readonly Dictionary<int, TimerClearDelegate> _timers = new Dictionary<int, TimerClearDelegate>();

        public int SetTimeout(Action fn, int ms)
        {
            var token = Window.SetTimeout(fn, ms);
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

        static int _delayedSpinner;

        public void StartDelayedSpinner()
        {
        }

        public void StopDelayedSpinner()
        {
        }
    }
}
