/*
 * Keyboard helpers. MapKey turns a key event into a descriptor string, and DoKeys uses it as the
 * lookup key into a map of actions. OnKey and its wrappers cancel the event and run a handler when
 * the key code matches. Inclusive code ranges classify keys as arrows, printable keys or editing
 * keys.
 */
using jQueryApi;
using ThemeChain;
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;


namespace Sytenex.Classes
{

    [IgnoreNamespace]
    public static class Keys
    {
        public static string MapKey(jQueryEvent e)
        {
            // Printable codes become their character, and any other code becomes its number plus
            // ":". Modifier letters always follow in the order c, s, a. Ctrl+Shift+A (which 65)
            // gives "Acs", and F2 (113) gives "113:".
            return (IsKey(e.Which, VisibleCodes) ? String.FromCharCode(e.Which) : (e.Which.ToString() + ":")) + (e.CtrlKey ? "c" : "") + (e.ShiftKey ? "s" : "") + (e.AltKey ? "a" : "");
        }

        public static string DoKeys(jQueryEvent e, Dictionary<string, KeyAction> map)
        {
            string descr = MapKey(e);
            // An unmapped descriptor yields no action. The method returns null when a handler ran
            // and returns the descriptor otherwise, so the caller can handle unknown keys itself.
            KeyAction action = map[descr];
            if (action != null)
            {
                action(e);
                return null;
            }
            Inform.Debug("Unknown MapKey={0}", descr);
            return descr;
        }

        public static void FilterAll(jQueryObject el)
        {
            // Stopping propagation keeps key events inside el from reaching ancestors, including
            // document handlers bound by DocKeyDown. The namespaced event names let each binding
            // be removed on its own.
            el.Bind("keydown.filterkeysdown", delegate(jQueryEvent e)
            { // cancelable
                e.StopPropagation();
            });

            el.Bind("keyup.filterkeysup", delegate(jQueryEvent e)
            { // cancelable
                e.StopPropagation();
            });
        }

        public static void RetKey(jQueryEvent e, jQueryEventHandler fn)
        {
            // Key codes 13, 27 and 9 are Enter, Escape and Tab; passing true means no modifier
            // condition applies.
            OnKey(e, 13, true, fn);
        }
        public static void ShiftRetKey(jQueryEvent e, jQueryEventHandler fn)
        {
            // The Shift state itself is passed as the condition, so a plain Enter is ignored.
            OnKey(e, 13, e.ShiftKey, fn);
        }
        public static void EscKey(jQueryEvent e, jQueryEventHandler fn)
        {
            OnKey(e, 27, true, fn);
        }
        public static void TabKey(jQueryEvent e, jQueryEventHandler fn)
        {
            OnKey(e, 9, true, fn);
        }
        public static void DocKeyDown(string ns, int code, bool quals, jQueryEventHandler handler)
        {
            // ns is appended directly to "keydown", so it should begin with a dot to form a jQuery
            // namespace. DocKeyReleaseAll later removes every document handler in that namespace.
            jQuery.Document.Bind("keydown" + ns, delegate(jQueryEvent e)
            {
                OnKey(e, code, quals, handler);
            }
        );
        }
        public static void DocKeyReleaseAll(string ns)
        {
            jQuery.Document.Unbind(ns);
        }

        public static void OnKey(jQueryEvent e, int code, bool quals, jQueryEventHandler handler)
        {
            // quals is a condition the caller has already evaluated. A match cancels the event
            // before the handler runs.
            if (e.Which == code && quals)
            {
                DomElement.CancelEvent(e);
                handler(e);
            }
        }

        static bool IsKey(int k, int[] codes)
        {
            // codes holds inclusive [low, high] pairs. For k=100 with VisibleCodes, 48–90 fails
            // and 96–111 matches.
            for (int i = 0; i < codes.Length; i += 2)
                if (k >= codes[i] && k <= codes[i + 1]) return true;
            return false;
        }

        public static bool ArrowKey(jQueryEvent e)
        {
            return IsKey(e.Which, ArrowCodes);
        }
        public static bool BlackKey(jQueryEvent e)
        {
            return IsKey(e.Which, BlackCodes);
        }
        public static bool ChangeKey(jQueryEvent e)
        {
            // On select elements only arrow keys count as changing the value; every other target
            // uses the editing-key ranges.
            switch (e.Target.TagName.ToLowerCase())
            {
                case "select": return ArrowKey(e);
            }
            return BlackKey(e);
        }

        // ranges of keycodes
        // v=86 a-z, n=110 numpad, semi=186, apos=222
        static readonly int[] ArrowCodes = new int[] { 37, 40 };
        /// <summary>
        /// Pairs: 48–90 are digits and letters, 96–111 the numeric keypad, and 186–222 punctuation.
        /// BlackCodes adds Backspace (8) and starts at Delete (46), leaving out Enter.
        /// </summary>
        static readonly int[] VisibleCodes = new int[] { 48, 90, 96, 111, 186, 222 };
        static readonly int[] BlackCodes = new int[] { 8, 8, 46, 90, 96, 111, 186, 222 }; // not ret

    }
}
