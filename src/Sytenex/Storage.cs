/*
 * Saves values to browser local or session storage under a name and reads them back with their
 * type restored. Objects are written as '@@object@@' plus JSON with functions kept as source text;
 * anything else is stored as its string form. Reading parses marked or brace-wrapped strings as
 * JSON and maps 'true', 'false', 'null' and 'undefined' back to those values. Other text is
 * returned unchanged, and a missing key gives undefined.
 */
using System;
using Sytenex.Classes;
using System.Html;
using System.Serialization;

namespace Sytenex
{
	public static class Storage
	{
		public static void SetLocal(string n, object v)
		{
			DbPackage(n, v, Window.LocalStorage);
		}

		public static void SetSession(string n, object v)
		{
			DbPackage(n, v, Window.SessionStorage);
		}

		public static object GetLocal(string n)
		{
			return DbUnpackage(n, Window.LocalStorage);
		}

		public static object GetSession(string n)
		{
			return DbUnpackage(n, Window.SessionStorage);
		}

		public static void RemoveLocal(string n)
		{
			try {
				Window.LocalStorage.RemoveItem(n);
			} catch (Exception) {
				// If removal throws, the entry is blanked instead and later reads back as an empty
				// string.
				Window.LocalStorage[n] = "";
			}
		}

		public static void RemoveSession(string n)
		{
			try {
				Window.SessionStorage.RemoveItem(n);
			} catch (Exception) {
				Window.SessionStorage[n] = "";
			}
		}

		public static bool CompareLocal(string n, object v)
		{
			return CompareObjects(DbUnpackage(n, Window.LocalStorage), v);
		}

		public static bool CompareObjects(object a, object b)
		{
			// Null or undefined on either side compares unequal, even when both are missing.
			if (Script.IsNullOrUndefined(a) || Script.IsNullOrUndefined(b))
				return false;
			// Compared by JSON text, so key order matters: {a:1,b:2} differs from {b:2,a:1}.
			return Json.Stringify(a) == Json.Stringify(b);
		}

		static void DbPackage(string n, object v, System.Html.Data.Storage store)
		{
			// Arrays and null also report 'object' and get the marker; numbers read back as
			// strings, since only the four words in StringValue are converted.
			switch (Type.GetScriptType(v)) {
				case "object":
					v = "@@object@@" + Strings.FnStringify(v);
					break;
				default:
					v = "" + v;
					break;
			}
			store.SetItem(n, v);
		}

		static object DbUnpackage(string n, System.Html.Data.Storage store)
		{
			string v = (string)store.GetItem(n);
			object result;
			if (Script.IsNull(v))
				result = Script.Literal("undefined");
			else if (((RegularExpression)Script.Literal(@"/^@@object@@|^\{.*\}$/")).Test(v)) {
				// '@@object@@' is 10 characters, so the JSON starts at index 10, or at 0 for a
				// plain '{...}' string.
				int i = v.Substr(0, 1) == "{" ? 0 : 10;
				try {
					result = Json.Parse(v.Substr(i));
				} catch (Exception ex) {
					// Unparseable stored text is logged and read as undefined instead of throwing.
					Inform.Debug("Syntax error parsing stored \"" + n + "\" object: " + ex);
					result = Script.Literal("undefined");
				}
			}
			else
				result = StringValue(v);
			return result;
		}

		public static object StringValue(string v)
		{
			switch (v) {
				case "true":
					return true;
				case "false":
					return false;
				case "null":
					return null;
				case "undefined":
					return Script.Literal("undefined");
			}
			return v;
		}
	}
}
