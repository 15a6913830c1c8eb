/*
 * Escapes plain text into HTML one character at a time: markup characters become entities,
 * newlines become <br/> and spaces become &nbsp;.
 */
using System.Runtime.CompilerServices;
using jQueryApi;
using System.Json;
using System.Html;
using jQueryApi.UI.Widgets;

namespace Sytenex
{
	[IgnoreNamespace]
	public static class Transform
	{
		[AlternateSignature]
		public static extern string Htmlize(string txt);
		/// <summary>
		/// With the one-argument signature, pass is undefined and therefore false, so the text is
		/// escaped. For example, "a &lt;b&gt;\n" becomes "a&amp;nbsp;&amp;lt;b&amp;gt;&lt;br/&gt;".
		/// </summary>
		public static string Htmlize(string txt, bool pass)
		{
			if (pass) return txt;
			string ret = "";
			string ch;
			for (int i = 0; i < txt.Length; i++)
			{
				ch = txt.Substr(i, 1);
				switch (ch)
				{
					case "<":
						ret += "&lt;";
						continue;
					case ">":
						ret += "&gt;";
				        continue;
				    case "&":
						ret += "&amp;";
				        continue;
				    case "\n":
						ret += "<br/>";
						continue;
					// Each space becomes &nbsp; so runs of spaces survive HTML whitespace
					// collapsing.
					case " ":
						ret += "&nbsp;";
						continue;
				}
				ret += ch;
			}
			return ret;
		}
	}
}
