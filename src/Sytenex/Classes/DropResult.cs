/*
 * Carries what DropTarget.DropObject extracts from a drop: pointer position, target, offered data
 * types, a candidate URL per type, the dropped HTML and files, and url, the candidate chosen.
 * Abstract, it is only a typed view over the plain dictionary DropObject fills.
 */
using System.Runtime.CompilerServices;
using jQueryApi;
using System.Collections.Generic;

namespace Sytenex.Classes 
{
    public abstract class DropResult
    {
        public bool done;
        public List<LocalFile> files;
        public string html;
        public string htmlurl;
        public string imgurl;
        public int mouseX;
        public int mouseY;
        public int pageX;
        public int pageY;
        public string selectTo;
        public string srcurl;
        public jQueryObject target;
        public string texturl;
        public string texturl2;
        public List<string> types;
        public string uriurl;
        public string url;
        public string urlPrime;
    }
}
