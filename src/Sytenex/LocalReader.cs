/*
 * Typed views of a browser FileReader and its event; DropFileManager creates the reader with new
 * FileReader(), so readAsDataURL runs the native method, not this empty body.
 */
using System;
using System.Html;
using System.Runtime.CompilerServices;
using System.Html.Data.Files;
namespace Sytenex
{
	public abstract class LReaderEvent
    {
        public object target;
    }
    public abstract class LocalReader
    {
        public Action<LReaderEvent> onerror;
        public Action<LReaderEvent> onloadend;

        public void readAsDataURL(LocalFile file) {}
    }
}
