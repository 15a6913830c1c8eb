/*
 * A mutable RGBA color. Parse fills the channels from CSS-style strings: "transparent", rgb(),
 * rgba() and 3-, 4-, 7- or 9-character hex. Chainable setters adjust single channels. Formatters
 * write CSS rgb/rgba, hex, or plain comma lists.
 */
using System;
using System.Runtime.CompilerServices;
using System.Serialization;


namespace Sytenex.Classes
{
    [IgnoreNamespace]
    public class NColor
    {
        /// <summary>
        /// Channels are not range-checked; Alpha defaults to 1, meaning fully opaque.
        /// </summary>
        public int Red, Green, Blue;
        public double Alpha = 1;

        public string ToRgba()
        {
            return string.Format("rgba({0}, {1}, {2}, {3})", Red, Green, Blue, Alpha);
        }
        public string ToRgb()
        {
            return string.Format("rgb({0}, {1}, {2})", Red, Green, Blue);
        }
        public string ToPhp()
        {
            return string.Format("{0},{1},{2}", Red, Green, Blue);
        }
        public string ToPhpa()
        {
            return string.Format("{0},{1},{2},{3}", Red, Green, Blue, Alpha);
        }
        public string ToHex()
        {
            // Hex output drops alpha apart from this case: only a fully transparent color maps to
            // the keyword. Red=10 becomes "a", which D2 pads to "0a".
            if (Alpha == 0) return "transparent";
            return string.Format("#{0}{1}{2}", D2(Red.ToString(16)), D2(Green.ToString(16)), D2(Blue.ToString(16)));
        }
        /// <summary>
        /// Each setter returns this for chaining, e.g. new NColor().R(255).A(0.5).ToRgba() gives
        /// "rgba(255, 0, 0, 0.5)".
        /// </summary>
        public NColor R(int c)
        {
            Red = c; return this;
        }
        public NColor G(int c)
        {
            Green = c; return this;
        }
        public NColor B(int c)
        {
            Blue = c; return this;
        }
        public NColor A(double a)
        {
            Alpha = a; return this;
        }

        public NColor Parse(string c)
        {
            c = c.Trim();
            // The default is opaque black, used when no branch matches or parsing fails.
            string[] a = new[] { "0", "0", "0", "1" };

            // Each branch rewrites the matched text into a JSON array of strings and parses it. If
            // a pattern does not match, the text is left unchanged and Json.Parse throws. The
            // catch then keeps the default values.
            try
            {
                if (c == "transparent")
                {
                    a = new[] { "0", "0", "0", "0" };
                }
                else if (c.IndexOf("rgba") == 0) a = (string[])Json.Parse(c.ReplaceRegex((RegularExpression)Script.Literal("/^rgba\\((\\d+),\\s*(\\d+),\\s*(\\d+),\\s*([.\\d]+)\\)$/"), "[\"$1\",\"$2\",\"$3\",\"$4\"]"));
                else if (c.IndexOf("rgb") == 0) a = (string[])Json.Parse(c.ReplaceRegex((RegularExpression)Script.Literal("/^rgb\\((\\d+),\\s*(\\d+),\\s*(\\d+)\\)$/"), "[\"$1\",\"$2\",\"$3\",\"1\"]"));
                else if (c.IndexOf("#") == 0)
                {
                    if (c.Length == 7) a = (string[])Json.Parse(c.ReplaceRegex((RegularExpression)Script.Literal("/^#([\\dA-F][\\dA-F])([\\dA-F][\\dA-F])([\\dA-F][\\dA-F])$/i"), "[\"$1\",\"$2\",\"$3\",\"1\"]"));
                    else if (c.Length == 4) a = (string[])Json.Parse(c.ReplaceRegex((RegularExpression)Script.Literal("/^#([\\dA-F])([\\dA-F])([\\dA-F])$/i"), "[\"$1$1\",\"$2$2\",\"$3$3\",\"1\"]"));
                    else if (c.Length == 9)
                    {
                        // The 9-character form is #AARRGGBB, so the first pair moves to the alpha
                        // slot. "#80FF0000" gives ["FF","00","00","80"], and 0x80/255=0.50196 is
                        // cut to "0.50".
                        a = (string[])Json.Parse(c.ReplaceRegex((RegularExpression)Script.Literal("/^#([\\dA-F][\\dA-F])([\\dA-F][\\dA-F])([\\dA-F][\\dA-F])([\\dA-F][\\dA-F])$/i"), "[\"$2\",\"$3\",\"$4\",\"$1\"]"));
                        a[3] = (Number.ParseInt(a[3], 16) / 255.0).ToString().Substr(0, 4);
                    }
                    else if (c.Length == 5)
                    {
                        // Shorthand #ARGB doubles each digit: "#8F00" gives "88","FF","00","00",
                        // and alpha 136/255 becomes "0.53".
                        a = (string[])Json.Parse(c.ReplaceRegex((RegularExpression)Script.Literal("/^#([\\dA-F])([\\dA-F])([\\dA-F])([\\dA-F])$/i"), "[\"$2$2\",\"$3$3\",\"$4$4\",\"$1$1\"]"));
                        a[3] = (Number.ParseInt(a[3], 16) / 255.0).ToString().Substr(0, 4);
                    }
                }
            }
            catch (Exception ex)
            {
                Inform.Debug("Failed to convert color {0} : {1}", c, ex);
            }

            // Any "#" input keeps its channels as hex digits, so base 16 is chosen. rgb, rgba and
            // transparent values are decimal. Alpha is always parsed as a decimal number.
            var base10 = (c.Substr(0, 1) == "#" ? 16 : 10);

            Red = Number.ParseInt(a[0], base10);
            Green = Number.ParseInt(a[1], base10);
            Blue = Number.ParseInt(a[2], base10);
            Alpha = Number.ParseDouble(a[3]);

            return this;
        }


        public static string D2(string dgts)
        {
            // Pads a single hex digit to two characters so every channel fills its two-digit slot.
            return dgts.Length == 1 ? "0" + dgts : dgts;
        }
    }

}
