/*
 * Text helpers and shared patterns. Pretty-printed JSON falls back to an empty string when
 * serialising throws, thousands separators are added to numeric strings, and precompiled
 * expressions test for trailing space, whitespace runs, CSS length units and email shape.
 */
using System;
using System.Runtime.CompilerServices;
using System.Serialization;
using System.Html;

namespace Sytenex.Classes
{
	[IgnoreNamespace]
	public static class Rx
	{
		[AlternateSignature]
		public extern static string PrettyJson(object jo);
		public static string PrettyJson(object jo, string indent)
		{
			try {
				// The identity replacer only fills the replacer slot so an indent can be passed;
				// the default indent is a tab.
				return Json.Stringify(jo, (n, v) => v, indent ?? "\t");
			} catch (Exception ex) {
				Inform.Warn(ex.Message);
			}
			return "";
		}

		public static string AddCommas(string num)
		{
			// Adds a comma after each digit followed by a multiple of three digits to the end of
			// its run; the lookbehind skips fraction digits, so '1234567.891' becomes
			// '1,234,567.891'.
			return num.ReplaceRegex((RegularExpression)Script.Literal(@"/(?<!\.\d*)(\d)(?=(\d\d\d)+(?!\d))/g"), "$1,");
		}

		public const string Placeholder = "<b>&nbsp;</b>";

		public readonly static RegularExpression HasEndSpace = new RegularExpression(@"[^\s]+\s+$");
		public readonly static RegularExpression WhiteSpace = new RegularExpression(@"\s+");
		public readonly static RegularExpression CssFilter = new RegularExpression(@"(px|pt|em)$");
		/// <summary>
		/// Case-insensitive, and requires a 2 to 4 letter ending after the last dot.
		/// </summary>
		public readonly static RegularExpression EmailFilter = (RegularExpression)Script.Literal(@"/^[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,4}$/i");
	}
}
