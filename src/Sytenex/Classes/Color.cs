/*
 * Holds an RGB color with opacity and prints it as CSS, e.g. red 255, green 0, blue 0, opacity 0.5
 * gives "rgba(255, 0, 0, 0.5)".
 */
using System.Html;
using System.Html.Media.Graphics;
using System.Runtime.CompilerServices;
using jQueryApi;
using jQueryApi.UI.Widgets;

namespace Sytenex.Classes
{
    public sealed class Color
    {
        public int red;
        public int green;
        public int blue;
        public double opacity;

        public override string ToString()
        {
            return "rgba(" + red + ", " + green + ", " + blue + ", " + opacity + ")";
        }
    }
}
