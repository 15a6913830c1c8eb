/*
 * Provides page-wide overlays and an element that follows the mouse. Cluster keeps static, counted
 * state for a dimming hider div, a spinner shown above it, a transparent "glass" layer that
 * catches clicks, and a brief colour flash, all sized by GlassCss to cover the whole document.
 * Hider and SpinnerTg count nested on/off calls, so calls must be paired and only the last "off"
 * removes the element. Actor adds snapshot and rewind of its element, shake and slide-in
 * animations that report completion through an Await, and mouse following: a window mousemove
 * handler records the pointer while a 30 ms interval moves the element and detects a pause.
 */
using System;
using System.Collections.Generic;
using System.Html;
using jQueryApi;
using Awaiter;
using System.Html.Media.Graphics;
using System.Runtime.CompilerServices;

namespace Sytenex.Classes {
  [IgnoreNamespace]
  public abstract class Cluster : DomElement {

    /// <summary>
    /// The hider sits at 2000 and the glass at 2100; elements given AboveHider or AboveGlass stack
    /// over them. Each overlay builder adds these rules once before creating its element.
    /// </summary>
    public const string AboveStyles = @".HiderZee {z-index: 2000;} .GlassZee {z-index: 2100;} .AboveHider {z-index: 2200;} .AboveGlass {z-index: 2300;}";

    public static jQueryObject HiderElement;
    protected static readonly Dictionary<string, Truple> Truples = new Dictionary<string, Truple>();
    protected static readonly Dictionary<string, jQueryObject> Elements = new Dictionary<string, jQueryObject>();

    /// <summary>
    /// Number of Hider(true) calls not yet matched by Hider(false).
    /// </summary>
    static int _hiderCount;

    static int _spinnerCnt;

    [AlternateSignature]
    public extern void HiderAw(Await awp, bool hiderOn);
    /// <summary>
    /// Toggles the shared hider, lifts this element above it with the AboveHider class, then calls
    /// Done synchronously.
    /// </summary>
    public void HiderAw(Await awp, bool hiderOn, double opacity) {
      Hider(hiderOn, opacity);
      if (Element != null) { if (hiderOn) Element.AddClass("AboveHider"); else Element.RemoveClass("AboveHider"); }
      awp.Done();
    }

    [AlternateSignature]
    public static extern jQueryObject Hider(bool hiderOn);
    public static jQueryObject Hider(bool hiderOn, double opacity) {
      Css.AddStyleOnce(AboveStyles);
      opacity = Script.Value(opacity, 0.55);
      if (hiderOn) {
        // Post-increment means only the call that moves the count from 0 to 1 builds the div. Two
        // "on" calls followed by one "off" leave the count at 1 and the surface in place.
        if (_hiderCount++ > 0) return jQuery.Select("#HiderSurface");
        HiderElement = jQuery.FromHtml("<div id='HiderSurface'/>")
          .AppendTo(Document.Body)
          .CSS(GlassCss("#000"))
          .CSS(new Dictionary("opacity", opacity))
          .AddClass("HiderZee")
            .Show();
        HiderElement.Plugin<Jewl>().SwallowAllMouseEvents();
        return HiderElement;
      } else {
        // Teardown runs only once the count drops to zero or below. It also removes elements with
        // the HiderSpinner class.
        if (--_hiderCount > 0) return jQuery.Select("#HiderSurface");
        jQuery.Select(".HiderSpinner").Remove();
        jQueryObject hider = HiderElement;
        HiderElement = null;
        if (hider != null) {
          ++FileBlobBase.SvCnt;
          hider.Remove();
        }
        return null;
      }
    }

    [AlternateSignature]
    public static extern void SpinWaitOn(Action fn, Func<bool> condition);
    [AlternateSignature]
    public static extern void SpinWaitOn(Action<jQueryObject> fn, string condition, int maxWait);
    /// <summary>
    /// The callback turns the spinner off before calling fn, so each wait pairs exactly one "on"
    /// with one "off".
    /// </summary>
    public static void SpinWaitOn(Action<object> fn, Func<bool> condition, int maxWait) {
      Spinner(true);
      WaitOn(o => { Spinner(false); fn(o); }, condition, maxWait);
    }

