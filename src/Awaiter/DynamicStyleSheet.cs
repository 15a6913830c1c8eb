/*
 * Gives script code typed access to a browser style sheet's fields; being Imported, it declares a
 * shape and adds no code of its own.
 */
using System.Html;
using System.Runtime.CompilerServices;

namespace Awaiter 
{
    [Imported]
    public sealed class DynamicStyleSheet
    {
        public Element[] cssRules;
        public string href;
        public int length;

        public Element[] rules;
        public string title;
    }
}
