/*
 * Runs the file and blob helpers against the server scripts and checks what comes back: round
 * trips of strings, objects and lists, calls queued on one file, refusal of writes over newer
 * files, backups, compressed content, errors, emptying folders, mail and image data urls. Each
 * test builds an Await chain whose steps run in order, each step's Result read by the check after
 * it. It resumes the test engine in its last step or error handler. SlowNext and OtherClientWrites
 * work from outside the helpers to create delays and conflicts. Each test uses its own folder
 * names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Html;
using System.Serialization;
using System.Testing;
using Awaiter;
using jQueryApi;
using Sytenex.Classes;
using ThemeChain;

namespace Sytenex.Tests
{
	[SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Tests don't have internal consumers. They're only compiled into .test.js scripts.")]
	internal sealed class ServerTests : TestClass
	{
		/// <summary>The next request to the named php script is answered ms later.</summary>
		public static void SlowNext(string php, int ms)
		{
			// Installs the prefilter once, guarded by SlowNextOn. For each request it reads
			// window.SlowNext, and if the url contains the php name it appends delay=ms after ? or
			// &, as the url needs, then clears SlowNext so only one request is slowed;
			// file.put.php becomes file.put.php?delay=400.
			Script.Literal("if (!window.SlowNextOn) { window.SlowNextOn = true; jQuery.ajaxPrefilter(function (o) { var s = window.SlowNext; if (s && o.url.indexOf(s.php) >= 0) { o.url += (o.url.indexOf('?') >= 0 ? '&' : '?') + 'delay=' + s.ms; window.SlowNext = null; } }); }");
			// Arms the next slowed request; a second call before any request uses it replaces the
			// first.
			Script.Literal("window.SlowNext = { php: {0}, ms: {1} }", php, ms);
		}

		/// <summary>Another client overwrites the file on the server.</summary>
		static void OtherClientWrites(Await awp, string path, string file, string text)
		{
			// Writes straight to file.put.php with forceSave and base64 content rather than
			// through FileBlobBase, and marks the chain step done on success.
			jQuery.Ajax(new jQueryAjaxOptions {
				Url = Uri.Join(ThemeBase.AppUri, "file.put.php"), Type = "POST",
				Data = new Dictionary("path", path, "file", file, "content64", Encoder.Encode64(text), "forceSave", true),
				Success = (a, b, c) => awp.Done()
			});
		}

		public void BlobStringsRoundTrip()
		{
			// The text has accented letters and a symbol, so the round trip checks the encoding
			// both ways; the append step must set its appended key, and the listing must hold
			// note.txt alone.
			new Await()
				.AddAw(FileBlobBase.StoreBlobStringAw, "t15", "note", "Grüße ☀ one")
				.AddAw(FileBlobBase.RetrieveBlobStringAw, "t15", "note")
				.AddDx(aw => { Assert.AreEqual(aw.Result, "Grüße ☀ one", "a stored string reads back equal"); })
				.AddDl(aw => FileBlobBase.AppendBlobStringAw(aw, "t15", "note", "appended", " two"))
				.AddAw(FileBlobBase.RetrieveBlobStringAw, "t15", "note")
				.AddDx(aw => { Assert.IsTrue(aw["appended"] == (object)true && aw.Result == (object)"Grüße ☀ one two", "AppendBlobStringAw appends and sets its rxKey"); })
				.AddAw(FileBlobBase.ExistsAw, "t15/note.txt")
				.AddDx(aw => { Assert.AreEqual(aw.Result, true, "ExistsAw"); })
				.AddAw(FileBlobBase.GetDirAw, "t15")
				.AddDx(aw => { DirMap d = (DirMap)aw.Result; Assert.AreEqual(d.files[0] + " " + d.filecnt, "note.txt 1", "GetDirAw lists the folder"); })
				.AddAw(FileBlobBase.DeleteItemAw, "t15", "note")
				.AddAw(FileBlobBase.ExistsAw, "t15/note.txt")
				.AddDx(aw => {
					// After DeleteItemAw, the same ExistsAw call must report false.
					Assert.AreEqual(aw.Result, false, "DeleteItemAw removes the file");
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void CallsToOneFileRunOneAtATime()
		{
			// read is set by the queued read. The write before it is slowed by 400ms, so a read
			// that did not wait for it would still see old.
			string read = null;
			new Await()
				.AddAw(FileBlobBase.StoreBlobStringAw, "t15q", "q", "old")
				.AddDl(aw => new Await()
					.Que(c => { SlowNext("file.put.php", 400); FileBlobBase.StoreBlobStringAw(c, "t15q", "q", "new"); })
					.Que(c => new Await().AddAw(FileBlobBase.RetrieveBlobStringAw, "t15q", "q").AddDx(r => { read = (string)r.Result; }).Commit(c))
					.Commit(aw))
				.AddDx(aw => {
					Assert.AreEqual(read, "new", "a read waits for the write to the same file");
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void NewerFileIsRefusedUntilForced()
		{
			// After mine is stored, another client overwrites the file; the next store is expected
			// to fail with File is newer, so the AddDx that asserts false must never run.
			new Await()
				.AddAw(FileBlobBase.StoreBlobStringAw, "t15n", "n", "mine")
				.Sleep(20)
				.AddDl(aw => OtherClientWrites(aw, "t15n", "n.txt", "theirs"))
				.AddAw(FileBlobBase.StoreBlobStringAw, "t15n", "n", "mine again")
				.AddDx(aw => { Assert.IsTrue(false, "the write over a newer file goes through"); })
				.HandleDl("File is newer", aw => {
					// ForceStoreBlob lets the next store of this file go through, and a new chain
					// checks that the forced content reads back.
					FileBlobBase.ForceStoreBlob("t15n", "n");
					new Await()
						.AddAw(FileBlobBase.StoreBlobStringAw, "t15n", "n", "forced")
						.AddAw(FileBlobBase.RetrieveBlobStringAw, "t15n", "n")
						.AddDx(c => {
							Assert.AreEqual(c.Result, "forced", "a refused write goes through after ForceStoreBlob");
							TestEngine.ResumeOnAsyncCompleted();
						})
						.Commit();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void BackupsAndCompressedContent()
		{
			// v1 and v2 write the same row, the second with backup on; z holds text packed with
			// LzwEncode and base64 under the VXLZ64 prefix, which a read is expected to unpack.
			StoreParams v1 = new StoreParams(), v2 = new StoreParams(), z = new StoreParams();
			v1.partitionKey = v2.partitionKey = z.partitionKey = "t15b";
			v1.rowKey = v2.rowKey = "b";
			v1.content = "v1";
			v2.content = "v2";
			v2.backup = true;
			z.rowKey = "z";
			z.content = "VXLZ64" + Encoder.Encode64(Encoder.LzwEncode("Ünïcode, packed packed packed"));
			new Await()
				.AddAw(FileBlobBase.OutPkgStringAw, v1)
				.AddAw(FileBlobBase.OutPkgStringAw, v2)
				.AddAw(FileBlobBase.OutPkgStringAw, z)
				.AddAw(FileBlobBase.GetDirAw, "t15b")
				.AddDx(aw => {
					DirMap d = (DirMap)aw.Result;
					// Three files: the backup holding v1, the current b holding v2, and z; the
					// backup's name is b, a dash, digits and .txt, and it is expected first in the
					// listing.
					Assert.IsTrue(d.filecnt == 3 && new RegularExpression("^b-\\d+\\.txt$").Test(d.files[0]), "createBackup keeps the old file under its backup name: " + d.files);
					// Keeps the backup's name in the chain's data for the read in the next step.
					aw["backup"] = d.files[0];
				})
				.AddDl(aw => FileBlobBase.RetrieveBlobStringAw(aw, "t15b", (string)aw["backup"]))
				.AddDx(aw => { Assert.AreEqual(aw.Result, "v1", "the backup holds the old content"); })
				.AddAw(FileBlobBase.RetrieveBlobStringAw, "t15b", "z")
				.AddDx(aw => {
					Assert.AreEqual(aw.Result, "Ünïcode, packed packed packed", "VXLZ64 content is decoded on read");
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void MissingFilesAndServerErrors()
		{
			// A missing file reads as an empty string and a missing list as an empty array.
			// Deleting a missing file raises Ajax Load Error, which the inner chain handles,
			// records and continues past.
			new Await()
				.AddAw(FileBlobBase.RetrieveBlobStringAw, "t15m", "nothing")
				.AddDx(aw => { Assert.AreEqual(aw.Result, "", "a missing file reads as empty"); })
				.AddAw(FileBlobBase.LoadListAw, "t15m", "nolist")
				.AddDx(aw => { Assert.AreEqual(Json.Stringify(aw.Result), "[]", "a missing list loads as an empty array"); })
				.AddDl(aw => new Await()
					.AddAw(FileBlobBase.DeleteItemAw, "t15m", "nothing")
					.HandleDl("Ajax Load Error", c => { aw["delete"] = true; c.Done(); })
					.Commit(aw))
				.AddAw(FileBlobBase.RetrieveBlobStringAw, "../outside", "x")
				.AddDx(aw => { Assert.IsTrue(false, "a server error stops the chain"); })
				.HandleDl("Ajax Load Error", aw => {
					// The ../outside path is expected to make the server answer 500, which reaches
					// the chain as an error whose message starts with the path and status; Abort
					// then stops the outer chain.
					Assert.IsTrue((bool)aw["delete"], "deleting a missing file raises Ajax Load Error");
					Assert.IsTrue(((string)Script.Literal("{0}._thrown.message", aw)).IndexOf("Ajax Load Error: ../outside/x: (500)") == 0, "a server error reaches the chain as Ajax Load Error");
					aw.Abort();
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void FoldersEmptyAndSlowListingsSpin()
		{
			// Set by the spinner watcher; it stays false if the spinner does not appear within
			// 1700ms.
			bool spun = false;
			// EmptyFolderAw first empties t15e, with its file and subfolder, and keeps the folder;
			// with true it removes the folder too. A listing slowed by 1800ms then runs while
			// WaitOn polls up to 1700ms for the spinner, so the spinner must show while the
			// listing is still pending.
			new Await()
				.AddAw(FileBlobBase.StoreBlobStringAw, "t15e/sub", "a", "x")
				.AddAw(FileBlobBase.StoreBlobStringAw, "t15e", "b", "y")
				.AddAw(FileBlobBase.EmptyFolderAw, "t15e")
				.AddAw(FileBlobBase.GetDirAw, "t15e")
				.AddDx(aw => { DirMap d = (DirMap)aw.Result; Assert.IsTrue(d.result && d.filecnt + d.dircnt == 0, "EmptyFolderAw empties the folder and keeps it"); })
				.AddAw(FileBlobBase.EmptyFolderAw, "t15e", true)
				.AddAw(FileBlobBase.ExistsAw, "t15e")
				.AddDx(aw => { Assert.AreEqual(aw.Result, false, "with removeRoot the folder goes too"); })
				.AddDl(aw => new Await()
					.Que(c => { SlowNext("file.dir.php", 1800); FileBlobBase.GetDirAw(c, "."); })
					.Que(c => DomElement.WaitOn(() => { spun = jQuery.Select("#HiderSpinner").Length > 0; c.Done(); }, () => jQuery.Select("#HiderSpinner").Length > 0, 1700))
					.Commit(aw))
				.AddDx(aw => {
					// Once both queued calls are done, neither the spinner nor the hider surface
					// may remain.
					Assert.IsTrue(spun, "a slow listing shows the spinner");
					Assert.AreEqual(jQuery.Select("#HiderSpinner, #HiderSurface").Length, 0, "and takes it off when done");
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void BlobObjectsAndTransfers()
		{
			// PhpData puts the JSON text under the Data key.
			Assert.AreEqual(FileBlobBase.PhpData(new Dictionary("a", 1))["Data"], "{\"a\":1}", "PhpData wraps the JSON");
			// StoreBlobAw and RetrieveBlobAw round trip an object holding a list. PutBlobAw gets a
			// callback that fills the transfer, and GetBlobAw gets a transfer built by
			// NewTransfer; both name the same row.
			new Await()
				.AddAw(FileBlobBase.StoreBlobAw, "t16", "obj", (object)new Dictionary("a", 1, "list", new int[] { 1, 2 }))
				.AddAw(FileBlobBase.RetrieveBlobAw, "t16", "obj")
				.AddDx(aw => { Assert.AreEqual(Json.Stringify(aw.Result), "{\"a\":1,\"list\":[1,2]}", "a stored object reads back equal"); })
				.AddDl(aw => FileBlobBase.PutBlobAw(aw, new Dictionary("b", 2), bt => { bt.partitionKey = "t16"; bt.rowKey = "put"; }))
				.AddDl(aw => FileBlobBase.GetBlobAw(aw, FileBlobBase.NewTransfer(bt => { bt.partitionKey = "t16"; bt.rowKey = "put"; })))
				.AddDx(aw => {
					Assert.AreEqual(((Dictionary)aw.Result)["b"], 2, "PutBlobAw and GetBlobAw take a transfer filler or a built one");
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void ListsAppendLoadAndUpdate()
		{
			// The input has a leading byte-order mark and a trailing comma, line break, tab,
			// semicolon and space; only the item itself should remain.
			Assert.AreEqual(FileBlobBase.CleanListData("\uFEFF{a},\r\n\t; "), "{a}", "CleanListData drops the byte-order mark and trailing separators");
			// Items 1 and 2 are appended, UpdateListAw adds 3 through a callback over the loaded
			// list, and 4 is appended after that, so the list must hold all four in order.
			new Await()
				.AddDl(aw => FileBlobBase.AddListItemAw(aw, "t16l", "list", new Dictionary("n", 1)))
				.AddDl(aw => FileBlobBase.AddListItemAw(aw, "t16l", "list", new Dictionary("n", 2)))
				.AddAw(FileBlobBase.LoadListAw, "t16l", "list")
				.AddDx(aw => { Assert.AreEqual(Json.Stringify(aw.Result), "[{\"n\":1},{\"n\":2}]", "appended items load as a list"); })
				.AddDl(aw => FileBlobBase.UpdateListAw(aw, "t16l", "list", l => ((List<object>)l).Add(new Dictionary("n", 3))))
				.AddDl(aw => FileBlobBase.AddListItemAw(aw, "t16l", "list", new Dictionary("n", 4)))
				.AddAw(FileBlobBase.LoadListAw, "t16l", "list")
				.AddDx(aw => {
					Assert.AreEqual(Json.Stringify(aw.Result), "[{\"n\":1},{\"n\":2},{\"n\":3},{\"n\":4}]", "a list updated and appended to again");
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void MailLandsInTheOutbox()
		{
			// SendMailAw is expected to leave the mail as a JSON file in the outbox; the last
			// listed file is read and its subject checked.
			new Await()
				.AddDl(aw => CloudMail.SendMailAw(aw, new Dictionary("to", "a@example.com", "subject", "Hello test", "content", "Body")))
				.AddAw(FileBlobBase.GetDirAw, "outbox")
				.AddDl(aw => { DirMap d = (DirMap)aw.Result; FileBlobBase.RetrieveBlobStringAw(aw, "outbox", d.files[d.filecnt - 1]); })
				.AddDx(aw => {
					Assert.AreEqual(((Dictionary)Json.Parse((string)aw.Result))["subject"], "Hello test", "SendMailAw hands the mail to the server");
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void ImagesBecomeDataUrls()
		{
			string icon = "/node_modules/jquery-ui/dist/themes/base/images/ui-icons_444444_256x240.png";
			string dataUrl = null;
			int size = 0;
			// GetDataUrlAw turns the icon into a data url and keeps its raw data under data, and a
			// url that is already a data url comes back unchanged. DropImgDataizeAw must give the
			// same data url for a dropped icon url, and UploadDataImgAw must store exactly size
			// bytes. The last request, for a small plugin image, is expected to fail with Ajax
			// Load Error with its src kept in the chain's data.
			new Await()
				.AddAw(ImageMagic.GetDataUrlAw, icon)
				.AddDx(aw => {
					dataUrl = (string)aw.Result;
					size = ((RawDataImage)aw["data"]).size;
					Assert.IsTrue(dataUrl.IndexOf("data:image/png;base64,") == 0 && size > 200, "GetDataUrlAw asks the server for a data url");
				})
				.AddAw(ImageMagic.GetDataUrlAw, "data:image/gif;base64,R0lG")
				.AddDx(aw => { Assert.AreEqual(aw.Result, "data:image/gif;base64,R0lG", "a data url is given back as it is"); })
				.AddDl(aw => ImageMagic.DropImgDataizeAw(aw, (DropResult)(object)new Dictionary("url", icon)))
				.AddDx(aw => { Assert.AreEqual(aw.Result, dataUrl, "DropImgDataizeAw turns a dropped url into a data url"); })
				.AddDl(aw => ImageMagic.UploadDataImgAw(aw, "t18/pic.png", dataUrl))
				.AddAw(FileBlobBase.GetDirAw, "t18")
				.AddDx(aw => { Assert.AreEqual(((DirMap)aw.Result).sizes[0], size, "UploadDataImgAw stores the image's bytes"); ThemeBase.AppUri = "App"; })
				.AddAw(ImageMagic.GetDataUrlAw, Dirt.SytenexPluginUrl + "images/sizor.png")
				.HandleDl("Ajax Load Error", aw => {
					Assert.AreEqual(aw["src"], Dirt.SytenexPluginUrl + "images/sizor.png", "an image too small to be real is an Ajax Load Error");
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}
	}
}