    /// <summary>
    /// The static initializer runs AddSpinner once, so a "Spinner" event triggered on the document
    /// toggles the spinner. SpinnerTgB is still false inside its own initializer, so it becomes
    /// true.
    /// </summary>
    static readonly bool SpinnerTgB = AddSpinner();
    static bool AddSpinner() {
      jQuery.Document.Bind("Spinner", SpinnerTg);
      return !SpinnerTgB;
    }

    [AlternateSignature]
    public static extern void SpinnerTg(jQueryEvent e);
    /// <summary>
    /// Counted like Hider. The first "on" takes one hider reference at 0.8 opacity unless a numeric
    /// opacity is passed, then appends a 300px-wide image div. Centering is deferred until after
    /// the div has been appended.
    /// </summary>
    public static void SpinnerTg(jQueryEvent e, bool on, double opacity) {
      if (on) {
        if (_spinnerCnt++ > 0) return;
        Hider(true, Type.GetScriptType(opacity) == "number" ? opacity : 0.8);
        string imgPath = Uri.Join(Dirt.SytenexPluginUrl, "images/fbloading.gif");
        jQueryObject spnr = jQuery.FromHtml(
          "<div id='HiderSpinner' class='AboveHider' style='width:300px;text-align:center;'>" +
          "<img src='" + imgPath + "'></div>")
        .AppendTo(Document.Body);
        Defer(() => spnr.Plugin<Jewl>().Position(new Dictionary("my", "center", "at", "center", "of", Window.Self)), -1);
      } else {
        if (--_spinnerCnt > 0) return;
        // An extra "off" clamps the count back to zero and changes nothing else.
        if (_spinnerCnt < 0) { _spinnerCnt = 0; return; }
        // Releases the single hider reference that the first "on" took.
        Hider(false);
        // Hider removes only elements with the HiderSpinner class, but the spinner uses that name
        // as an id, so it is removed here by id.
        jQuery.Select("#HiderSpinner").Remove();
      }
    }

    [AlternateSignature]
    public static extern void Spinner(bool on);
    public static void Spinner(bool on, double opacity) { SpinnerTg(null, on, opacity); }

    /// <summary>
    /// The message is inserted as HTML. Each call prepends another paragraph, and nothing happens
    /// if no spinner is present.
    /// </summary>
    public static void SpinnerMsg(string msg) {
      jQuery.Select("#HiderSpinner").Prepend(string.Format("<p style='color:white;font-size:24pt;'>{0}</p>", msg));
    }

    [AlternateSignature]
    public static extern jQueryObject Glass();
    /// <summary>
    /// GlassOff() runs first, so creating a new glass fires the previous glass's stored callback. A
    /// mousedown on the glass itself closes it only when clickFn was given; every mousedown is
    /// cancelled, so without clickFn the glass simply blocks the page.
    /// </summary>
    public static jQueryObject Glass(jQueryEventHandler clickFn) {
      Css.AddStyleOnce(AboveStyles);
      GlassOff();
      jQueryObject glass = jQuery.FromHtml("<div class='VirtualGlass'/>");
      glass
      .AppendTo(Document.Body).CSS(GlassCss("transparent")).AddClass("GlassZee")
        .MouseDown(e => {
          if (e.Target == glass[0]) { if (clickFn != null) GlassOff(); }
          CancelEvent(e);
        })
        ;
      glass.Data("GlassOffFn", clickFn);
      // The namespaced handler replaces any earlier one. On resize it rebuilds the glass at the
      // new document size and carries the handler over. The handler's data is removed first, so
      // the GlassOff call here does not fire it.
      jQuery.Window.Unbind("resize.Glass").Bind("resize.Glass", e => {
        jQueryObject glassO = jQuery.Select("body > .VirtualGlass");
        jQueryEventHandler h = (jQueryEventHandler)glassO.GetDataValue("GlassOffFn");
        glassO.RemoveData("GlassOffFn");
        GlassOff();
        Glass(h);
      });
      return glass;
    }

