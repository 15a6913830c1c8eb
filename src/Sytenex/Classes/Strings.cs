/*
 * String helpers for display and storage: capitalising the first letter, making file names,
 * collapsing whitespace, joining words, JSON that keeps function bodies as text, and repeating and
 * shortening strings. The tag sanitiser keeps a fixed list of formatting tags while escaping every
 * other angle bracket and bare ampersand. Helpers that check for null return an empty string for
 * it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Serialization;
using System.Html;

namespace Sytenex.Classes
{
	[IgnoreNamespace]
	public static class Strings
	{
		public static string ParaCase(string s)
		{
			return s != null ? s.Substr(0, 1).ToUpperCase() + s.Substr(1) : "";
		}

		public readonly static RegularExpression SafeFileNameRx = (RegularExpression)Script.Literal(@"/[^\w\d.-]+/g");

		public static string SafeFileName(string n)
		{
			// &nbsp; becomes a space first so the run replacement folds it into one underscore;
			// 'My File&nbsp;(1).PNG' becomes 'my_file_1_.png'.
			return n != null ? n.Replace("&nbsp;", " ").ReplaceRegex(SafeFileNameRx, "_").ToLowerCase() : "";
		}

		static readonly RegularExpression RxSquish = new RegularExpression(@"\s", "g");
		static readonly RegularExpression RxCompress = new RegularExpression(@"\s+", "g");

		public static string FilterWordsRx(string str, RegularExpression rx)
		{
			// Removes matches of rx, then collapses the gaps left behind into single spaces and
			// trims.
			return str.ReplaceRegex(rx, "").ReplaceRegex(RxCompress, " ").Trim();
		}

		public static string ParaSquishCase(string s)
		{
			return s != null ? ParaCase(s.ReplaceRegex(RxSquish, "")) : "";
		}

		public static object FnStringify(object item)
		{
			// Functions are written as their source text instead of being dropped, as
			// JSON.stringify does by default.
			return Json.Stringify(item,
				(n, v) => Type.GetScriptType(v) == "function" ? v.ToString() : v);
		}

		public static string WordJoin(string s1, string s2)
		{
			return ((s1 ?? "") + " " + (s2 ?? "")).ReplaceRegex((RegularExpression)Script.Literal(@"/\s+/g"), " ").Trim();
		}

		/// <summary>
		/// Groups: 1 an allowed tag (span and img only without on* attributes), 2 a stray '&lt;', 3
		/// a stray '&gt;', 4 an entity or a bare '&amp;'.
		/// </summary>
		static readonly RegularExpression AllowedTagsRx = (RegularExpression)Script.Literal(
			@"/(<\/?(?:b|i|u|em|h[0-9]|p|blockquote|abbr|acronym|address|cite|code|del|dfn|sub|sup|strike|big|small|pre|xmp|strong|ul|ol|li|dl|dt|dd|span(?:\s(?![^>]*\bon\w*\s*=)[^>]*)?|img(?:\s(?![^>]*\bon\w*\s*=)[^>]+))>)|(<)|(>)|(&(?:#[0-9]+|[a-z]+);|&)/gi");

		public static string SanitizeTags(string txt)
		{
			// The regex is global and shared, so LastIndex is reset before each run; each Exec
			// resumes from it.
			int prev = AllowedTagsRx.LastIndex = 0;
			string str = "";
			string[] m = AllowedTagsRx.Exec(txt);
			while (m != null) {
				int idx;
				// idx is the match start; the plain text from prev up to idx is copied unchanged.
				if ((idx = AllowedTagsRx.LastIndex - m[0].Length) > prev)
					str += txt.Substring(prev, idx);

				// Entities are kept, a lone '&' becomes &amp;, stray brackets are escaped and
				// allowed tags pass through. Example: 'a<b>&x' gives 'a<b>&amp;x'.
				if (m[4] != null) str += (m[4].Length > 1) ? m[4] : "&amp;";
				else if (m[3] != null) str += "&gt;";
				else if (m[2] != null) str += "&lt;";
				else if (m[1] != null) str += m[1];
				prev = AllowedTagsRx.LastIndex;
				m = AllowedTagsRx.Exec(txt);
			}
			// Appends the text after the last match.
			if (prev < txt.Length) str += txt.Substr(prev);
			return str;
		}

		public static string Reduce(string txt)
		{
			// Replaces leading and trailing whitespace runs with one space each and leaves inner
			// spacing alone.
			return txt.ReplaceRegex((RegularExpression)Script.Literal(@"/^\s+|\s+$/g"), " ");
		}

		public static string Times(int t, string txt)
		{
			var str = "";
			// A zero or negative t returns an empty string.
			while (t-- > 0)
				str += txt;
			return str;
		}

		public static string Shorten(string txt)
		{
			txt = txt ?? "";
			// Text over 60 characters keeps its first and last 30 around '...', giving 63
			// characters.
			return txt.Length <= 60 ? txt : txt.Substr(0, 30) + "..." + txt.Substr(txt.Length - 30);
		}
	}
}
