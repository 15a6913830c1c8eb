/*
 * Static CSS helpers for jQuery elements: clearing and copying inline styles, applying "prop:
 * value" strings, adding style sheets, and reading padding and border sizes from a style
 * dictionary. GetColor turns rgb(), rgba(), hex or "transparent" text into a Color, and
 * AlphaPercent, IsPartialColor, RealBgColor and Fade build on it. Methods paired with an
 * AlternateSignature declaration may be called without their last argument; some bodies check
 * Arguments.Length to tell the forms apart. Styles remembers names given to AddStyleOnce so each
 * is added once.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;
using jQueryApi;
using Awaiter;

namespace Sytenex.Classes
{
    [IgnoreNamespace]
    public static class Css
    {
        public const string White = "rgba(255, 255, 255, 1)";
        public const string Black = "rgba(0, 0, 0, 1)";

        public static void ResetCss(jQueryObject el)
        {
            if (el == null) return;
            // An empty value removes the inline setting so style sheets apply again; font-size and
            // font return to inherited sizing.
            el.CSS(new Dictionary("color", "",
                                  "background-color", "",
                                  "border-color", "",
                                  "border-width", "",
                                  "font-size", "100%",
                                  "font", "inherit",
                                  "vertical-align", "baseline"));
        }

        [AlternateSignature]
        public extern static void Clone(jQueryObject from, jQueryObject to);
        public static void Clone(jQueryObject from, jQueryObject to, string[] props)
        {
            // The two-argument form arrives with props null and copies every style the Jewl plugin
            // reports.
            if (props == null)
            {
                to.CSS(from.Plugin<Jewl>().GetStyles());
            }
            else
                foreach (string p in props)
                    to.CSS(p, from.GetCSS(p));
        }

        public static void Fill(jQueryObject el, string css)
        {
            // "color: red; margin: 0 4px;" sets color "red" and margin "0 4px"; empty fragments
            // such as the one after a trailing semicolon are skipped.
            string[] aFrags = css.Split(";");
            foreach (string frag in aFrags)
            {
                string[] p = frag.Split(":");
                if (string.IsNullOrEmpty(p[0])) continue;
                string v = frag.Substr(p[0].Length + 1).Trim();
                el.CSS(p[0].Trim(), v == "null" ? "" : v);
            }
        }
            
        public static string TrueId(string id)
        {
            // "box" becomes "#box" while "#box" is returned unchanged; TrueClass does the same
            // with a dot.
            return (id.CharAt(0) == '#') ? id : "#" + id;
        }
            
        public static string TrueClass(string cls)
        {
            return (cls.CharAt(0) == '.') ? cls : "." + cls;
        }

        public static void AddStyle(string style)
        {
            jQuery.FromHtml("<style type='text/css'/>")
                .Append(Dirt.Pluginify(style))
                .AppendTo("head");
        }

        /// <summary>
        /// Keyed by name; a stored name blocks later styles under it even if their text differs.
        /// </summary>
        private static readonly Dictionary<string, string> Styles = new Dictionary<string,string>();

        [AlternateSignature]
        public extern static void AddStyleOnce(string style);

        public static void AddStyleOnce(string name, string style)
        {
            // A one-argument call uses the style text as its own name; blank text is ignored.
            style = ((Arguments.Length > 1 ? style : name) ?? "").Trim();
            if (string.IsNullOrEmpty(style) || Styles[name] != null)
                return;
            Styles[name] = style;
            AddStyle(style);
        }

        public static void AddStyleTag(string url)
        {
            jQuery.FromHtml("<link rel='stylesheet' type='text/css' href='" + url + "'>")
                .AppendTo("head");
        }

        public static string UnitsOf(string v)
        {
            // Returns the last two characters, e.g. "12px" gives "px".
            return v.Substr(v.Length - 2, 2);
        }

        public static string AlphaPercent(string txt)
        {
            if (txt == null) return null;
            Color color = Css.GetColor(txt);
            // "rgba(0, 0, 0, 0.25)" gives "25"; colors without alpha give "100".
            return Math.Round(color.opacity * 100).ToString();
        }

        public static bool IsPartialColor(string txt)
        {
            if (txt == null) return false;
            Color color = Css.GetColor(txt);
            return color.opacity < 1 && color.opacity > 0;
        }

        public static string RealBgColor(jQueryObject el)
		{
			string c = el.GetCSS("background-color");
			// Climbs ancestors while the background is fully transparent ("transparent" counts)
			// and falls back to the body's background when none is left.
			while (int.Parse(AlphaPercent(c)) == 0)
			{
				el = el.Parent();
				if (el == null || !el.Is("*")) return jQuery.Select("body").GetCSS("background-color");
				c = el.GetCSS("background-color");
			}
			return c;
		}

        [AlternateSignature]
        public extern static int BorderWidth(Dictionary css);

        public static int BorderWidth(Dictionary css, int deef)
        {
            string style = (string)css["border-style"];
            // No border-style or "none" means no border, whatever width is set.
            if (style == null || style == "none") return 0;
            // Width comes from border-width, then border-left-width, then deef if it was passed,
            // else "0".
            string width = (string)(css["border-width"] ?? css["border-left-width"]) ?? (Arguments.Length > 1 ? deef.ToString() : null) ?? "0";
            return int.Parse(width);
        }

        [AlternateSignature]
        public extern static int PaddingTop(Dictionary css);

        public static int PaddingTop(Dictionary css, int deef)
        {
            // Script.Value takes the first of padding-top, deef and 0 that has a value, so the
            // one-argument form falls back to 0.
            string width = Script.Value<object>(css["padding-top"], deef, 0).ToString();
            return int.Parse(width);
        }
        [AlternateSignature]
        public extern static int PaddingLeft(Dictionary css);

        public static int PaddingLeft(Dictionary css, int deef)
        {
            string width = Script.Value<object>(css["padding-left"], deef, 0).ToString();
            return int.Parse(width);
        }
        [AlternateSignature]
        public extern static int PaddingRight(Dictionary css);

        public static int PaddingRight(Dictionary css, int deef)
        {
            string width = Script.Value<object>(css["padding-right"], deef, 0).ToString();
            return int.Parse(width);
        }
        [AlternateSignature]
        public extern static int PaddingBottom(Dictionary css);

        public static int PaddingBottom(Dictionary css, int deef)
        {
            string width = Script.Value<object>(css["padding-bottom"], deef, 0).ToString();
            return int.Parse(width);
        }

        public static int PaddingHorz(Dictionary css)
        {
            // Uses the one-argument forms, so a missing side adds 0.
            return PaddingLeft(css) + PaddingRight(css);
        }

        public static int PaddingVert(Dictionary css)
        {
            return PaddingTop(css) + PaddingBottom(css);
        }

        public static int OffsetVert(Dictionary css, int deef)
        {
            // Top and bottom padding plus the border counted twice: paddings 3 and 5 with a solid
            // 1 border give 3 + 5 + 2 = 10.
            return PaddingTop(css, deef) + PaddingBottom(css, deef) + (BorderWidth(css) * 2);
        }

		public static Color GetColor(string txt)
		{
			Color color = new Color();

			// Mapped to zero-alpha black so it parses through the rgba branch.
			txt = (txt == "transparent") ? "rgba(0, 0, 0, 0)" : txt;

			// try for rgb(100, 10, 5) or rgba(100, 10, 5, 0.5)
			RegularExpression rx = new RegularExpression(@"rgb\s*?\(\s*?(\d+)\s*?,\s*?(\d+)\s*?\,\s*?(\d+)\s*?\)|rgba\s*?\(\s*?(\d+)\s*?,\s*?(\d+)\s*?\,\s*?(\d+)\s*?,\s*?([\d.]+)\s*?\)");
			// rgb() fills groups 1 to 3 and rgba() fills 4 to 7; the branches below pick a form by
			// which groups are set.
			string[] aNums = rx.Exec(txt);

			if (aNums == null)
			{
				// try for #aabbcc or #abc
				rx = new RegularExpression(@"#([\da-f][\da-f])([\da-f][\da-f])([\da-f][\da-f])", "i");
				// Six-digit hex is tried before three-digit; either result lands in groups 1 to 3
				// and so takes the opaque rgb branch.
				aNums = rx.Exec(txt);
				if (aNums == null)
				    aNums = new RegularExpression(@"#([\da-f])([\da-f])([\da-f])", "i").Exec(txt);
				if (aNums != null)
				{
					// A single digit d stands for dd, so #abc is #aabbcc.
					aNums[1] = (int.Parse(aNums[1], 16) * (aNums[1].Length == 1 ? 17 : 1)).ToString();
					// "#0a3" gives 0 * 17 = 0, 10 * 17 = 170 and 3 * 17 = 51.
					aNums[2] = (int.Parse(aNums[2], 16) * (aNums[2].Length == 1 ? 17 : 1)).ToString();
					aNums[3] = (int.Parse(aNums[3], 16) * (aNums[3].Length == 1 ? 17 : 1)).ToString();
				}
			}

			if (aNums == null)
			{
				// Text that matches no form reads as opaque black.
				color.red = color.blue = color.green = 0;
				color.opacity = 1;
			}
			else if (aNums[1] != null)
			{
				// first flavor
				color.red = int.Parse(aNums[1]);
				color.green = int.Parse(aNums[2]);
				color.blue = int.Parse(aNums[3]);
				color.opacity = 1;
			}
			else
			{
				// second flavor
				color.red = int.Parse(aNums[4] ?? "0");
				color.green = int.Parse(aNums[5] ?? "0");
				color.blue = int.Parse(aNums[6] ?? "0");
				// Opacity is rounded to two places, e.g. 0.333 becomes 0.33.
				color.opacity = Math.Round(float.Parse(Script.Value(aNums[7], "1")) * 100) / 100;
			}

			return color;
		}

        public static string Fade(string c, double percent)
        {
            Color color = GetColor(c);
            // Subtracts percent as a fraction, clamps to 0..1 and rounds: "rgba(10, 20, 30, 0.8)"
            // faded by 0.25 gives opacity 0.55.
            color.opacity = Math.Round(Math.Min(Math.Max(color.opacity - percent, 0), 1) * 100) / 100;
            return color.ToString();
        }

        public static int Pint(jQueryObject el, string prop)
		{
			// Parses the element's value for prop as an integer.
			return int.Parse(el.GetCSS(prop));
		}
    }
}