    [AlternateSignature]
    public static extern void GlassOff();
    /// <summary>
    /// For each glass that is a direct child of body, the stored callback runs unless noClick is
    /// true. The glass is then removed unless GlassStay marked it, so a marked glass stays but its
    /// callback still fires.
    /// </summary>
    public static void GlassOff(bool noClick) {
        jQueryObject el = jQuery.Select("body > .VirtualGlass");
        if (el.Length > 0) el.Each((i, domEl) => {
          jQueryObject vGl = jQuery.FromElement(domEl);
          Action action = (Action)vGl.GetDataValue("GlassOffFn");
          if (!noClick && action != null) action();
          if (!(bool)vGl.GetDataValue("GlassStay")) {
            jQuery.Window.Unbind(".Glass");
            vGl.RemoveData("GlassOffFn");
            vGl.RemoveData("GlassStay");
            vGl.Remove();
          }
        });
    }

    [AlternateSignature]
    public static extern void GlassStay();
    public static void GlassStay(bool stay) {
        // Arguments.Length tells GlassStay(), which defaults to true, apart from an explicit
        // GlassStay(false).
        stay = (Arguments.Length > 0 ? stay : true);
        jQueryObject el = jQuery.Select("body > .VirtualGlass");
        if (el.Length > 0) el.Each((i, domEl) => {
          jQueryObject vGl = jQuery.FromElement(domEl);
          vGl.Data("GlassStay", stay);
        });
    }

    [AlternateSignature]
    public static extern void FlashWindow();
    /// <summary>
    /// Fades an overlay in over 40 ms, then out over 40 ms, then removes it by id, about 80 ms in
    /// all.
    /// </summary>
    public static void FlashWindow(string color) {
        color = color ?? "rgba(255,255,0,.3)";
        jQuery.FromHtml("<div id='FlashGlass' class='HiderZee'/>")
        .AppendTo(Document.Body)
        .CSS("opacity", "1")
        .CSS(GlassCss(color))
        .Hide()
        .FadeIn(40, () => {
          jQuery.Select("#FlashGlass").FadeOut(40, () => {
            jQuery.Select("#FlashGlass").Remove();
          });
        });
    }

    /// <summary>
    /// Sized to the full document rather than the viewport, so the overlay also covers content
    /// scrolled out of view. Used by the hider, the glass and the flash.
    /// </summary>
    public static Dictionary GlassCss(string bkgnd) {
      return new Dictionary("position", "absolute", "top", 0, "left", 0,
                            "width", DocumentWidth(), "height", DocumentHeight(),
                            "margin", 0, "padding", 0,
                            "background", bkgnd);
    }

    [PreserveName]
    [PreserveCase]
    public string ClassName;
  } // Cluster

  [IgnoreNamespace]
  public class Actor : Cluster {

    const int StopDetectInterval = 500;
    
    /// <summary>
    /// Snapshots made by RecordFrame, indexed by RewindTo.
    /// </summary>
    readonly List<Actor> _frames = new List<Actor>();
    protected int FadeIn = 200;
    protected int FadeOut = 200;
    protected bool Acting;
    protected jQueryEventHandler FollowDelegate;
    protected int LastStopTime;
    protected int MouseX;
    protected int MouseY;
    int _lastMouseX;
    int _lastMouseY;
    int _lastSameTime;
    int ScriptTmr;
    protected int WaitTmr;
    bool _trackingDone;
    public bool IsFollowable = true;

    /// <summary>
    /// jQuery.Extend copies this actor's fields onto a new Actor. The element is cloned deeply
    /// together with its data and events, so later changes do not affect the snapshot.
    /// </summary>
    public virtual void RecordFrame() {
      Actor nu = (Actor)jQuery.Extend(new Actor(), this);
      nu.Element = Element.Clone(true, true);
      _frames.Add(nu);
    }

