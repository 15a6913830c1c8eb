/*
 * Typed view of a browser File: size, name, MIME type and last-modified date.
 */
using System.Html;
using System.Runtime.CompilerServices;
namespace Sytenex
{
    public abstract class LocalFile
    {
        public int size;
        public string name;
        public string type;
        public string lastModifiedDate;
    }
}
