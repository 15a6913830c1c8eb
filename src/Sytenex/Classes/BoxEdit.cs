/*
 * Edits an element's HTML in place by laying a textarea over it. Edit chains the steps: CloneOf
 * sizes the box over the element and hides it, FillFrom copies the element's HTML into the
 * textarea, GlassOn raises the box over a glass layer that commits on click, and Show attaches and
 * focuses it. Return writes changed text back to the element and to the store callback, Esc
 * discards it, and both remove the box and make the element visible again.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;
using jQueryApi;
using jQueryApi.UI.Widgets;
using Awaiter;
using Sytenex;
namespace Sytenex.Classes
{
    public class BoxEdit : Actor
    {
        const string Css = @"
.BoxEdit {
    position: absolute;
    border: none;
}

.BoxEditTa {
    width: 100%;
    height: 100%;
    border: none;
    padding: 1px 2px;
    margin: 0;
}
";
        static BoxEdit()
        {
            // Runs once for the type, so the styles are added a single time however many editors
            // are made.
            DomElement.AddStyle(Css);
        }

        public BoxEdit()
        {
            Element = jQuery.FromHtml("<div class='BoxEdit'/>");
            this._ta = jQuery.FromHtml("<textarea class='BoxEditTa'/>")
                             .AppendTo(Element)
                             .Bind("keydown.boxedit", KeyDownEv);
        }

        public BoxEdit Show()
        {
            Element.AppendTo(Document.Body);
            // Focus and caret placement wait a tick so they run after the box is in the document.
            Window.SetTimeout(delegate
                {
                    _ta.Click().Focus().Plugin<Jewl>().CarotToEnd();
                }, 1);
            return this;
        }

        public BoxEdit Hide()
        {
            Element.Remove();
            return this;
        }

        public BoxEdit StoreFn(Action<string> storeFn)
        {
            this._storeFn = storeFn;
            return this;
        }

        public BoxEdit CloneOf(jQueryObject el)
        {
            this._el = el;
            jQueryPosition pos = el.GetOffset();
            // The box is 4 px larger on every side: an element at top 50, left 100, 200 wide and
            // 20 high with no margin gives top 46, left 96, width 208, height 28.
            Element.CSS(new Dictionary("top", pos.Top - 4, "left", pos.Left - 4, "width", el.GetOuterWidth(true) + 8, "height", el.GetOuterHeight(true) + 8));
            // Visibility keeps the element's space in the layout, so the overlay still lines up
            // with it.
            _el.CSS(new Dictionary("visibility", "hidden"));
            return this;
        }

        public BoxEdit FillFrom(jQueryObject el)
        {
            // Kept so EnterEv can skip writing back when the text is unchanged.
            this._originalContent = el.GetHtml();
            _ta.Value(_originalContent);
            return this;
        }

        public BoxEdit GlassOn()
        {
            Element.AddClass("AboveHider");
            // EnterEv tests e for null before reading ShiftKey, so the glass callback may pass no
            // event.
            Cluster.Glass(EnterEv);
            return this;
        }

        public void KeyDownEv(jQueryEvent e)
        {
            switch (e.Which)
            {
                // Backspace is matched and left to the textarea.
                case 8: // backspace
                    break;
                case 13: // return
                    EnterEv(e);
                    break;
                case 27: // esc
                    FinishEv(e);
                    break;
            }
        }

        void EnterEv(jQueryEvent e)
        {
            Inform.Debug("EnterEv()");
            // Shift+Return returns before FinishEv cancels the key, so the textarea inserts a
            // newline.
            if (e != null && e.ShiftKey) return;
            string txt = _ta.GetValue();
            if (txt != _originalContent)
            {
                if (_el != null) _el.Html(txt);
                if (_storeFn != null) _storeFn(txt);
            }
            FinishEv(e);
        }

        void FinishEv(jQueryEvent e)
        {
            // Cancelling stops the Return or Esc that ended editing from reaching the textarea.
            DomElement.CancelEvent(e);
            Cluster.GlassOff(true);
            Hide();
            if (_el != null) _el.CSS(new Dictionary("visibility", "visible"));
        }

        public static BoxEdit Edit(jQueryObject el)
        {
            return new BoxEdit().CloneOf(el).FillFrom(el).GlassOn().Show();
        }

        private jQueryObject _el;
        private readonly jQueryObject _ta;
        private Action<string> _storeFn;
        private string _originalContent;
    }
}
