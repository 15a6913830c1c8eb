/*
 * Offers ready-made confirmation dialogs that run an Ok/Cancel pop as an Await step and then call
 * plain actions.
 */
using System;
using System.Runtime.CompilerServices;
using System.Html;
using jQueryApi;
using Sytenex.Classes;
using Awaiter;
namespace Sytenex {
    /// <summary>
    /// Common pops
    /// </summary>
    public class PopCommon : Pop {
        [AlternateSignature]
        public static extern void Choice(string msg, Action okFn);
        /// <summary>
        /// Nothing runs until Commit. The step's result is read as a bool, and okFn runs only when
        /// it is true, while alwaysFn runs either way.
        /// </summary>
        public static void Choice(string msg, Action okFn, Action alwaysFn) {
            new Await()
                .AddAw(new Action<Await, string>(Pop.OkCancelAw), msg)
                .AddDx(aw => {
                    bool ok = (bool)aw.Result;
                    if (ok) {
                        if (okFn != null) okFn();
                    }
                    if (alwaysFn != null) {
                        alwaysFn();
                    }
                })
                .Commit();
        }
        [AlternateSignature]
        public static extern void DeleteForSure(Action okFn);
        /// <summary>
        /// Choice with a fixed removal question.
        /// </summary>
        public static void DeleteForSure(Action okFn, Action alwaysFn) {
            Choice("Remove for sure?", okFn, alwaysFn);
        }
    }
}
