// Stand-in reference declarations for Script#'s jQueryApi (jQuery 1.x and jQuery UI): only what
// the project's sources use, each mapped to the jQuery call it stands for.
using System;
using System.Html;
using System.Runtime.CompilerServices;

namespace jQueryApi
{
    public delegate void jQueryEventHandler(jQueryEvent e);
    public delegate void AjaxSuccessCallback(object data, string textStatus, jQueryXmlHttpRequest request);
    /// <summary>
    /// jQuery often passes the third argument as the HTTP status text, such as "Not Found", rather
    /// than an Error, so Message may be undefined.
    /// </summary>
    public delegate void AjaxErrorCallback(jQueryXmlHttpRequest request, string textStatus, Exception error);
    public delegate void ElementIterationCallback(int index, Element element);
    public delegate bool ElementInterruptibleIterationCallback(int index, Element element);

    [ScriptName("jQuery")]
    public static class jQuery
    {
        [ScriptTemplate("this")] public static extern jQueryObject Current { get; }
        [ScriptTemplate("jQuery(this)")] public static extern jQueryObject This { get; }
        [ScriptTemplate("this")] public static extern Element Element { get; }
        [ScriptTemplate("jQuery(document)")] public static extern jQueryObject Document { get; }
        [ScriptTemplate("jQuery(window)")] public static extern jQueryObject Window { get; }
        [ScriptTemplate("jQuery({...})")] public static extern jQueryObject Select(string selector);
        [ScriptTemplate("jQuery({...})")] public static extern jQueryObject Select(string selector, jQueryObject context);
        [ScriptTemplate("jQuery({0})")] public static extern jQueryObject FromHtml(string html);
        [ScriptTemplate("jQuery({0})")] public static extern jQueryObject FromElement(Element e);
        [ScriptTemplate("jQuery({0})")] public static extern jQueryObject FromObject(object o);
        [ScriptTemplate("jQuery({0})")] public static extern void OnDocumentReady(Action fn);
        public static extern jQueryXmlHttpRequest Ajax(jQueryAjaxOptions options);
        public static extern object Extend(object target, object source);
        public static extern object Extend(bool deep, object target, object source);
        [ScriptName("extend")] public static extern T ExtendObject<T>(T target, T a, T b);
        public static extern bool IsArray(object o);
        public static extern bool IsFunction(object o);
    }

