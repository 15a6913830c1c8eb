/*
 * Adds a drag-to-resize handle for page elements and a helper that reads the user's text
 * selection. Sizor extends DragBase: a press decides whether proportions are kept, each move
 * resizes the element from the pointer, and a cancel restores the starting size.
 */
using System;
using System.Html;
using System.Runtime.CompilerServices;
using jQueryApi;
namespace Sytenex.Classes {
	public class Sizor : DragBase {
		// Methods
			[AlternateSignature] public static extern Sizor AttachTo (jQueryObject el) ;
			 public Sizor (jQueryObject handle) {
				Css.AddStyleOnce(typeof(Sizor).FullName, ClassCss);
				this.handle = handle;
				handle.Attribute("title", this.title ?? "drag to resize");
			}
			 public static Sizor AttachTo (jQueryObject el, string imgUrl) {
				imgUrl = imgUrl ?? Sizor.GenericHandleUrl;
				// The handle image is absolutely positioned and inserted right after the element
				// it resizes.
				var handle = jQueryApi.jQuery.FromHtml("<img class='GenericSizorHandle'/>").Attribute("src", imgUrl).CSS(new Dictionary("position", "absolute")).InsertAfter(el);
				return (Sizor)new Sizor(handle).Config(delegate(DragBase szr) {
					szr.dynamicElement = delegate { return el; };
					szr.element = el;
					// SetHandle is called after a 100 ms delay rather than immediately.
					Window.SetTimeout(delegate { szr.SetHandle(szr); }, 100);
				});
			}
			protected override void MousedownEv (jQueryEvent e) {
				base.MousedownEv(e);
				// Images keep their proportions by default; other elements resize freely.
				if (this.element.Is("img")) {
					this.KeepPropo = true;
				}
				else {
					this.KeepPropo = false;
				}
			}
			protected override void MousemoveEv (jQueryEvent e) {
				// Width never drops below minwidth.
				this.mh = Math.Max(e.PageX - this.StOffsetX, this.minwidth);
				// Holding Shift frees the height; otherwise, with KeepPropo, width 200 and
				// WdHtRatio 0.5 give height 100.
				this.mt = (int)((!this.KeepPropo || e.ShiftKey) ? Math.Max(e.PageY - this.StOffsetY, this.minheight) : Math.Round(this.mh * this.WdHtRatio));
				this.element.Width(this.mh).Height(this.mt);
				base.MousemoveEv(e);
			}
			protected override void CancelEv (jQueryEvent e) {
				this.element.Width(this.StartWd).Height(this.StartHt);
				this.SetHandle(this);
				base.CancelEv(e);
			}
		// Properties
			public static string GenericHandleUrl {get { return Uri.Join(Dirt.SytenexPluginUrl, "images/sizor.png"); }}
		// Fields
			private const string ClassCss = "\r\nimg.GenericSizorHandle {\r\n    cursor: se-resize;\r\n}\r\n        ";
	}
	public static class Text {
		// Methods
			public static string GetSelectedText () {
				var txt = "";
				if ((bool)Script.Literal("window.getSelection")) {
					txt = (string)Script.Literal("window.getSelection()");
				}
				else if ((bool)Script.Literal("document.getSelection")) {
					txt = (string)Script.Literal("document.getSelection()");
				}
				else if ((bool)Script.Literal("document.selection")) {
					txt = (string)Script.Literal("document.selection.createRange().text");
				}
				// Yields an empty string when no selection API exists; toString turns a selection
				// object into its text.
				return (string)Script.Literal("{0}.toString()", txt);
			}
	}
}