    /// <summary>
    /// Clones the saved element again so the snapshot can be reused. The clone replaces the current
    /// element in the DOM, and any Elements entries pointing at the old element are redirected to
    /// it.
    /// </summary>
    public virtual Actor RewindTo(int idx) {
      Actor sv = _frames[idx];
      if (sv != null) {
        jQueryObject oldEl = Element;
        jQueryObject newEl = sv.Element.Clone(true, true);
        Element.ReplaceWith(newEl);
        Element = newEl;
        foreach (KeyValuePair<string, jQueryObject> kv in Elements) if (kv.Value == oldEl) Elements[kv.Key] = newEl;
      }
      return this;
    }

    [AlternateSignature]
    public extern Actor Shake();
    /// <summary>
    /// Guarded by Acting, which mouse following also sets, so Shake does nothing while the actor is
    /// following. The current position is pinned, the element is animated 5px with the shaker
    /// easing, the position is restored on complete, and the Await then clears Acting.
    /// </summary>
    public Actor Shake(int ms) {
      if (Acting) return this;
      Acting = true;
      ms = Script.Value(ms, 200);
      Script.Literal("jQuery.easing.shaker = {0}", new EasingDelegate(Shaker));
      jQueryPosition p = Element.Position();
      Element.CSS((Dictionary)(object)p);
      object props = new Dictionary("top", (p.Top + 5) + "px", "left", (p.Left + 5) + "px");
      Dictionary opts = new Dictionary("duration", ms, "easing", "shaker", "complete", (Action)(() => { Element.CSS((Dictionary)(object)p); }));
      new Await().AddAw(AnimateAw, props, opts
      ).AddDx((Awaiter.Await a) => { Acting = false; }).
      Commit();
      return this;
    }
    /// <summary>
    /// Easing in jQuery's (x, t, b, c, d) form: returns b plus c times the sine of t/d scaled by
    /// 6π.
    /// </summary>
    static double Shaker(int x, int t, int b, int c, int d) {
      return c * Math.Sin(t / d * 3 * 4 * (Math.PI / 2)) + b;
    }

    /// <summary>
    /// "&amp;output=embed" is appended directly to url, so url is expected to already carry a query
    /// string. The fixed-size iframe goes in a new div appended to this actor's element.
    /// </summary>
    public Actor Viewit(string url) {
      return (Actor)new Actor().FromHtml("<div/>")
                        .Html("<iframe src='" + url + "&output=embed' frameborder='0' width='480' height='389' allowfullscreen='false' webkitallowfullscreen='false'></iframe>")
                        .AppendTo(Element);
    }

    [AlternateSignature]
    public extern void AnimateAw(Await awp, object props);
    /// <summary>
    /// Wraps any caller-supplied complete callback so that awp.Done runs after it. Missing props or
    /// opts default to empty dictionaries.
    /// </summary>
    public void AnimateAw(Await awp, object props, object opts) {
      Dictionary opt = Script.Value((Dictionary)opts, new Dictionary());
      Dictionary dt = Script.Value((Dictionary)props, new Dictionary());
      Action complete = Script.Value((Action)opt["complete"], () => { });
      opt["complete"] = new Action(() => { complete(); awp.Done(); });
      Element.Animate(dt, opt);
    }

    [AlternateSignature]
    public extern void SlideInAw(Await awp);
    /// <summary>
    /// endAt is the larger of the layout left and the CSS left. The slide starts at min(10, endAt -
    /// 150): an endAt of 400 starts at 10px, an endAt of 100 starts at -50px. It then moves
    /// linearly over 150 ms.
    /// </summary>
    public void SlideInAw(Await awp, jQueryObject el) {
      el = el ?? Element;
      if (el != null) {
        int endAt = Math.Max(el.Position().Left, Number.ParseInt(el.GetCSS("left")));
        el.Show()
        .CSS(new Dictionary("left", Math.Min(10, endAt - 150) + "px", "visibility", "visible"))
        .Animate(new Dictionary("left", endAt + "px"), 150, EffectEasing.Linear, () => awp.Done());
      }
    }

