/*
 * Holds app-wide constants: HTML entity strings for arrow icons, z-index layers that rise from
 * page content up to alerts, and the script's own undefined value.
 */
using System.Runtime.CompilerServices;

namespace Sytenex.Classes
{
    [IgnoreNamespace]
    public static class Constants
    {
        // Graphic icons, used widely:
        public const string UpMark = "&#x25B2;";
        public const string DownMark = "&#x25BC;";
        public const string LeftMark = "&#x25C4;";
        public const string RightMark = "&#x25BA;";

        // Zee-Indexes, as used in the app:
        public const int ZeeAnamae = 10;
        public const int ZeeControl = 50;
        public const int ZeeButton = 55;
        public const int ZeeMeta = 100;
        public const int ZeeMenu = 1000;
        public const int ZeeHider = 9999;
        public const int ZeeAlert = 10000;

        /// <summary>
        /// Emits the bare JavaScript undefined, not null.
        /// </summary>
        public static readonly object Undefined = Script.Literal("undefined");
    }
}
