using System;
using jQueryApi;

namespace Awaiter
{
    /// <summary>Delegate for calls in Await that return a value</summary>
    /// <param name="awp">Await data</param>
    /// <returns>Object</returns>
	public delegate object AwaitObjectDelegate(Await awp);
    /// <summary>Delegate for calls in Await that return a value</summary>
	public delegate bool AwaitBoolDelegate();
    /// <summary>Delegate for calls in Await that return a value with an object</summary>
	public delegate bool AwaitBoolDelegateObject(object arg1);
    /// <summary>Delegate for calls in Await</summary>
    /// <param name="aw">Await data</param>
	public delegate void AwaitDelegate(Await aw);
    /// <summary>Delegate for cleaning up timer side effects</summary>
    /// <param name="timer">Result from a javascript timer call</param>
    /// <returns>from js clearTimeout is ignored</returns>
	public delegate int TimerClearDelegate(int timer);
}
