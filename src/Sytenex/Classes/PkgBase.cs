/*
 * Keeps an optional comma-separated log in local storage per partition and row key on top of
 * FileBlobBase, with append and read methods. Both return early while _storeLcl is false, and it
 * is set false and readonly here.
 */
using System.Runtime.CompilerServices;
using System.Serialization;
using System.Html;

namespace Sytenex.Classes
{
	[IgnoreNamespace]
	public class PkgBase : FileBlobBase
	{
		protected PkgBase() { }

		public const string ResultRx = "result";

		private readonly bool _storeLcl = false;

		public void AppendLcl(string partitionKey, string rowKey, string content)
		{
			if (!_storeLcl)
				return;
			// The key is the two keys concatenated, so ('a','bc') and ('ab','c') share one entry.
			string cur = (string)Window.LocalStorage.GetItem(partitionKey + rowKey) ?? "";
			// A comma goes only between entries: appending 'x' then 'y' stores 'x,y'.
			string updated = cur + ((string.IsNullOrEmpty(cur) ? "" : ",") + content);
			Window.LocalStorage.SetItem(partitionKey + rowKey, updated);
		}

		public string GetLcl(string partitionKey, string rowKey)
		{
			if (!_storeLcl)
				return null;
			return (string)Window.LocalStorage.GetItem(partitionKey + rowKey);
		}
	}
}