    [Imported]
    public class jQueryObject
    {
        public extern int Length { get; }
        public extern Element this[int i] { get; }
        [ScriptTemplate("{this}")] public extern T Plugin<T>();
        [ScriptName("val")] public extern string GetValue();
        [ScriptName("val")] public extern jQueryObject Value(string v);
        [ScriptName("html")] public extern string GetHtml();
        public extern jQueryObject Html(string html);
        public extern jQueryObject Text(string text);
        [ScriptName("css")] public extern string GetCSS(string name);
        [ScriptName("css")] public extern jQueryObject CSS(string name, string value);
        [ScriptName("css")] public extern jQueryObject CSS(Dictionary css);
        [ScriptName("css")] public extern jQueryObject CSS(object css);
        [ScriptName("attr")] public extern string GetAttribute(string name);
        [ScriptName("attr")] public extern jQueryObject Attribute(string name, string value);
        [ScriptName("attr")] public extern jQueryObject Attribute(Dictionary attrs);
        public extern jQueryObject RemoveAttr(string name);
        [ScriptName("data")] public extern object GetDataValue(string key);
        public extern jQueryObject Data(string key, object value);
        public extern jQueryObject RemoveData(string key);
        [ScriptName("offset")] public extern jQueryPosition GetOffset();
        public extern jQueryObject Offset(jQueryPosition p);
        public extern jQueryPosition Position();
        [ScriptName("width")] public extern int GetWidth();
        [ScriptName("height")] public extern int GetHeight();
        public extern jQueryObject Width(int w);
        public extern jQueryObject Height(int h);
        [ScriptName("outerWidth")] public extern int GetOuterWidth();
        [ScriptName("outerWidth")] public extern int GetOuterWidth(bool margins);
        [ScriptName("outerHeight")] public extern int GetOuterHeight();
        [ScriptName("outerHeight")] public extern int GetOuterHeight(bool margins);
        [ScriptName("innerWidth")] public extern int GetInnerWidth();
        [ScriptName("innerHeight")] public extern int GetInnerHeight();
        [ScriptName("scrollTop")] public extern int GetScrollTop();
        [ScriptName("scrollLeft")] public extern int GetScrollLeft();
        public extern bool Is(string selector);
        public extern int Index();
        public extern jQueryObject Closest(string selector);
        public extern jQueryObject Children();
        public extern jQueryObject Children(string selector);
        public extern jQueryObject First();
        public extern jQueryObject Last();
        public extern jQueryObject Parent();
        public extern jQueryObject Parent(string selector);
        public extern jQueryObject Find(string selector);
        public extern jQueryObject Next(string selector);
        public extern jQueryObject Each(ElementIterationCallback fn);
        public extern jQueryObject Each(ElementInterruptibleIterationCallback fn);
        public extern jQueryObject Bind(string events, jQueryEventHandler fn);
        public extern jQueryObject Unbind(string events);
        public extern jQueryObject Live(string events, jQueryEventHandler fn);
        public extern jQueryObject Die(string events);
        public extern jQueryObject Trigger(string name);
        public extern jQueryObject Trigger(jQueryEvent e);
        public extern jQueryObject Trigger(string name, object arg);
        public extern jQueryObject Click();
        public extern jQueryObject Click(jQueryEventHandler fn);
        [ScriptName("dblclick")] public extern jQueryObject DoubleClick(jQueryEventHandler fn);
        [ScriptName("mousedown")] public extern jQueryObject MouseDown(jQueryEventHandler fn);
        [ScriptName("mouseup")] public extern jQueryObject MouseUp(jQueryEventHandler fn);
        [ScriptName("mouseenter")] public extern jQueryObject MouseEnter(jQueryEventHandler fn);
        [ScriptName("mouseleave")] public extern jQueryObject MouseLeave(jQueryEventHandler fn);
        [ScriptName("focusin")] public extern jQueryObject FocusIn(jQueryEventHandler fn);
        [ScriptName("focusout")] public extern jQueryObject FocusOut(jQueryEventHandler fn);
        public extern jQueryObject Blur(jQueryEventHandler fn);
        public extern jQueryObject Focus();
        public extern jQueryObject Show();
        public extern jQueryObject Hide();
        public extern jQueryObject FadeIn(int ms);
        public extern jQueryObject FadeIn(int ms, Action fn);
        public extern jQueryObject FadeOut(int ms, Action fn);
        public extern jQueryObject SlideDown(int ms, Action fn);
        public extern jQueryObject SlideUp(int ms, Action fn);
        public extern jQueryObject Animate(Dictionary props, Dictionary options);
        public extern jQueryObject Animate(Dictionary props, int ms, EffectEasing easing, Action fn);
        public extern jQueryObject Remove();
        public extern jQueryObject Detach();
        public extern jQueryObject Empty();
        public extern jQueryObject Append(jQueryObject el);
        public extern jQueryObject Append(string html);
        public extern jQueryObject Prepend(jQueryObject el);
        public extern jQueryObject Prepend(string html);
        public extern jQueryObject AppendTo(jQueryObject el);
        public extern jQueryObject AppendTo(string selector);
        public extern jQueryObject AppendTo(Element el);
        public extern jQueryObject PrependTo(jQueryObject el);
        public extern jQueryObject InsertAfter(jQueryObject el);
        public extern jQueryObject InsertAfter(string selector);
        public extern jQueryObject InsertBefore(jQueryObject el);
        public extern jQueryObject ReplaceWith(jQueryObject el);
        /// <summary>
        /// jQuery always copies descendants. The second argument only decides whether their data
        /// and events are copied too.
        /// </summary>
        public extern jQueryObject Clone(bool withData, bool deep);
        public extern jQueryObject AddClass(string names);
        public extern jQueryObject RemoveClass(string names);
    }

    [Imported]
    public class jQueryEvent
    {
        public extern int Which { get; }
        public extern bool ShiftKey { get; }
        public extern bool CtrlKey { get; }
        public extern bool AltKey { get; }
        public extern int PageX { get; }
        public extern int PageY { get; }
        public extern int OffsetX { get; }
        public extern int OffsetY { get; }
        public extern Element Target { get; }
        public extern void StopPropagation();
        public extern void StopImmediatePropagation();
        public extern void PreventDefault();
    }

    [Imported]
    public sealed class jQueryPosition
    {
        public extern int Top { get; }
        public extern int Left { get; }
    }

    [Imported]
    public sealed class jQueryXmlHttpRequest
    {
        public extern int Status { get; }
        public extern string StatusText { get; }
    }

    [Imported, ScriptName("Object")]
    public sealed class jQueryAjaxOptions
    {
        public extern jQueryAjaxOptions();
        public string Url;
        public object Data;
        public string DataType;
        public string Type;
        public bool Cache;
        public AjaxSuccessCallback Success;
        public AjaxErrorCallback Error;
    }

    [NamedValues]
    public enum EffectEasing { Linear, Swing }
}

namespace jQueryApi.UI.Widgets { }
