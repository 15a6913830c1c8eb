/*
 * An in-place editor that makes an element's text transparent and shows a textarea styled like
 * that element in a floating container above it, then writes the edited value back as HTML. The
 * constructor runs cfgFn first so the public settings shape the rest of the setup. Ok and Cancel
 * both remove the editor, restore the original color, set EAwp["changed"], and call EAwp.Done with
 * true or false. Subclasses hook Cont, Next and Prior for Enter, Tab and arrow-key moves.
 * EditTextEv makes an event handler that opens an editor on the event target.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Html;
using jQueryApi;
using Awaiter;
using Sytenex.Classes;

namespace Sytenex
{
    [IgnoreNamespace]
    public class EditHtmlExAw : Actor
    {
        public const string ClassCss = @"
div.SytenexEditContent {
    positon: absolute;
    top: -10000px;
    left: -10000px;
}
div.SytenexEditContent textarea {
    -webkit-appearance: none;
    -webkit-box-shadow: none;
    -mozilla-box-shadow: none;
    box-shadow: none;
    overflow: hidden;
}
        ";
        protected readonly Await EAwp;
        protected readonly jQueryObject EdEl;
        protected readonly string TextIn;
        protected readonly jQueryObject Textarea;
        readonly Dictionary _eCss;
        readonly static RegularExpression RegExLf = new RegularExpression(@"\r?\n", "g");

        public EditHtmlExAw(Await awp, jQueryObject edEl, Action<EditHtmlExAw> cfgFn)
        {
            Css.AddStyleOnce(typeof(EditHtmlExAw).FullName, ClassCss);
            EAwp = awp;
            EdEl = edEl;
            
            // Runs before any setting is read, so changes made here affect the whole setup.
            if(cfgFn != null) cfgFn(this);

            // The original color is kept so Ok and Cancel can restore it after the text was made
            // transparent.
            ColorIn = EdEl.GetCSS("color");
            EdEl.CSS("color", "transparent");
            if(this.UseGlass) {
                // With glass, clicking the glass finishes through Ok when FinishOnBlur is set.
                // Without glass, a blur on the textarea does this below.
                if(FinishOnBlur) Cluster.Glass(Ok);
                else Cluster.Glass();
            }
            Element = jQuery.FromHtml("<div class='SytenexEditContent AboveGlass'/>")
                .AppendTo(Document.Body)
                .Bind("keydown.esc", e => Keys.EscKey(e, Cancel));

            TextIn = edEl.GetHtml();
            Textarea = jQuery.FromHtml(@"<textarea rows='1' class='AboveGlass'/>").AppendTo(Element)
                        .Plugin<Jewl>().FValueString(TextIn);
            if(FinishOnBlur && !UseGlass) Textarea.Blur(Ok);
            // A copy of the edited element's CSS, applied to the textarea so it matches.
            _eCss = edEl.Plugin<Jewl>().CloneEditCSS();
                       
            Textarea.CSS(_eCss).Bind("keyup.EditHtml", a =>
            {
                // When the content outgrows the textarea, it is resized to its scrollHeight plus
                // 4. The text is also mirrored into EdEl with a trailing "<br>." so the element
                // grows in step.
                if(((int)Script.Literal("{0}.scrollHeight", Textarea[0])) > Textarea.GetHeight())
                {
                    Textarea.CSS(new Dictionary("height", ((int)Script.Literal("{0}.scrollHeight", Textarea[0])) + 4));
                    EdEl.Html(Textarea.Plugin<Jewl>().GetFValueString() + "<br>.");
                }
            });

            Textarea.Bind("keydown.EditHtml", e =>
            {
                // Key codes: 9 is Tab, 13 is Enter, 40 is Down and 38 is Up. Down waits 1 ms for
                // the caret to move and calls Next only if the caret then sits at the end of the
                // text.
                if (e.Which == 9) Next(e);
                else if (e.Which == 13)
                {
                    // Enter finishes when FinsihOnReturn is set and Shift is up, or when it is
                    // clear and Shift is down. In every other case the key inserts a newline as
                    // usual.
                    if ((FinsihOnReturn && e.ShiftKey) || (!FinsihOnReturn && !e.ShiftKey)) return;
                    CancelEvent(e);
                    Ok(e);
                    Cont(e);
                }
                else if (e.Which == 40) Window.SetTimeout(() => { if ((int)Textarea.Plugin<Jewl>().GetSelection()["start"] == Textarea.GetValue().Length) Next(e); }, 1);
                else if (e.Which == 38)
                {
                    // The caret is read before Up takes effect; if it has not moved 1 ms later, it
                    // was already on the first line, so Prior is called.
                    var sel = (int)Textarea.Plugin<Jewl>().GetSelection()["start"];
                    Window.SetTimeout(() => { if ((int)Textarea.Plugin<Jewl>().GetSelection()["start"] == sel) Prior(e); }, 1);
                }
            });

            Css.AddStyleOnce(Style);
            if(InlineStyle != null) Textarea.CSS(InlineStyle);
            // Sized to its content after all styles are applied.
            Textarea.CSS(new Dictionary("height", ((int)Script.Literal("{0}.scrollHeight", Textarea[0])) + 1));
            Keys.FilterAll(Element);
            FocusElement(Textarea);
        }

        [AlternateSignature]
        public extern static jQueryEventHandler EditTextEv();

        public static jQueryEventHandler EditTextEv(Action<EditHtmlExAw> cfgFn)
        {
            // Each event opens a new editor on its target, using Await.AsyncAw.
            return e => new EditHtmlExAw(Await.AsyncAw, jQuery.FromElement(e.Target), cfgFn);
        }

        public virtual void Destroy()
        {
            Element.Remove();
            if (UseGlass) Cluster.GlassOff(true);
        }

        protected virtual void Ok(jQueryEvent e)
        {
            var result = Textarea.Plugin<Jewl>().GetFValueString();
            // Compares the final value with the HTML read when editing began; the textarea value
            // is written back as HTML.
            EAwp["changed"] = TextIn != result;
            EdEl.Html(result);             
            Destroy();
            EdEl.CSS("color", ColorIn);
            // OnChange fires only for a changed value, and always before Done(true) resumes the
            // awaiter.
            if ((bool)EAwp["changed"] && OnChange != null) OnChange(result, this);
            EAwp.Done(true);
        }

        protected virtual void Cancel(jQueryEvent e)
        {
            Destroy();
            EAwp["changed"] = false;
            EdEl.CSS("color", ColorIn);
            EAwp.Done(false);
        }

        protected virtual void Cont(jQueryEvent e) { }  // Enter was pressed to continue after OK

        protected virtual void Next(jQueryEvent e) { } // moved down

        protected virtual void Prior(jQueryEvent e) { } // moved up

        public bool FinishOnBlur = true;
        public bool FinsihOnReturn = true;
        public bool UseGlass = true;
        public Dictionary InlineStyle;
        public string Style;
        public Action<string, EditHtmlExAw> OnChange;

        protected string ColorIn;
        public string Result;
    }

    public class EditHtmlAw : EditHtmlExAw
    {
        public EditHtmlAw(Await awp, jQueryObject el)
            : base(awp, el, null)
        {
        }
    }
}
