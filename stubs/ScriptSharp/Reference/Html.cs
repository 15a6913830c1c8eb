// Stand-in reference declarations for Script#'s System.Html namespace (the browser's window,
// document, elements and storage): only what the project's sources use.
using System.Runtime.CompilerServices;

namespace System.Html
{
    [ScriptName("window")]
    public sealed class Window
    {
        public static extern Window Self { get; }
        public static extern Window Top { get; }
        public static extern Document Document { get; }
        public static extern Location Location { get; }
        public static extern Navigator Navigator { get; }
        public static extern System.Html.Data.Storage LocalStorage { get; }
        public static extern System.Html.Data.Storage SessionStorage { get; }
        public static extern int SetTimeout(Action fn, int ms);
        public static extern int SetInterval(Action fn, int ms);
        public static extern void ClearTimeout(int id);
        public static extern void ClearInterval(int id);
        public extern int InnerWidth { get; }
        public extern int InnerHeight { get; }
        public extern int PageXOffset { get; }
        public extern int PageYOffset { get; }
    }

    [ScriptName("document")]
    public sealed class Document
    {
        public static extern Element Body { get; }
        public static extern Element DocumentElement { get; }
        public static extern Element ElementFromPoint(int x, int y);
    }

    public sealed class Location
    {
        public extern string Hostname { get; }
        [ScriptName("host")] public extern string HostnameAndPort { get; }
        public extern string Href { get; }
        public extern string Pathname { get; }
        public extern string Protocol { get; }
        public extern string Search { get; }
    }

    public sealed class Navigator
    {
        public extern string UserAgent { get; }
    }

    public class Element
    {
        [ScriptName("innerHTML")] public extern string InnerHTML { get; set; }
        public extern int ScrollTop { get; set; }
        public extern int ScrollLeft { get; set; }
        public extern int ClientWidth { get; }
        public extern int ClientHeight { get; }
        public extern string TagName { get; }
        public extern object Style { get; }
    }
}

namespace System.Html.Data
{
    public sealed class Storage
    {
        public extern int Length { get; }
        public extern string this[string key] { get; set; }
        [ScriptName("key")] public extern string GetKey(int i);
        public extern object GetItem(string key);
        public extern void SetItem(string key, object value);
        public extern void RemoveItem(string key);
    }
}

namespace System.Html.Data.Files { }
namespace System.Html.Media.Graphics { }
