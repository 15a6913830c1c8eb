/*
 * Shared constants and static page state for the theme code: storage key names, user messages,
 * symbol entities and glyphs, and paths derived from the current URL. Whether the path contains
 * '/pages/' decides the root, db path and base URI, which are set once at type initialisation. The
 * property getters reread the URL on each call. It also stores a function's source in session
 * storage under PageActionKey and flags local hosts.
 */
using System;
using System.Html;
using System.Runtime.CompilerServices;
using System.Serialization;
using Sytenex;
using Sytenex.Classes;
using ThemeChain;

namespace ThemeChain
{
	[IgnoreNamespace]
	public class ThemeBase
	{
		public const string ErrorLogName = "errors";
		public const string EventLogName = "events";

		public const string Hearts = "&hearts;";
		public const string Clubs = "&clubs;";
		public const string Spades = "&spades;";
		public const string Diamonds = "&diams;";

		public const string Smile = "&#9786;";
		public const string Sun = "&#9788;";
		public const string Bullit = "&#9679;";
		public const string DragOrder = "≣";
		public const string CheckMark = "✔";
		public const string BallotBox = "☐";
		public const string BallotBoxChecked = "☑";
		public const string UpMark = "▲";
		public const string DownMark = "▼";
		public const string LeftMark = "◄";
		public const string RightMark = "►";

		public const string ForSure = "Remove for sure?";
		public const string DevPasswordKey = "DevPassword";
		public const string IsCheckedOut = "Cannot save your changes because someone else has this page checked out. Reload this page to check it out and see their changes.";
		public const string UndoKey = "UndoBuffer";
		public const string PageActionKey = "PageAction";
		public const string RedirectDataKey = "RedirectData";
		public const string DevServerKey = "DevServer";

		/// <summary>
		/// Static pages sit one folder deeper, so they need '../../' to reach the root and apply
		/// Uri.Front once more below.
		/// </summary>
		public readonly static bool IsStaticPage = Window.Location.Pathname.IndexOf("/pages/") != -1;
		public static string RootPath = IsStaticPage ? "../../" : "../";
		public static string AppPath = "App";
		public static string DbPath = IsStaticPage ? Uri.Join(RootPath, AppPath, "db") : "db";
		public static string AppUri = "App";
		public static string ScriptsUri = "Scripts";
		public static string MediaUri = "Scripts/Media";
		public static string MediaImgUri = "Scripts/Media/Img";
		public static string BaseUri = (IsStaticPage ? Uri.Front(Uri.Front(Window.Location.Href)) : Uri.Front(Window.Location.Href)) + "/";

		public static string BaseName { get { string n = Uri.Front(Window.Location.Href); return Uri.End(IsStaticPage ? Uri.Front(n) : n); } }
		/// <summary>
		/// Any '/pages' segment is removed first, so static and normal pages get the same key
		/// prefix.
		/// </summary>
		public static string KeyPrefix { get { return Uri.End(Uri.Front(Window.Location.Href).Replace("/pages", "")); } }
		public static string CuratePasswordKey { get { return KeyPrefix + "/CuratePassword"; } }

		public static bool GodMode;
		public static bool Reloading;
		public static bool Testing;
		public static bool ShiftKey;
		public static bool DynamicPaging;
		public static bool Publishing;
		public static bool ActivePage;

		public static string StdUnits = "px";
		/// <summary>
		/// Read from a global window.DevServer flag when the type initialises.
		/// </summary>
		public static bool DevServer = (bool)Script.Literal("window.DevServer");

		public static string UserId;
		public static string Email;

		public static string FnToObject(object v)
		{
			// When v carries a _targets array, the first function in it supplies the source text;
			// otherwise v's own text is returned.
			var targets = (object[])Type.GetField(v, "_targets");
			if (targets != null)
				foreach (var t in targets)
					if (Type.GetScriptType(t) == "function")
						return t.ToString();
			return v.ToString();
		}

		public static void PageAction(Action fn)
		{
			// Wraps the source as an immediately invoked call, so 'function(){...}' becomes
			// '(function(){...}())', stored as a string in session storage.
			var v = "(" + FnToObject(fn) + "())";
			Storage.SetSession(PageActionKey, v);
		}

		public static bool IsLocalhost {
			get { return new[] { "192.168.1.19", "localhost" }.Contains(Window.Location.Hostname); }
		}

		public static string ParseAnchorsToEdit(string txt)
		{
			return txt;
		}

		public static string ParseEditToAnchors(string txt)
		{
			return txt;
		}

		[PreserveName][PreserveCase]
		public static void Update()
		{ }
	}
}
