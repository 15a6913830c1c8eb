/*
 * Shows popup boxes built as absolutely positioned divs. They can carry Ok/Cancel buttons, a close
 * icon, dimming layers, dragging and Enter/Esc handling. A caller creates a Pop, fills its
 * PopOptions, then calls Configure, which builds the DOM, positions the box and shows it; the
 * static Info, Ok, OkCancel and Aw helpers do all three in one call. Each button, the close icon,
 * the keys and a glass click end in Close. Close runs the ok or cancel callback according to
 * _success, tears down the DOM and layers, and reports that flag to an attached Await. Configured
 * pops are kept in a shared static list so CloseAll and CloseOthers can reach them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Html;
using jQueryApi;
using Sytenex.Classes;
using Awaiter;
namespace Sytenex {
    public class Pop : Actor {
        /// <summary>
        /// Stylesheet injected once by the constructor. The PnxPopHasButtons padding leaves 70px at
        /// the bottom for the absolutely positioned buttons, which sit 25px from the bottom edge,
        /// and SytenexPopInfo overrides the look for info pops.
        /// </summary>
        private const string ClassCss = @"
div.PnxPop {
    position: absolute;
    border: none;
    padding: 0;
    background: #DDD;
    width: 450px;
    min-height: 200px;
	-moz-box-shadow: inset 0 -2px 10px 4px #000;
	-webkit-box-shadow: inset 0 -2px 10px 4px #000;
	box-shadow: inset 0 -2px 10px 4px #000;
	-webkit-border-radius: 20px;
	-moz-border-radius: 20px;
	border-radius: 20px;
    -moz-box-sizing: border-box;
    -webkit-box-sizing: border-box;
    box-sizing: border-box;
    font-family: helvetica,arial;
    font-size: 12pt;
background: #ffccff; /* Old browsers */
background: -moz-linear-gradient(top, #ffffff 1%, #8ab66b 79%, #398235 100%); /* FF3.6+ */
background: -webkit-gradient(linear, left top, left bottom, color-stop(1%,#ffffff), color-stop(79%,#8ab66b), color-stop(100%,#398235)); /* Chrome,Safari4+ */
background: -webkit-linear-gradient(top, #ffffff 1%,#8ab66b 79%,#398235 100%); /* Chrome10+,Safari5.1+ */
background: -o-linear-gradient(top, #ffffff 1%,#8ab66b 79%,#398235 100%); /* Opera 11.10+ */
background: -ms-linear-gradient(top, #ffffff 1%,#8ab66b 79%,#398235 100%); /* IE10+ */
background: linear-gradient(to bottom, #ffffff 1%,#8ab66b 79%,#398235 100%); /* W3C */
filter: progid:DXImageTransform.Microsoft.gradient( startColorstr='#ffffff', endColorstr='#398235',GradientType=0 ); /* IE6-9 */
}
div.PnxPop div.SytenexPopMsg {
    margin: 24px;
}
div.PnxPop.PnxPopHasButtons {
    padding: 24px 24px 70px 24px;
}
div.PnxPop button.OkBtn, div.PnxPop button.CancelBtn {
    position: absolute;
    width: 80px;
    bottom: 25px;
}
div.PnxPop button.OkBtn {
    right: 80px;
}
div.PnxPop button.CancelBtn {
    left: 80px;
}
div.PnxPop.PnxPopOk {
    padding: 30px 65px 70px 65px;
    text-align: center;
}
div.PnxPop img.Closer {
    position: absolute;
    top: 14px;
    right: 14px;
}
div.PnxPop img.Closer.Dim {
    opacity: .45;
}
div.PnxPop div.SytenexPopHandle {
    height: 12px;
    margin: 0;
    padding: 0;
    background-color: rgba(128,128,128,.25);
    border-bottom: 1px solid rgba(0,0,0,.25);
    -webkit-border-top-left-radius: 19px;
    -webkit-border-top-right-radius: 19px;
    -moz-border-radius-topleft: 19px;
    -moz-border-radius-topright: 19px;
    border-top-left-radius: 19px;
    border-top-right-radius: 19px;
}
div.PnxPopSplash {
    position: absolute;
    background: transparent;
}

div.PnxPop.SytenexPopInfo {
    display: inline-block;
    font-family: arial;
    font-size: 9pt;
    text-align: left;
    min-height: 100px;
    border: 1px solid grey;
	-webkit-border-radius: 7px;
	-moz-border-radius: 7px;
	border-radius: 7px;
    -webkit-box-shadow: 3px 3px 18px rgba(50, 50, 50, 0.85);
    -moz-box-shadow:    3px 3px 18px rgba(50, 50, 50, 0.85);
    box-shadow:         3px 3px 18px rgba(50, 50, 50, 0.85);
background: #feffe8; /* Old browsers */
background: -moz-linear-gradient(top, #feffe8 0%, #d6dbbf 100%); /* FF3.6+ */
background: -webkit-gradient(linear, left top, left bottom, color-stop(0%,#feffe8), color-stop(100%,#d6dbbf)); /* Chrome,Safari4+ */
background: -webkit-linear-gradient(top, #feffe8 0%,#d6dbbf 100%); /* Chrome10+,Safari5.1+ */
background: -o-linear-gradient(top, #feffe8 0%,#d6dbbf 100%); /* Opera 11.10+ */
background: -ms-linear-gradient(top, #feffe8 0%,#d6dbbf 100%); /* IE10+ */
background: linear-gradient(to bottom, #feffe8 0%,#d6dbbf 100%); /* W3C */
filter: progid:DXImageTransform.Microsoft.gradient( startColorstr='#feffe8', endColorstr='#d6dbbf',GradientType=0 ); /* IE6-9 */
}
div.PnxPop.SytenexPopInfo div.SytenexPopMsg {
    margin: 4px 12px;
}
div.PnxPop.SytenexPopInfo div.SytenexPopHandle {
    -webkit-border-top-left-radius: 6px;
    -webkit-border-top-right-radius: 6px;
    -moz-border-radius-topleft: 6px;
    -moz-border-radius-topright: 6px;
    border-top-left-radius: 6px;
    border-top-right-radius: 6px;
}
        ";
        /// <summary>
        /// Event namespace unique to this pop, so Close unbinds only this pop's document keydown
        /// handler and leaves those of other open pops bound.
        /// </summary>
        private readonly string _myBindClass = "." + Formulas.NewId;
        private readonly jQueryEventHandler _noOpt = (jQueryEventHandler)Script.Literal("function(){}");
        /// <summary>
        /// Data key under which the root element stores its Pop; GetPop reads it back and Close
        /// clears it.
        /// </summary>
        public const string PopKey = "PopInstance";
        public readonly string Id;
        /// <summary>
        /// Set by the first Close; later calls return at once, so the callbacks and the Await run
        /// only once.
        /// </summary>
        public bool Closed;
        public jQueryObject Msg;
        public PopOptions Opt;
        public jQueryObject Splash;
        /// <summary>
        /// Chooses which callback Close runs and the value given to the Await. It starts true, so
        /// closing without Cancel, for example with Enter or a direct Close call, counts as
        /// success.
        /// </summary>
        bool _success = true;
        private Await _awp;
        /// <summary>
        /// Shared by all pops: Configure adds each pop unless NoAddList is set, and Close removes
        /// it.
        /// </summary>
        static readonly List<Pop> _popList = new List<Pop>();
        /// <summary>
        /// Builds the root div hidden and parked off-screen at -1000px so it exists in the page
        /// before Configure positions it; the options get a back-reference to this pop.
        /// </summary>
        public Pop() {
            Id = "Id" + Formulas.NewId;
            Opt = new PopOptions(this);
            Css.AddStyleOnce(ClassCss, ClassCss);
            Element = jQuery.FromHtml("<div id='" + Id + @"' class='PnxPop XPnxPop' style='position:absolute;top:-1000px;left:-1000px;'/>").AppendTo(Document.Body).Data(PopKey, this).Hide();
        }
        /// <summary>
        /// Finds the pop that owns an event's target by walking up to the nearest XPnxPop ancestor
        /// and reading its stored instance. XPnxPop is used because it stays on the element even
        /// when NoPnxPopClass removes PnxPop.
        /// </summary>
        public static Pop GetPop(jQueryEvent e) {
            return (Pop)jQuery.FromElement(e.Target).Closest(".XPnxPop").GetDataValue(PopKey);
        }
        [AlternateSignature]
        public extern void Close(jQueryEvent e);
        /// <summary>
        /// Runs the chosen callback first, with a null event, and then removes the key handler, the
        /// list entry, the DOM, the splash and the dimming layers. Only at the end does it resolve
        /// the Await with the success flag.
        /// </summary>
        public void Close() {
            if (Closed) return;
            Closed = true;
            if (_success) {
                if (Opt.OkFn != null) Opt.OkFn(null);
            }
            else {
                if (Opt.CancelFn != null) Opt.CancelFn(null);
            }
            jQuery.Document.Unbind(_myBindClass);
            _popList.Remove(this);
            Element.Remove();
            if (Splash != null) Splash.Remove();
            if (Opt.Glass) Cluster.GlassOff(true);
            if (Opt.Hider) Cluster.Hider(false);
            Element.RemoveData(PopKey);
            Opt.Pop = null;
            if (_awp != null) _awp.Done(_success);
        }
        [AlternateSignature]
        private extern void OkEv();
        /// <summary>
        /// Click handler of the Ok button; it marks success before closing.
        /// </summary>
        void OkEv(jQueryEvent e) {
            _success = true;
            Close();
        }
        [AlternateSignature]
        public extern void Cancel();
        /// <summary>
        /// Used by the Cancel button, the close icon and a glass click, and by Esc through the
        /// parameterless signature. It marks failure so Close runs CancelFn and reports false.
        /// </summary>
        public void Cancel(jQueryEvent e) {
            _success = false;
            Close();
        }
        [AlternateSignature]
        public extern Pop Configure();
        [AlternateSignature]
        public extern Pop Configure(PopOptions opt);
        /// <summary>
        /// Call once after the options are set: it applies fn to the options and then builds
        /// everything from them.
        /// </summary>
        public Pop Configure(Action<PopOptions> fn) {
            if (fn != null) Opt.Set(fn);
            // A glass click cancels the pop unless NoGlassClose is set. Re-appending moves the
            // element to the end of body and tags it to sit above the layer.
            if (Opt.Glass) {
                Cluster.Glass(Opt.NoGlassClose ? null : new jQueryEventHandler(Cancel));
                Element.AppendTo(Document.Body).AddClass("AboveGlass");
            }
            if (Opt.Hider) {
                Cluster.Hider(true);
                Element.AppendTo(Document.Body).AddClass("AboveHider");
            }
            // Width 0, the default, keeps the stylesheet's 450px.
            if (Opt.Width > 0) Element.CSS(new Dictionary("width", Opt.Width));
            if (Opt.Ok) {
                Element.AddClass("PnxPopHasButtons");
                jQuery.FromHtml("<button class='OkBtn'/>").AppendTo(Element).Html(Opt.OkFace ?? "Ok").Click(OkEv);
            }
            if (Opt.Cancel) {
                Element.AddClass("PnxPopHasButtons");
                jQuery.FromHtml("<button class='CancelBtn'/>").AppendTo(Element).Html(Opt.CancelFace ?? "Cancel").Click(Cancel);
            }
            // The close icon is dimmed except while hovered, and clicking it cancels.
            if (Opt.Closer) jQuery.FromHtml("<img class='Closer Dim'/>")
                .AppendTo(Element)
                .Attribute("src", Uri.Join(Dirt.SytenexPluginUrl, "images/close20.png"))
                .MouseEnter((e) => jQuery.FromElement(e.Target).RemoveClass("Dim"))
                .MouseLeave((e) => jQuery.FromElement(e.Target).AddClass("Dim"))
                .Click(Cancel);
            if (Opt.Id != null) Element.Attribute("Id", Opt.Id);
            if (Opt.NoPnxPopClass) Element.RemoveClass("PnxPop");
            if (Opt.Classes != null) Element.AddClass(Opt.Classes);
            if (Opt.Css != null) Element.CSS(Opt.Css);
            if (Opt.Style != null) Css.AddStyleOnce(Opt.Style);
            // The message is prepended so it comes before the buttons; a drag handle added later
            // is prepended again and ends up above it.
            if (Opt.Msg != null) Msg = jQuery.FromHtml("<div class='SytenexPopMsg'/>").Html(Opt.Msg).PrependTo(Element);
            if (Opt.Draggable) Element.Plugin<Jewl>().Draggable(new Dictionary());
            if (Opt.DragBar) Element.Plugin<Jewl>().Draggable(new Dictionary("handle", jQuery.FromHtml("<div class='SytenexPopHandle'/>").PrependTo(Element)));
            // Keys are bound on the whole document under this pop's namespace, so the pop reacts
            // to Enter and Esc wherever focus is; Close removes the binding.
            jQuery.Document.Bind("keydown" + _myBindClass, KeyDownEv);
            // Shown almost transparent so it has layout while it is positioned, then hidden again
            // so the fade-in starts from hidden.
            Element.CSS(new Dictionary("opacity", .01)).Show();
            // Top and Left both zero mean "not set", and the pop is centred horizontally with its
            // top 150px below the window's top. Any non-zero value places it at Opt.Top and
            // Opt.Left, so an exact 0,0 cannot be asked for; Top 0 with Left 20 gives top 0, left
            // 20.
            if (Opt.Top == 0 && Opt.Left == 0) Element.Plugin<Jewl>().Position(new Dictionary("my", "center top", "at", "center top+150", "of", Window.Self));
            else Element.CSS(new Dictionary("top", Opt.Top, "left", Opt.Left));
            // An empty opacity clears the inline value set above.
            Element.CSS(new Dictionary("opacity", "")).Hide();
            // Fade is in milliseconds, 300 by default; 0 shows the pop at once.
            if (Opt.Fade != 0) Element.FadeIn(Opt.Fade);
            else Element.Show();
            // With NoAddList the pop stays out of CloseAll and CloseOthers.
            if (!Opt.NoAddList) _popList.Add(this);
            return this;
        }
        /// <summary>
        /// Enter (13) closes with the current _success, normally true, and Esc (27) cancels. The
        /// browser event is cancelled only when the key acts, and NoRetKey and NoEscKey turn the
        /// keys off.
        /// </summary>
        void KeyDownEv(jQueryEvent e) {
            switch (e.Which) {
                case 13:
                    if (!Opt.NoRetKey) {
                        DomElement.CancelEvent(e);
                        Close();
                    }
                    break;
                case 27:
                    if (!Opt.NoEscKey) {
                        DomElement.CancelEvent(e);
                        Cancel();
                    }
                    break;
            }
        }
        [AlternateSignature]
        public static extern void Info(string msg);
        /// <summary>
        /// The fire-and-forget forms pass Await.AsyncAw where a caller's Await would go.
        /// </summary>
        public static void Info(Action<PopOptions> fn) { InfoAw(Await.AsyncAw, fn); }
        [AlternateSignature]
        public static extern void Info(PopOptions opt);
        [AlternateSignature]
        public static extern void Ok(string msg);
        public static void Ok(Action<PopOptions> fn) { OkAw(Await.AsyncAw, fn); }
        [AlternateSignature]
        public static extern void Ok(PopOptions opt);
        [AlternateSignature]
        public static extern void OkCancel(string msg);
        public static void OkCancel(Action<PopOptions> fn) { OkCancelAw(Await.AsyncAw, fn); }
        [AlternateSignature]
        public static extern void OkCancel(PopOptions opt);
        [AlternateSignature]
        public static extern void InfoAw(Await awp, string msg);
        /// <summary>
        /// Info pops start from Common, add the close icon and the SytenexPopInfo look, then apply
        /// the caller's fn last so it can override these.
        /// </summary>
        public static void InfoAw(Await awp, Action<PopOptions> fn) { Aw(awp, po => po.Set(Common).Set(a => { po.Closer = true; po.Pop.Element.AddClass("SytenexPopInfo"); }).Set(fn)); }
        [AlternateSignature]
        public static extern void InfoAw(Await awp, PopOptions opts);
        [AlternateSignature]
        public static extern void OkAw(Await awp, string msg);
        /// <summary>
        /// fn is applied before SetOk, so a caller cannot turn the Ok button off.
        /// </summary>
        public static void OkAw(Await awp, Action<PopOptions> fn) { Aw(awp, po => po.Set(Common).Set(fn).SetOk(true)); }
        [AlternateSignature]
        public static extern void OkAw(Await awp, PopOptions opts);
        [AlternateSignature]
        public static extern void OkCancelAw(Await awp, string msg);
        /// <summary>
        /// Both buttons are forced on after the caller's fn.
        /// </summary>
        public static void OkCancelAw(Await awp, Action<PopOptions> fn) { Aw(awp, po => po.Set(Common).Set(fn).SetOk(true).SetCancel(true)); }
        [AlternateSignature]
        public static extern void OkCancelAw(Await awp, PopOptions opts);
        [AlternateSignature]
        public static extern void Aw(Await awp, string msg);
        [AlternateSignature]
        public static extern void Aw(Await awp, PopOptions opts);
        /// <summary>
        /// Core of all helpers: it ties the Await to a new pop so Close reports the result to it,
        /// applies the options, then configures with no further function.
        /// </summary>
        public static void Aw(Await awp, Action<PopOptions> fn) {
            Pop p = new Pop();
            p._awp = awp;
            p.Opt.Set(fn);
            p.Configure();
        }
        /// <summary>
        /// Captures the current OkFn and returns a handler that marks success, calls it, and clears
        /// Opt.OkFn so Close does not call it a second time. It returns null when there is neither
        /// a handler nor an Ok button; otherwise it turns the Ok button on.
        /// </summary>
        jQueryEventHandler OkFn() {
            jQueryEventHandler okFn = Opt.OkFn;
            if (okFn != null || Opt.Ok) {
                Opt.Ok = true;
                return e => {
                    _success = true;
                    if (okFn != null) okFn(e);
                    Opt.OkFn = null;
                    Close();
                };
            }
            return null;
        }
        /// <summary>
        /// Mirror of OkFn for the cancel path; the handler it returns sets _success to false.
        /// </summary>
        jQueryEventHandler CancelFn() {
            jQueryEventHandler cancelFn = Opt.CancelFn;
            if (cancelFn != null || Opt.Cancel) {
                Opt.Cancel = true;
                return e => {
                    _success = false;
                    if (cancelFn != null) cancelFn(e);
                    Opt.CancelFn = null;
                    Close();
                };
            }
            return null;
        }
        /// <summary>
        /// Base options for the helper pops: the hider layer, plus PnxPopOk padding and centred
        /// text.
        /// </summary>
        public static void Common(PopOptions po) {
            po.Hider = true;
            po.Classes = "PnxPopOk";
        }
        [AlternateSignature]
        public static extern void CloseAll();
        /// <summary>
        /// Iterates over a copy because each Close removes its pop from _popList.
        /// </summary>
        public static void CloseAll(jQueryEvent e) {
            foreach (Pop p in _popList.Clone()) p.Close();
        }
        /// <summary>
        /// Also iterates over a copy, since Close changes the list.
        /// </summary>
        public void CloseOthers() {
            foreach (Pop p in _popList.Clone()) if (p != this) p.Close();
        }
        /// <summary>
        /// Wraps the pop in a transparent, absolutely positioned div padded by the given amounts,
        /// keeping the pop where it was on the page. For example, a pop at offset top 200, left 300
        /// with AddSplash(10,20,30,40) gets a splash at top 190, left 260. Inside it the pop starts
        /// at 190+10=200 and 260+40=300. Call at most once per pop.
        /// </summary>
        public jQueryObject AddSplash(int top, int right, int bottom, int left) {
            System.Diagnostics.Debug.Assert(Splash == null, "Splash not null");
            jQueryPosition pos = Element.GetOffset();
            Splash = jQuery.FromHtml("<div class='PnxPopSplash'/>").CSS(new Dictionary("top", pos.Top - top, "left", pos.Left - left, "padding-top", top, "padding-right", right, "padding-bottom", bottom, "padding-left", left));
            // The splash takes the pop's layering and extra classes so it matches the pop's
            // stacking.
            if (Opt.Hider) Splash.AddClass("AboveHider");
            if (Opt.Glass) Splash.AddClass("AboveGlass");
            if (Opt.Classes != null) Splash.AddClass(Opt.Classes);
            // The pop becomes relative at 0,0 so the splash padding alone sets its place.
            Element.CSS(new Dictionary("position", "relative", "top", 0, "left", 0));
            // The splash goes into the pop's place in the DOM and the pop then moves inside it;
            // Close removes both.
            Splash.InsertBefore(Element);
            Element.AppendTo(Splash);
            return Splash;
        }
    }
}
