/*
 * Holds the settings a Pop reads in Configure and Close, with helpers that fill them from a
 * function, a message string or another options object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Html;
using jQueryApi;
using Sytenex.Classes;
namespace Sytenex {
    public sealed class PopOptions {
        public PopOptions(Pop pop) { Pop = pop; }
        public bool Cancel;
        public string CancelFace;
        public string Classes;
        public bool Closer;
        public Dictionary Css;
        public bool DragBar;
        public bool Draggable;
        public bool Glass;
        public bool Hider;
        public string Id;
        /// <summary>
        /// Top and Left both 0 means the pop is centred automatically.
        /// </summary>
        public int Left;
        public string Msg;
        public bool NoEscKey;
        public bool NoRetKey;
        public bool NoAddList;
        public bool NoGlassClose;
        public bool NoPnxPopClass;
        public bool Ok;
        public string OkFace;
        /// <summary>
        /// Back-reference to the owning pop, set to null when it closes.
        /// </summary>
        public Pop Pop;
        public string Style;
        public int Top;
        /// <summary>
        /// 0 keeps the stylesheet width.
        /// </summary>
        public int Width;
        /// <summary>
        /// Fade-in duration in milliseconds; 0 shows the pop at once.
        /// </summary>
        public int Fade = 300;
        /// <summary>
        /// Called by Close with a null argument when the pop ends in success; CancelFn is called
        /// likewise on failure.
        /// </summary>
        public jQueryEventHandler OkFn;
        public jQueryEventHandler CancelFn;
        /// <summary>
        /// Ignores its argument and always turns the Ok button on; SetCancel does the same for
        /// Cancel.
        /// </summary>
        public PopOptions SetOk(bool ic) {
            Ok = true;
            return this;
        }
        public PopOptions SetCancel(bool ic) {
            Cancel = true;
            return this;
        }
        [AlternateSignature]
        public extern PopOptions Set(string msg);
        /// <summary>
        /// Dispatches on the value's runtime script type, so one method serves every signature. A
        /// function is called with these options, a string becomes Msg, and anything else is
        /// deep-merged into these options with jQuery.Extend.
        /// </summary>
        public PopOptions Set(Action<PopOptions> fn) {
            switch (Type.GetScriptType(fn)) {
                case "function": {
                        fn(this);
                        break;
                    }
                case "string": {
                        Msg = (string)(object)fn;
                        break;
                    }
                default: {
                        jQuery.Extend(true, this, fn);
                        break;
                    }
            }
            return this;
        }
        [AlternateSignature]
        public extern PopOptions Set(PopOptions opt);
    }
}