    #region Dups (replacements as ref Actor)
    /// <summary>
    /// Re-typed wrappers so chained calls keep the Actor type.
    /// </summary>
    public Actor Html(string html) { return (Actor)base.Html(html); }
    public Actor Append(jQueryObject el) { return (Actor)base.Append(el); }
    public Actor Prepend(jQueryObject el) { return (Actor)base.Prepend(el); }
    [AlternateSignature]
    public extern Actor AppendTo(string sel);
    public Actor AppendTo(jQueryObject el) { return (Actor)base.AppendTo(el); }
    public Actor PrependTo(jQueryObject el) { return (Actor)base.PrependTo(el); }
    public Actor AddClass(string classNames) { return (Actor)base.AddClass(classNames); }
    #endregion Dups

    protected virtual bool TrackingDone { get { return _trackingDone; } set { _trackingDone = value; } }

    #region Follow
    /// <summary>
    /// UnfollowMouse runs first, so repeated calls do not stack intervals or mousemove handlers.
    /// </summary>
    public Actor FollowMouse() {
      UnfollowMouse();
      FollowDelegate = MouseMoveEv;
      jQuery.FromObject(Window.Self).Bind("mousemove.actor", FollowDelegate);
      Followable();
      StartActing();
      Element.FadeIn(FadeIn);
      StartScript();
      WhenMouseStarts();
      return this;
    }

    public Actor UnfollowMouse() {
      ResetTimers();
      StopScript();
      if (FollowDelegate != null) {
        FollowDelegate = null;
        jQuery.FromObject(Window.Self).Unbind("mousemove.actor");
      }
      return this;
    }

    /// <summary>
    /// Movement after a detected pause clears the pause state, so the next stillness is detected
    /// again.
    /// </summary>
    private void MouseMoveEv(jQueryEvent e) {
      MouseY = e.PageY;
      MouseX = e.PageX;
      if (LastStopTime > 0) ResetTimers();
      StartActing();
    }

    /// <summary>
    /// Runs every 30 ms. The first still tick stamps the time. If the pointer is unchanged more
    /// than 500 ms later, LastStopTime is set and WhenMouseStops fires once; for example, a stamp
    /// at 0 ms fires at 510 ms.
    /// </summary>
    private void FollowPauseCheck() {
      if (Acting) Follow();
      if (LastStopTime == 0) {
        if (_lastMouseX == MouseX && _lastMouseY == MouseY) {
          int now = new Date().GetTime();
          if (_lastSameTime == 0) {
            _lastSameTime = now;
          } else {
            if (now - _lastSameTime > StopDetectInterval) {
              LastStopTime = now;
              WhenMouseStops();
            }
          }
        } else {
          _lastSameTime = 0;
          _lastMouseX = MouseX;
          _lastMouseY = MouseY;
        }
      }
    }

    public virtual void ResetTimers() {
      Window.ClearTimeout(WaitTmr);
      WaitTmr = 0;
      LastStopTime = _lastSameTime = 0;
    }

    void Followable() { IsFollowable = true; }
    protected void StartActing() { Acting = true; TrackingDone = false; }
    protected void StopActing() { Acting = false; }

    private void StartScript() {
      StopScript();
      ScriptTmr = Window.SetInterval(() => { ScriptLoop(); }, 30);
    }
    private void StopScript() { Window.ClearInterval(ScriptTmr); }

    protected virtual void ScriptLoop() { FollowPauseCheck(); }
    /// <summary>
    /// Places the element's top-left corner at the pointer's page coordinates.
    /// </summary>
    protected virtual void Follow() {
      Element.CSS("top", MouseY + "px").CSS("left", MouseX + "px");
    }

    public virtual void WhenMouseStarts() { }
    public virtual void WhenMouseStops() { }

    /// <summary>
    /// Polls every 13 ms until TrackingDone becomes true, then calls Done. StartActing resets
    /// TrackingDone to false.
    /// </summary>
    protected void WaitTrackingDoneAw(Await awp) {
      if (!TrackingDone) {
        Window.ClearTimeout(WaitTmr);
        WaitTmr = Window.SetTimeout(() => { WaitTrackingDoneAw(awp); }, 13);
      } else awp.Done();
    }
    #endregion Follow
  } // Actor

}
