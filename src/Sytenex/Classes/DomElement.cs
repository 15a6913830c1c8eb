/*
 * Wraps a jQuery element set in a chainable object and provides static helpers for jQuery and the
 * browser DOM: custom document events, focus, scrolling, animations, keyboard bindings, viewport
 * measurement and polling. Methods ending in Aw take an Await and call its Done once their work,
 * often an animation, has finished, so callers can chain them in sequence. Most instance methods
 * act on the Element field or on its ".Jar" descendants. Several overloads are declared with
 * AlternateSignature and share one implementation, which checks argument types or Arguments.Length
 * at run time. Static fields hold state shared across instances: the id counter, elementFromPoint
 * detection flags and an off-screen focus target.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Html;
using jQueryApi;
using Awaiter;

namespace Sytenex.Classes
{
    /// <summary>
    /// Chainable wrapper over one jQuery set, with static DOM utilities.
    /// </summary>
    public class DomElement : Dirt
    {
        /// <summary>
        /// The jQuery set this wrapper acts on. FromHtml sets it, and the Append, Prepend,
        /// AppendTo, PrependTo and InsertAfter wrappers move or fill it.
        /// </summary>
        public jQueryObject Element;

        /// <summary>
        /// Each read increments the counter, so every call returns a new id: load time, "x", then
        /// the count, such as "Tx1" then "Tx2".
        /// </summary>
        public static string LclId { get { return IdTime + "x" +( ++_idCnt); } }
        public static bool BrowserDebug { get { return (bool)Storage.GetLocal("BrowserDebug"); } }
        /// <summary>
        /// Default duration in milliseconds for the fade and slide methods when no ms is given.
        /// </summary>
        const int SlideDown = 250;
        /// <summary>
        /// Setting this static field runs CreateOtherFocus once, when the type is initialized.
        /// </summary>
        static readonly bool OtherFocusCreated = CreateOtherFocus();
        /// <summary>
        /// Milliseconds at type load. It prefixes LclId, so ids from different page loads differ.
        /// </summary>
        static readonly int IdTime = new Date().GetTime();
        /// <summary>
        /// _efpCheck records that elementFromPoint's coordinate mode was measured. _efpRelative
        /// records that it expects viewport coordinates rather than page coordinates.
        /// </summary>
        static bool _efpCheck, _efpRelative;
        static int _idCnt;
        public static jQueryEvent LastEvent;
        public const string ResultRx = "result";
        static jQueryObject _otherFocusEl;

        [AlternateSignature]public static extern void Trigger(string nm);
        /// <summary>
        /// Custom events get a "_" prefix so they stay apart from native event names. A null arg
        /// triggers the event with no extra data.
        /// </summary>
        public static void Trigger(string nm, object arg)
        {
            nm = "_" + nm;
            if (arg != null)
                jQuery.Document.Trigger(nm, arg);
            else
                jQuery.Document.Trigger(nm);
        }

        [AlternateSignature]public static extern void Bind(string nm, Action<jQueryEvent, object> fn);
        /// <summary>
        /// Unbinding first leaves exactly one handler of this file's binding per event name, so a
        /// later Bind replaces an earlier one.
        /// </summary>
        public static void Bind(string nm, jQueryEventHandler fn)
        {
            nm = "_" + nm;
            jQuery.Document.Unbind(nm).Bind(nm, fn);
        }

        public void FocusItem(string selector)
        {   jQuery.Select(selector,Element).Focus();}

        public void ClearElement()
        {   if (Script.IsValue(Element)) Element.Empty();}

        public static bool IsValidName(string name) { return !string.IsNullOrEmpty(CleanName(name));}

        public static bool IsValidNames(string name1, string name2)
        {return IsValidName(name1) && IsValidName(name2);}


        public static void AddStyle(string style)
        {   Css.AddStyle(style);}

        public static string CleanName(string name)
        {return Script.IsNullOrUndefined(name) ? "" : name.Trim();}

        /// <summary>
        /// Uses the native outerHTML of the first element when the browser has it.
        /// </summary>
        public static string OuterHtml(jQueryObject el)
        {
            if ((bool)Script.Literal("'outerHTML' in {0}[0]", el))
                return (string)Script.Literal("{0}[0].outerHTML", el);

            // Fallback: moves the element into a temporary div placed right after it and reads the
            // div's innerHTML. It then puts the element back before the div and removes the div,
            // restoring its position.
            var wrapper = jQuery.FromHtml("<div/>").InsertAfter(el);
            el.AppendTo(wrapper);
            var ret = wrapper[0].InnerHTML;
            el.InsertBefore(wrapper);
            wrapper.Remove();
            return ret;
        }

        public static void CancelEvent(jQueryEvent e)
        {
            if (e == null)
                return;
            // Keeps the cancelled event in LastEvent, then stops other handlers, bubbling and the
            // browser default.
            LastEvent = e;
            e.StopImmediatePropagation();
            e.StopPropagation();
            e.PreventDefault();
        }

        public static void FocusElementAw(Await awp, jQueryObject el)
        {   el.Focus().Click(); awp.Done();}

        /// <summary>
        /// The 1 ms timeout runs focus and click after the current handler returns.
        /// </summary>
        public static void FocusElement(jQueryObject el)
        {  Window.SetTimeout(()=> el.Focus().Click(), 1);}


        /// <summary>
        /// Scrolls 2 px above the element's top. It passes the shared Await.AsyncAw, so no caller
        /// waits on it.
        /// </summary>
        public static void ScrollToElement(jQueryObject el)
        {   ScrollToPosAw(Await.AsyncAw, el.GetOffset().Top -2);}

        [AlternateSignature]public extern void ScrollToAw(Await awp);
        public void ScrollToAw(Await awp, jQueryObject el)
        {
            // With no el argument, falls back to this wrapper's Element.
            el = Script.Value(el, Element);
            ScrollToPosAw(awp, el.GetOffset().Top -2);
        }

        /// <summary>
        /// The animation's complete callback can fire once per matched element. The once flag makes
        /// Done run a single time.
        /// </summary>
        public static void ScrollToPosAw(Await awp, int y)
        {   var once = false; jQuery.Select("body,html,document").Animate(new Dictionary("scrollTop", y), 300, EffectEasing.Linear, () => { if (!once) { once = true; awp.Done();}});}

        [AlternateSignature]public static extern void ScrollInViewAw(Await awp, jQueryObject el);
        public static void ScrollInViewAw(Await awp, jQueryObject el, int bottomMargin)
        {
            // Arguments.Length tells an omitted margin apart from a passed one, and the default is
            // 5 px.
            bottomMargin = Arguments.Length > 2 ? bottomMargin : 5;
            if (el == null)
            {   awp.Done(); return;}

            // Example: window height 600 and scroll top 1000 give bottom 1600. An element at top
            // 1500 with outer height 200 ends at 1700, beyond 1600, so it scrolls to 1700 - 600 +
            // 5 = 1105.
            var windowHeight = WindowHeight();
            var bottom = windowHeight + DocumentScrollTop();
            var elemBottom  = el.GetOffset().Top + el.GetOuterHeight();
            if (elemBottom > bottom)
                ScrollToPosAw(awp, elemBottom - windowHeight + bottomMargin);
            else
                awp.Done();
        }

        public void RemoveAw(Await awp)
        {   Element.Remove(); awp.Done();}

        [AlternateSignature]public extern void FadeOutAw(Await awp);
        /// <summary>
        /// Animates the ".Jar" descendants, or Element itself if there are none. n counts
        /// outstanding callbacks, so Done runs after the last element finishes; three jars give
        /// three callbacks, and only the third calls Done.
        /// </summary>
        public void FadeOutAw(Await awp, int ms)
        {   ms = Script.Value(ms, SlideDown);
            var el = jQuery.Select(".Jar", Element);
            el = el.Length > 0 ? el : Element;
            int n = el.Length;
            el.FadeOut(ms, () => { if (--n == 0) awp.Done(); });}

        [AlternateSignature]public extern void FadeInAw(Await awp);
        public void FadeInAw(Await awp, int ms)
        {   ms = Script.Value(ms, SlideDown);
            var el = jQuery.Select(".Jar", Element);
            el = el.Length > 0 ? el : Element;
            int n = el.Length;
            el.FadeIn(ms, () => { if (--n == 0) awp.Done(); });}

        [AlternateSignature]public extern void SlideDownAw(Await awp);
        public void SlideDownAw(Await awp, int ms)
        {   ms = Script.Value(ms, SlideDown);
            var el = jQuery.Select(".Jar", Element);
            el = el.Length > 0 ? el : Element;
            int n = el.Length;
            el.SlideDown(ms, () => { if (--n == 0) awp.Done(); });}

        [AlternateSignature]public extern void SlideUpAw(Await awp);
        public void SlideUpAw(Await awp, int ms)
        {   ms = Script.Value(ms, SlideDown);
            var el = jQuery.Select(".Jar", Element);
            el = el.Length > 0 ? el : Element;
            int n = el.Length;
            el.SlideUp(ms, () => { if (--n == 0) awp.Done(); });}

        /// <summary>
        /// Uses the same target rule as the animations: ".Jar" descendants if any, else Element.
        /// </summary>
        public void HideJar()
        {
            var el = jQuery.Select(".Jar", Element);
            el = el.Length > 0 ? el : Element;
            el.Hide();
        }

        public void ShowJar()
        {
            var el = jQuery.Select(".Jar", Element);
            el = el.Length > 0 ? el : Element;
            el.Show();
        }

        [AlternateSignature]public extern void Focus();
        public void Focus(jQueryObject el)
        {
            el = Script.Value(el, Element);
            Window.SetTimeout(() => el.Focus(), 1);
        }

        /// <summary>
        /// The cast does not copy the event; the computed fields are written onto the event object
        /// itself. TargetX and TargetY are fractions of the target's size: an offset of 50 in a 200
        /// px wide target gives 0.25.
        /// </summary>
        public static TargetEvent CalcTargets(jQueryEvent e)
        {   TargetEvent e2 = (TargetEvent)(object)e;
            var el = jQuery.FromElement(e.Target);
            var off = el.GetOffset();
            e2.OffsetX = e.PageX - off.Left; e2.OffsetY = e.PageY - off.Top;
            e2.TargetWidth = el.GetWidth(); e2.TargetHeight = el.GetHeight();
            e2.TargetX = e.OffsetX / (double)e2.TargetWidth; e2.TargetY = e.OffsetY / (double)e2.TargetHeight;
            e2.TargetOffset = off;
            return e2;}

        /// <summary>
        /// Builds a regex literal with word boundaries and evaluates it. For example, HasClass("a
        /// Jar b", "Jar") is true and HasClass("Jars", "Jar") is false.
        /// </summary>
        public static bool HasClass(string all, string has)
        {   return RegMe(@"/\b" + has + @"\b/").Test(all);}

        /// <summary>
        /// Acts on the first element only. It cancels selectstart, sets the vendor user-select
        /// styles and sets the unselectable attribute.
        /// </summary>
        public static void Unselectable(jQueryObject el)
        {   Element _el = el[0];
            Type.SetField(_el, "onselectstart", Script.Literal("function() { return false; }"));
            Type.SetField(_el.Style, "MozUserSelect", "none");
            Type.SetField(_el.Style, "KhtmlUserSelect", "none");
            Type.SetField(_el, "unselectable", "on");}

        /// <summary>
        /// Each missing measure becomes 0. FFilterResults then picks the smallest nonzero of the
        /// three.
        /// </summary>
        public static int WindowWidth()
        {   return FFilterResults(Script.IsValue(Window.Self.InnerWidth) ? Window.Self.InnerWidth : 0,
                Script.IsValue(Document.DocumentElement) ? Document.DocumentElement.ClientWidth : 0,
                Script.IsValue(Document.Body) ? Document.Body.ClientWidth : 0);}

        public static int WindowHeight()
        {   return FFilterResults(Script.IsValue(Window.Self.InnerHeight) ? Window.Self.InnerHeight : 0,
                Script.IsValue(Document.DocumentElement) ? Document.DocumentElement.ClientHeight : 0,
                Script.IsValue(Document.Body) ? Document.Body.ClientHeight : 0);}

        public static int DocumentWidth()
        {   return jQuery.FromObject(jQuery.Document).GetWidth();}

        public static int DocumentHeight()
        {   return jQuery.FromObject(jQuery.Document).GetHeight();}

        /// <summary>
        /// The markup must be attached to the body to be measured. The result is [outerWidth,
        /// outerHeight], and the node is removed afterwards.
        /// </summary>
        public static int[] GetCodeDim(string html)
        {
            var joDiv = jQuery.FromHtml(html).AppendTo(Document.Body);
            var ret = (int[])Script.Literal("[{0},{1}]", joDiv.GetOuterWidth(), joDiv.GetOuterHeight());
            joDiv.Remove();
            return ret;
        }

        public static int DocumentScrollLeft()
        {   return FFilterResults(Script.IsValue(Window.Self.PageXOffset) ? Window.Self.PageXOffset : 0,
                Script.IsValue(Document.DocumentElement) ? Document.DocumentElement.ScrollLeft : 0,
                Script.IsValue(Document.Body) ? Document.Body.ScrollLeft : 0);}

        public static int DocumentScrollTop()
        {   return FFilterResults(Script.IsValue(Window.Self.PageYOffset) ? Window.Self.PageYOffset : 0, // Firefox
                Script.IsValue(Document.DocumentElement) ? Document.DocumentElement.ScrollTop : 0,  // IE6, IE7 and Firefox
                Script.IsValue(Document.Body) ? Document.Body.ScrollTop : 0);}  // IE4, IE5, IE6, IE7 and Firefox

        /// <summary>
        /// Returns the smallest nonzero of the three values, or 0 if all are zero. Example: 800,
        /// 780, 0 gives 780.
        /// </summary>
        private static int FFilterResults(int nWin, int nDocel, int nBody)
        {   Script.Literal("var n_result = {0} ? {0} : 0; if ({1} && (!n_result || (n_result > {1}))) n_result = {1};", nWin, nDocel);
            return (int)Script.Literal("{0} && (!n_result || (n_result > {0})) ? {0} : n_result;", nBody);}

        public static Element ElementFromPoint(int x, int y)
        {
            // since elementFromPoint is poorly implemented for the 'relative' versions of scrolling alignments
            if (!(bool)Script.Literal("document.elementFromPoint"))
                return null;
            // The probe needs the page scrolled by n. It asks for a point that is inside the
            // viewport in page coordinates but outside it in viewport coordinates. A null result
            // means the browser uses viewport coordinates. _efpCheck becomes true only when n > 0,
            // so an unscrolled page probes again on the next call.
            if (!_efpCheck)
            {   int n = 0; // scrollers
                if ((bool)Script.Literal("({0} = jQuery(document).scrollTop()) > 0", n))
                    _efpRelative = (bool)Script.Literal("document.elementFromPoint(0, {0} + jQuery(window).height() -1) == null", n);
                else if ((bool)Script.Literal("({0} = jQuery(document).scrollLeft()) > 0", n))
                    _efpRelative = (bool)Script.Literal("document.elementFromPoint({0} + jQuery(window).width() -1, 0) == null", n);
                _efpCheck = n>0;}
            // Converts page coordinates to viewport coordinates by subtracting the current scroll.
            if (_efpRelative)
            {   x -= jQuery.FromObject(Window.Document).GetScrollLeft();
                y -= jQuery.FromObject(Window.Document).GetScrollTop();}
            return Document.ElementFromPoint(x,y);}

        [AlternateSignature]public extern void EscapeKeyAction();
        /// <summary>
        /// Binds fn to the Escape key code, 27, with no qualifiers.
        /// </summary>
        public void EscapeKeyAction(jQueryEventHandler fn)
        {   AddKeyEvent(27, fn);}

        [AlternateSignature]public extern void AddKeyEvent(int keyCode, jQueryEventHandler fn);
        /// <summary>
        /// Each binding gets a unique namespaced event, "keydown." plus LclId. The event name is
        /// stored on this under "KeyToken" plus the key code. Passing a null fn unbinds the stored
        /// event for that key code; a new fn replaces it.
        /// </summary>
        public void AddKeyEvent(int keyCode, Action<jQueryEvent> fn, Dictionary qualifiers)
        {
            // An empty qualifiers dictionary matches every keydown with this key code. Entries
            // such as ctrlKey true must also match the event's fields.
            qualifiers = Script.Value(qualifiers, new Dictionary());
            var eventKey = "KeyToken" + keyCode;
            if (fn == null)
            {   RemKeyEvent((string)Type.GetField(this, eventKey));
                return;}
            if (Type.GetField(this, eventKey) != null) RemKeyEvent((string)Type.GetField(this, eventKey));
            var newEv = "keydown." + LclId;
            // The handler cancels the event before calling fn, so other keydown handlers and the
            // browser default do not run.
            jQueryEventHandler fnh = (e) => { if (e.Which == keyCode && this.ObjectsHave(qualifiers,e)) { CancelEvent(e); fn(e);}};
            var jqd = jQuery.FromObject(jQuery.Document);
            jqd.Bind(newEv, fnh);
            Type.SetField(this, eventKey, newEv);
        }


        /// <summary>
        /// True when every key of o1 has the same value in o2. Extra keys in o2 are ignored, and an
        /// empty o1 always gives true.
        /// </summary>
        public bool ObjectsHave(object o1, object o2)
        {   Dictionary d1 = (Dictionary)o1, d2 = (Dictionary)o2;
            foreach (KeyValuePair<string, object> kvp in d1)
            {   if (d1[kvp.Key] != d2[kvp.Key])
                    return false;}
            return true;}


        public void RemKeyEvent(string eventKey)
        {   jQuery.FromObject(jQuery.Document).Unbind(eventKey);}

        public static RegularExpression RegMe(string rx)
        {return (RegularExpression)Script.Eval(rx);}

        /// <summary>
        /// Strings pass when non-empty, booleans by their value, and anything else when it is
        /// neither null nor undefined.
        /// </summary>
        public static bool NotFailOrEmpty(object item)
        {   if (Type.GetScriptType(item) == "string") return !string.IsNullOrEmpty((string)item);
            if (Type.GetScriptType(item) == "boolean")
                return (bool)item;
            return Script.IsValue(item);}

        /// <summary>
        /// Only a boolean false fails; any other value, null included, passes.
        /// </summary>
        public static bool NotFail(object item)
        {
            if (Type.GetScriptType(item) == "boolean")
                return (bool)item;
            return true;
        }

        /// <summary>
        /// Runs once from the static initializer. It queues adding an off-screen focus target
        /// through Await, so document.body is not touched synchronously, and it waits until the body
        /// exists. While the initializer runs, OtherFocusCreated is still false, so this returns true.
        /// </summary>
        static bool CreateOtherFocus()
        {
            new Await().WaitDx(() => Document.Body != null).AddDx(a =>
            {
                // Placed 10000 px off-screen and 1 px square, so focusing it moves focus away
                // without showing anything.
                _otherFocusEl = jQuery.FromHtml(@"<div id='OtherFocus' tabindex='98989898' style='position:absolute;top:-10000px;left:-10000px;width:1px;height:1px'/>").AppendTo(Document.Body);
        }).Commit();
            return !OtherFocusCreated;
        }

        public static void Unfocus()
        {
            // Does nothing until the deferred div exists. It moves the div to 5 px below the
            // current scroll top before focusing, so focusing it does not jump the page.
            if (_otherFocusEl != null)
                _otherFocusEl.Offset((jQueryPosition)(object)new Dictionary("top", jQuery.Document.GetScrollTop() +5, "left", -10000)).Focus(); 
        }

        public static void Autosize(jQueryObject el)
        {
        }

        [AlternateSignature]public static extern void Defer(Action fn);
        /// <summary>
        /// ms -1 runs fn synchronously. An omitted ms defers by 1 ms.
        /// </summary>
        public static void Defer(Action fn, int ms)
        {   if (ms == -1) fn(); else Window.SetTimeout(fn, Arguments.Length > 1 ? ms : 1);}

        [AlternateSignature]public static extern void WaitOn(Action<jQueryObject> fn, string condition);
        [AlternateSignature]public static extern void WaitOn(Action fn, Func<bool> condition);
        [AlternateSignature]public static extern void WaitOn(Action fn, Func<bool> condition, int maxWait);
        [AlternateSignature]public static extern void WaitOn(Action<jQueryObject> fn, string condition, int maxWait);
        /// <summary>
        /// condition is either a function or a selector string. With a selector, fn receives the
        /// matched jQuery set; with a function, fn receives null. Checks repeat every 13 ms.
        /// </summary>
        public static void WaitOn(Action<object> fn, Func<bool> condition, int maxWait)
        {
            jQueryObject result = null;
            Boolean ok;
            switch(Type.GetScriptType(condition))
            {   case "function":
                    ok = condition();
                    break;
                default:
                    result = jQuery.Select((string)(object)condition);
                    ok = result.Length > 0;
                    break;
            }
            // A negative maxWait is an absolute deadline carried over from an earlier poll, not a
            // duration. A zero or missing maxWait means 5000 ms from now. For example, maxWait 2000 at time T
            // gives the deadline T+2000, and retries pass -(T+2000) so the deadline stays fixed.
            var dt = maxWait < 0 ? -maxWait : new Date().GetTime() + Script.Value(maxWait, 5000);
            // fn runs once the condition holds or the deadline passes, so it can run with the
            // condition still false, or with an empty selector result.
            if (new Date().GetTime() <= dt && !ok)
            {   Defer(() => WaitOn(fn, condition, -dt), 13);}
            else fn(result);}

        public static bool IsjQueryObject(object o) {
            return (bool)Script.Literal("{0} instanceof jQuery", o);
        }

        public DomElement FromHtml(string html)
        {   Element = jQuery.FromHtml(html);
            return this;}

        [AlternateSignature]public static extern Truple GetTruple(Element el);
        /// <summary>
        /// Accepts a raw Element or a jQuery set. It returns the "truple" data of the nearest
        /// ancestor-or-self with class Truple, or null when there is none.
        /// </summary>
        public static Truple GetTruple(jQueryObject el)
        {	if (!(bool)Script.Literal("({0} instanceof jQuery)", el)) el = jQuery.FromElement((Element)(object)el);
            var jo = el.Closest(".Truple");
            if (jo.Length > 0) return (Truple)jo.GetDataValue("truple");
            return null;}

        [AlternateSignature]public extern DomElement Append(jQueryObject el);
        /// <summary>
        /// The jQuery and DomElement overloads share this body, so the argument's run-time type
        /// picks which element to append.
        /// </summary>
        public DomElement Append(DomElement de)
        {   if ((bool)Script.Literal("({0} instanceof jQuery)", de))Element.Append((jQueryObject)(object)de);
            else Element.Append(de.Element);
            return this;}

        [AlternateSignature]public extern DomElement Prepend(jQueryObject el);
        public DomElement Prepend(DomElement de)
        {
            if ((bool)Script.Literal("({0} instanceof jQuery)", de)) Element.Prepend((jQueryObject)(object)de);
            else Element.Prepend(de.Element);
            return this;
        }

        [AlternateSignature]public extern DomElement AppendTo(string sel);
        [AlternateSignature]public extern DomElement AppendTo(jQueryObject el);
        /// <summary>
        /// Dispatches on run-time type: a selector string, a jQuery set, or another DomElement's
        /// Element.
        /// </summary>
        public DomElement AppendTo(DomElement de)
        {
            if (Type.GetScriptType(de) == "string") Element.AppendTo((string)(object)de);
            else if ((bool)Script.Literal("({0} instanceof jQuery)", de)) Element.AppendTo((jQueryObject)(object)de);
            else Element.AppendTo(de.Element);
            return this;
        }

        [AlternateSignature]public extern DomElement PrependTo(jQueryObject el);
        public DomElement PrependTo(DomElement de)
        {
            if ((bool)Script.Literal("({0} instanceof jQuery)", de)) Element.PrependTo((jQueryObject)(object)de);
            else Element.PrependTo(de.Element);
            return this;
        }

        [AlternateSignature]public extern DomElement InsertAfter(string sel);
        [AlternateSignature]public extern DomElement InsertAfter(jQueryObject el);
        public DomElement InsertAfter(DomElement de)
        {
            if (Type.GetScriptType(de) == "string") Element.InsertAfter((string)(object)de);
            else if ((bool)Script.Literal("({0} instanceof jQuery)", de)) Element.InsertAfter((jQueryObject)(object)de);
            else Element.InsertAfter(de.Element);
            return this;
        }

        public DomElement AddClass(string classNames)
        {   Element.AddClass(classNames);
            return this;}

        /// <summary>
        /// The value is converted to a string before it is set.
        /// </summary>
        public DomElement Attribute(string name, object value)
        {   Element.Attribute(name, value.ToString());
            return this;}

        public DomElement Html(string html)
        {   Element.Html(html);
            return this;}

        /// <summary>
        /// Searches only inside Element.
        /// </summary>
        public jQueryObject Select(string s)
        {   return jQuery.Select(s, Element);}
    }

    /// <summary>
    /// Field layout laid over a jQuery mouse event. CalcTargets fills OffsetX and OffsetY, the
    /// Target sizes and ratios, and TargetOffset; the other fields come from the event.
    /// </summary>
    public sealed class TargetEvent
    {
        public bool AltKey;
        public bool CtrlKey;
        public int OffsetX;
        public int OffsetY;
        public int PageX;
        public int PageY;
        public bool ShiftKey;
        public Element Target;
        public int TargetHeight;
        public jQueryPosition TargetOffset;
        public int TargetWidth;
        public double TargetX;
        public double TargetY;
        public string Which;
    }
}
