/*
 * Drives the form helpers with synthetic events. Sizor resizes by its handle, DropTarget reads a
 * built DataTransfer, and DropFileManager reads its files. Truple builds a form and round-trips a
 * record through it, and TrueForm copies an object's fields to and from inputs and elements. Mouse
 * and key events come from helpers in PageTests and StateTests. Once a drag has begun on a handle,
 * its moves and releases are triggered on the body.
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

namespace Sytenex.Tests
{
	/// <summary>A record that fills and scoops a form.</summary>
	internal class Person : TrueForm
	{
		/// <summary>
		/// The field names are the input names used by FillFormByName and ScoopFormByName.
		/// Capitalised, they are the classes used by the ByClass pair. Their start values read
		/// "Ann7true".
		/// </summary>
		public string name = "Ann";
		public int age = 7;
		public bool member = true;
	}

	[SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Tests don't have internal consumers. They're only compiled into .test.js scripts.")]
	internal sealed class FormTests : TestClass
	{
		/// <summary>
		/// Triggers the event on the body, where the moves, releases and keys of a drag are sent.
		/// </summary>
		static void Body(jQueryEvent e) { jQuery.FromElement(Document.Body).Trigger(e); }

		public void SizorResizesAnImage()
		{
			// The image is 100x50 at 100,100, so its bottom-right corner, where the drag starts,
			// is at 200,150.
			jQueryObject img = jQuery.FromHtml("<img src='" + Sizor.GenericHandleUrl + "' style='position:absolute;top:100px;left:100px;width:100px;height:50px'/>").AppendTo(Document.Body);
			Sizor sizor = Sizor.AttachTo(img);
			string stops = "";
			sizor.stop = db => { stops += db.cancelled ? "cancelled " : "done "; };
			jQueryObject handle = img.Next(".GenericSizorHandle");
			Assert.AreEqual(handle.GetAttribute("src") + " " + handle.GetAttribute("title"), Dirt.SytenexPluginUrl + "images/sizor.png drag to resize", "AttachTo puts a handle after the element");
			handle.Trigger(PageTests.Mouse("mousedown", 200, 150, new Dictionary()));
			Body(PageTests.Mouse("mousemove", 300, 400, new Dictionary()));
			// The move to 300,400 is 100 right and 250 down. The width goes to 200, and the height
			// follows the 2:1 ratio to 100 rather than taking the 250.
			Assert.AreEqual(img.GetWidth() + "x" + img.GetHeight(), "200x100", "an image keeps its proportions");
			Body(PageTests.Mouse("mousemove", 250, 400, new Dictionary("shiftKey", true)));
			// With Shift, the drag from 200,150 to 250,400 sets each side on its own: 100 + 50 =
			// 150 wide and 50 + 250 = 300 high.
			Assert.AreEqual(img.GetWidth() + "x" + img.GetHeight(), "150x300", "unless Shift is held");
			Body(PageTests.Mouse("mouseup", 250, 400, new Dictionary()));
			Body(PageTests.Mouse("mousemove", 500, 500, new Dictionary()));
			Assert.AreEqual(img.GetWidth(), 150, "mouseup ends the drag");
			handle.Trigger(PageTests.Mouse("mousedown", 250, 400, new Dictionary()));
			Body(PageTests.Mouse("mousemove", 5, 5, new Dictionary("shiftKey", true)));
			// A drag from 250,400 to 5,5 would make both sides negative, so the result is held at
			// the least size of 10x10.
			Assert.AreEqual(img.GetWidth() + "x" + img.GetHeight(), "10x10", "never below the least size");
			Body(StateTests.Key(27, new Dictionary()));
			Body(PageTests.Mouse("mousemove", 400, 400, new Dictionary()));
			// Escape returns to 150x300, the size when this drag began, and the later move changes
			// nothing.
			Assert.AreEqual(img.GetWidth() + "x" + img.GetHeight(), "150x300", "Escape restores the size and ends the drag");
			// The restored corner is at 100 + 150 = 250 and 100 + 300 = 400, and the handle is
			// expected one pixel in, at 249,399.
			Assert.AreEqual(handle.GetCSS("left") + " " + handle.GetCSS("top"), "249px 399px", "and puts the handle back on the restored corner");
			handle.Trigger(PageTests.Mouse("mousedown", 249, 399, new Dictionary()));
			Body(PageTests.Mouse("mouseup", 249, 399, new Dictionary()));
			// There is one stop call per drag: the first ended by mouseup, the second by Escape,
			// and the third by a mousedown and mouseup on the handle.
			Assert.AreEqual(stops, "done cancelled done ", "stop is told of a cancel, and the next drag is not cancelled");
			jQueryObject div = jQuery.FromHtml("<div style='width:100px;height:50px'/>").AppendTo(Document.Body);
			Sizor.AttachTo(div);
			div.Next(".GenericSizorHandle").Trigger(PageTests.Mouse("mousedown", 100, 50, new Dictionary()));
			Body(PageTests.Mouse("mousemove", 200, 60, new Dictionary()));
			Body(PageTests.Mouse("mouseup", 200, 60, new Dictionary()));
			// The div is not an image, so the move of 100 right and 10 down gives 200x60 with no
			// ratio kept.
			Assert.AreEqual(div.GetWidth() + "x" + div.GetHeight(), "200x60", "other elements follow the pointer");
			img.Remove(); div.Remove();
			jQuery.Select(".GenericSizorHandle").Remove();
		}

		public void DropGivesUrlsHtmlAndFiles()
		{
			jQueryObject zone = jQuery.FromHtml("<div id='DropZone'><p>x</p><p><span>here</span></p></div>").AppendTo(Document.Body);
			DropTarget.Listen(zone, dr => {
				Assert.AreEqual(jQuery.Select(dr.selectTo)[0], zone.Find("span")[0], "selectTo selects the drop target: " + dr.selectTo);
				// srcurl comes from the img in the html. The uri list's link carries c.png
				// url-encoded in its imgurl parameter, and both uriurl and url are expected to be
				// that decoded address rather than b.png.
				Assert.AreEqual(dr.srcurl + " " + dr.uriurl + " " + dr.url, "http://pics.example/a.png http://pics.example/c.png http://pics.example/c.png", "the urls in the html and the uri list");
				Assert.IsTrue(dr.html.IndexOf("<img") != -1 && dr.types.Contains("Files") && dr.files.Count == 1 && dr.pageX == 5, "html, types, files and the drop point");
				new Await()
					.AddDl(aw => new DropFileManager().ReadLocalFilesAw(aw, dr.files, (f, data) => { aw["read"] = f.name + " " + data; }))
					.AddDx(aw => {
						// The expected data url is the one for the text/plain File built in the
						// Script.Literal below.
						Assert.AreEqual(aw["read"], "h.txt data:text/plain;base64,aGVsbG8=", "dropped files are read as data urls");
						aw["read"] = null;
						// The next read fails as a browser's does: error, then loadend.
						Script.Literal("(function (p, read) { p.readAsDataURL = function () { var r = this; p.readAsDataURL = read; Object.defineProperty(r, 'error', { value: { code: 1 } }); setTimeout(function () { r.dispatchEvent(new ProgressEvent('error')); r.dispatchEvent(new ProgressEvent('loadend')); }, 1); }; })(FileReader.prototype, FileReader.prototype.readAsDataURL)");
					})
					.AddDl(aw => new DropFileManager().ReadLocalFilesAw(aw, dr.files, (f, data) => { aw["read"] = f.name; }))
					.HandleDl("Ajax Load Error", aw => { aw["failed"] = (int)(aw["failed"] ?? 0) + 1; aw.Done(); })
					.Sleep(50)
					.AddDx(aw => {
						// The Script.Literal above makes one read fire error and then loadend.
						// read was reset to null beforehand, so a success callback run on loadend
						// would show here. Sleep(50) lets both events land before the check.
						Assert.IsTrue(aw["failed"] == (object)1 && aw["read"] == null, "a file that can't be read goes only to the error");
						zone.Remove();
						TestEngine.ResumeOnAsyncCompleted();
					})
					.Commit();
			});
			// The DataTransfer holds html with an img, a uri list and one File, and the drop
			// bubbles up from the span with clientX 5.
			Script.Literal("var dt = new DataTransfer(); dt.setData('text/html', '<p>x<img src=\"http://pics.example/a.png\"></p>'); dt.setData('text/uri-list', 'http://pics.example/b.png?imgurl=http%3A%2F%2Fpics.example%2Fc.png&x=1'); dt.items.add(new File(['hello'], 'h.txt', { type: 'text/plain' })); {0}[0].dispatchEvent(new DragEvent('drop', { bubbles: true, cancelable: true, dataTransfer: dt, clientX: 5, clientY: 6 }))", zone.Find("span"));
			TestEngine.WaitForAsyncCompletion();
		}

		public void TrupleBuildsAndRoundTripsAForm()
		{
			Truple form = new Truple();
			form.FromHtml("<div class='TrupleForm' style='position:absolute;top:0;left:0'/>").AppendTo("body");
			Truple first = form.Input("first name");
			first.SetOptions(new Dictionary("Label", "First", "Value", "Ann", "placeholder", "name", "Validate", "x"));
			form.Checkbox("member");
			form.SelectBox("color").SubOptions(".Input", new Dictionary("r", "Red", "b", "Blue"));
			form.Textarea("notes");
			Truple save = form.Button("save");
			Truple q = form.MultipleChoice("q1", new Dictionary("question", "Pick one", "alias", "Ann", "answers", new Dictionary("a", "Alpha", "b", "Beta"), "hide", false));
			Assert.IsTrue(first.Element.Is(".Truple.Firstname.Text") && first.Select(".Label").GetHtml() == "First" && first.InputElement().GetValue() == "Ann" && first.InputElement().GetAttribute("placeholder") == "name", "Input with its options");
			Assert.IsTrue(save.Select("button.Control").Length == 1 && q.Select("dt").GetHtml() == "Hi Ann,<br>Pick one" && q.Select("dd input[type=radio][name=q1]").Length == 2, "Button and MultipleChoice");
			Assert.AreEqual(DomElement.GetTruple(first.InputElement()), first, "GetTruple finds the truple of an input");
			int truples = 0, inputs = 0;
			Truple.EachTruple((i, el) => { truples++; return true; });
			Truple.EachInput((i, el) => { inputs++; return true; });
			// The six builder calls above give 6 truples, and 4 matches the four fields that the
			// record below fills.
			Assert.AreEqual(truples + " " + inputs, "6 4", "EachTruple and EachInput");
			Dictionary record = new Dictionary("first name", "Bo", "member", true, "color", "b", "notes", "a<br>b");
			Truple.FillDataFrom(record);
			Dictionary scooped = new Dictionary();
			Truple.ScoopDataTo(scooped);
			// Stringify compares keys, their order and values, so ScoopDataTo must give back
			// exactly the four fields of record, with "a<br>b" kept.
			Assert.AreEqual(Json.Stringify(scooped), Json.Stringify(record), "FillDataFrom and ScoopDataTo round-trip a record");
			form.FollowFocus();
			first.InputElement().Trigger("focusin");
			Assert.IsTrue(first.InputElement().Is(".Focused") && first.Element.Is(".Focused"), "FollowFocus marks the focused input and its truple");
			// The chain fills a new value, moves every truple to left 40px, and then slides them
			// in. first must end at 40px and visible.
			new Await()
				.AddDl(aw => Truple.FillDataFromAw(aw, new Dictionary("first name", "Cy")))
				.AddDx(aw => { Assert.AreEqual(first.InputElement().GetValue(), "Cy", "FillDataFromAw"); form.Element.Find(".Truple").CSS(new Dictionary("position", "relative", "left", "40px")); })
				.AddDl(aw => { Await slide = new Await(); form.AddSlideTruples(slide); slide.Commit(aw); })
				.AddAw(form.SlideInByNameAw, "first name")
				.AddDx(aw => {
					Assert.IsTrue(first.Element.GetCSS("left") == "40px" && first.Element.Is(":visible"), "AddSlideTruples and SlideInByNameAw slide the truples in");
					form.Element.Remove();
					TestEngine.ResumeOnAsyncCompleted();
				})
				.Commit();
			TestEngine.WaitForAsyncCompletion();
		}

		public void TrueFormFillsAndScoops()
		{
			// Inputs are found by name and spans by the capitalised field name, so both sets must
			// stay in the page until the end.
			jQueryObject inputs = jQuery.FromHtml("<div><input name='name'/><input name='age'/><input name='member'/><span class='Name'/><span class='Age'/><span class='Member'/></div>").AppendTo(Document.Body);
			Person p = new Person();
			p.FillFormByName();
			Assert.AreEqual(jQuery.Select("input[name=name]").GetValue() + jQuery.Select("input[name=age]").GetValue() + jQuery.Select("input[name=member]").GetValue(), "Ann7true", "FillFormByName");
			jQuery.Select("input[name=name]").Value("Bo");
			jQuery.Select("input[name=age]").Value("9");
			jQuery.Select("input[name=member]").Value("false");
			p.ScoopFormByName();
			// The scoop turns "9" into the int 9 and "false" into the bool false, following each
			// field's declared type.
			Assert.IsTrue(p.name == "Bo" && p.age == 9 && p.member == false, "ScoopFormByName keeps each field's type");
			p.FillFormByClass();
			Assert.AreEqual(jQuery.Select(".Name").GetHtml() + jQuery.Select(".Age").GetHtml() + jQuery.Select(".Member").GetHtml(), "Bo9false", "FillFormByClass");
			jQuery.Select(".Age").Html("12");
			jQuery.Select(".Member").Html("true");
			p.ScoopFormByClass();
			Assert.IsTrue(p.name == "Bo" && p.age == 12 && p.member == true, "ScoopFormByClass");
			inputs.Remove();
		}
	}
}
