/*
 * Utility functions for event handling and script objects. ClosureEv builds jQuery handlers that
 * pass extra values to a callback. ClassExtend and ListExtend call each other to deep-merge plain
 * objects and arrays. StaticInheritClass rebinds one global constructor name to another.
 * InsertText replaces the current selection in a text field.
 */
using jQueryApi;
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;
namespace Sytenex.Classes
{
    [IgnoreNamespace]
    public static class Helpers
    {
        /// <summary>
        /// These AlternateSignature overloads only declare extra typed shapes for the single
        /// ClosureEv defined below. At runtime every form calls that one function, so any trailing
        /// arguments a shorter form omits arrive as undefined.
        /// </summary>
        [AlternateSignature]
        public extern static jQueryEventHandler ClosureEv(Action<jQueryEvent, Dictionary> fn, Dictionary toClose);

        [AlternateSignature]
        public extern static jQueryEventHandler ClosureEv(Action<jQueryEvent, jQueryObject> fn, jQueryObject el);

        [AlternateSignature]
        public extern static jQueryEventHandler ClosureEv(Action<jQueryEvent, jQueryEventHandler> fn, jQueryEventHandler toClose);

        [AlternateSignature]
        public extern static jQueryEventHandler ClosureEv(Action<jQueryEvent, jQueryEventHandler> fn, jQueryEventHandler toClose, object arg2);

        public static void NoOp()
        {
        }

        public static void NoEv(jQueryEvent e)
        {
        }

        public static string MethodName(object o)
        {
            // Keeps only the segment after the last dot, so "A.B.run" gives "run"; a string
            // without a dot is returned whole.
            string[] arr = ((string)o).Split(".");
            return arr[arr.Length - 1];
        }

        public static object ClassExtend(object a, object b)
        {
            // A primitive b such as a number, string or boolean cannot be merged, so it replaces a
            // outright.
            if (b.GetScriptType() != "object")
            {
                // we can't use jQuery.Extend for this....  if b is not an object you have to replace a
                return b;
            }

            // Arrays are tested only after the typeof check because script arrays also report
            // "object".
            if (jQuery.IsArray(b))
            {
                return ListExtend((List<object>)a, (List<object>)b);
            }
            else
            {
                // A missing target becomes a new dictionary; assigning it back to a makes the
                // returned object the same one that dicta fills.
                var dicta = (Dictionary)(a = a ?? new Dictionary());
                var dictb = (Dictionary)b;

                foreach (KeyValuePair<string, object> kv in dictb)
                {
                    // Nested objects merge recursively instead of being overwritten, so
                    // a={x:{y:1}} merged with b={x:{z:2}} leaves a.x as {y:1,z:2}.
                    if (kv.Value.GetScriptType() == "object")
                        dicta[kv.Key] = ClassExtend(dicta[kv.Key], kv.Value);

                    else if (jQuery.IsArray(kv.Value))
                        dicta[kv.Key] = ListExtend((List<object>)dicta[kv.Key], (List<object>)kv.Value);

                    else dicta[kv.Key] = dictb[kv.Key];
                }
                return a;
            }
        }

        public static List<object> ListExtend(List<object> a, List<object> b)
        {
            // Elements merge index by index, so b's length limits the work and any extra items in
            // a are kept. For example, a=[1,{p:1},9] and b=[5,{q:2}] give [5,{p:1,q:2},9].
            a = (jQuery.IsArray(a) ? a : new List<object>());

            for (int i = 0; i < b.Count; i++)
            {
                a[i] = ClassExtend(a[i], b[i]);
            }
            return a;
        }

        /// <summary>
        /// The returned handler captures the three values when it is built and passes them, after
        /// the event, on every call.
        /// </summary>
        public static jQueryEventHandler ClosureEv(Action<jQueryEvent, jQueryEventHandler, object, object> fn, jQueryEventHandler arg1, object arg2, object arg3)
        {
            return delegate(jQueryEvent e)
            {
                fn(e, arg1, arg2, arg3);
            };
        }

        public static bool StaticInheritClass(string cls1, string cls2)
        {
            // inherits both prototype and static
            Script.Literal("jQuery.extend(window[{1}], window[{0}])", cls1, cls2);
            // The first literal copies cls1's members onto cls2's constructor; this one then
            // points the global cls1 name at cls2's object. Swapping the two lines would drop
            // cls1's own members before they were copied.
            Script.Literal("window[{0}] = window[{1}]", cls1, cls2);

            return true;
        }

        public static void InsertText(jQueryObject tx, string text)
        {
            // A defined selectionStart marks a field that supports selection ranges. The selected
            // text is replaced and the caret is placed just after the inserted text. The saved
            // scrollTop is then restored. For example, value "abcd" with selection 1..3 and text
            // "X" gives "aXd" with the caret at 2.
            Element ff = tx[0];
            if (ff.GetField("selectionStart").GetScriptType() != "undefined")
            {
                int scrl = ff.ScrollTop;
                int ss = ff.GetField<int>("selectionStart");
                int se = ff.GetField<int>("selectionEnd");
                string pretexts = tx.GetValue();
                tx.Value(pretexts.Substr(0, ss) + text + pretexts.Substr(se));
                ff.SetField("selectionStart", ss + text.Length);
                ff.SetField("selectionEnd", ss + text.Length);
                ff.SetField("scrollTop", scrl);
                tx.Focus();
            }
            else Inform.Error("InsertText has no selectionStart");
        }

    }
}
