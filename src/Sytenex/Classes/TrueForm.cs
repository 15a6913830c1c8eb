/*
 * Base class whose own script fields are copied to and from page elements. Each method walks the
 * object's properties and skips functions. The ByName pair uses inputs whose name equals the
 * property; the ByClass pair uses the property name capitalised as a class and goes through the
 * Jewl plugin's FValueString accessors. Scooping converts the read text back to the type the
 * property held before, so a field's initial value fixes its type.
 */
using System;
using System.Runtime.CompilerServices;
using jQueryApi;

namespace Sytenex.Classes
{
	[IgnoreNamespace]
	public class TrueForm
	{
		public void FillFormByName()
		{
			// Casting this to Dictionary enumerates the instance's script properties as key/value
			// pairs.
			foreach (var e in (Dictionary)(object)this) {
				if (Type.GetScriptType(e.Value) != "function")
					jQuery.Select("input[name=" + e.Key + "]").Value(e.Value.ToString());
			}
		}

		public void ScoopFormByName()
		{
			var obj = (Dictionary)(object)this;
			foreach (var e in obj) {
				if (Type.GetScriptType(e.Value) != "function") {
					// The type comes from the current value: boolean uses bool.Parse, number uses
					// ParseInt so '3.7' becomes 3, and anything else stays a string.
					switch (Type.GetScriptType(obj[e.Key])) {
						case "boolean":
							obj[e.Key] = bool.Parse(jQuery.Select("input[name="+e.Key+"]").GetValue());
							break;
						case "number":
							obj[e.Key] = Number.ParseInt(jQuery.Select("input[name="+e.Key+"]").GetValue());
							break;
						default:
							obj[e.Key] = jQuery.Select("input[name=" + e.Key + "]").GetValue();
							break;
					}
				}
			}
		}

		public void FillFormByClass()
		{
			foreach (var e in (Dictionary)(object)this) {
				// A field 'userName' maps to the selector '.UserName'.
				var cls = e.Key.Substr(0, 1).ToUpperCase() + e.Key.Substr(1);
				if (Type.GetScriptType(e.Value) != "function")
					jQuery.Select("." + cls).Plugin<Jewl>().FValueString(e.Value.ToString());
			}
		}

		public void ScoopFormByClass()
		{
			var obj = (Dictionary)(object)this;
			foreach (var e in obj) {
				var cls = e.Key.Substr(0, 1).ToUpperCase() + e.Key.Substr(1);
				if (Type.GetScriptType(e.Value) != "function") {
					switch (Type.GetScriptType(obj[e.Key])) {
						case "boolean":
							obj[e.Key] = bool.Parse(jQuery.Select("." + cls).Plugin<Jewl>().GetFValueString());
							break;
						case "number":
							obj[e.Key] = Number.ParseInt(jQuery.Select("." + cls).Plugin<Jewl>().GetFValueString());
							break;
						default:
							obj[e.Key] = jQuery.Select("." + cls).Plugin<Jewl>().GetFValueString();
							break;
					}
				}
			}
		}
	}
}
