/*
 * Implements mouse dragging for a jQuery element. Config lets a caller set callbacks and fields,
 * then attaches a namespaced mousedown handler to the handle, or to the element when no handle is
 * given. Mousedown records the element's starting size and positions, calls start, and binds
 * mousemove, mouseup and keydown on the document body. Each mousemove calls drag, which defaults
 * to SetHandle; mouseup removes the body handlers and calls stop. Escape marks the drag cancelled,
 * ends it as a mouseup would, then triggers the cursor-reset event inherited from Dirt.
 */
using System;
using System.Diagnostics;
using System.Html;
using jQueryApi;
using Sytenex;

namespace Sytenex.Classes
{
    public class DragBase : Dirt
    {
        public static int MinWidth = 10;
        public static int MinHeight = 10;
        /// <summary>
        /// Reset on each mousedown and set only by Escape, so a stop callback can tell an aborted
        /// drag from a drop.
        /// </summary>
        public bool cancelled;
        public Action<DragBase> drag;
        public jQueryObject element;
        /// <summary>
        /// When set, this is called on every mousedown and its result replaces element.
        /// </summary>
        public Func<jQueryObject> dynamicElement;
        protected bool KeepPropo;
        public jQueryEvent ev;
        public jQueryObject handle;
        /// <summary>
        /// Copied from the statics when an instance is built, so later changes to the statics
        /// affect only new instances.
        /// </summary>
        public int minheight = MinHeight;
        public int minwidth = MinWidth;
        public int mh;
        public int mt;
        protected int StartHt;
        protected int StartWd;
        protected int StOffsetX;
        protected int StOffsetY;
        protected jQueryPosition StartAbsolutePos;
        protected jQueryPosition StartRelativePos;
        public Action<DragBase> start;
        public Action<DragBase> stop;
        public string title;
        protected double WdHtRatio;


        public DragBase Config(Action<DragBase> cfgFn)
        {
            cfgFn(this);
            // Adds a handle
            handle = handle ?? element;
            Debug.Assert(handle != null, "DragBase handle is null");

            // Unbinding first keeps repeated Config calls from stacking several mousedown
            // handlers.
            handle.Unbind(".SytenexDragBase").Bind("mousedown.SytenexDragBase", MousedownEv);
            // Points an enclosing link's href at an empty script, so following it goes nowhere.
            if (handle.Is("img")) handle.Parent("a").Attribute("href", "javascript:;").Click(delegate { });
            return this;
        }


        public static void Destroy(jQueryObject el)
        {
            el.Unbind(".SytenexDragBase");
        }

        protected virtual void MousedownEv(jQueryEvent e)
        {
            ev = e;
            cancelled = false;
            DomElement.CancelEvent(e);

            if (dynamicElement != null) element = dynamicElement();
            Debug.Assert(element != null, "DragBase element null");

            StartWd = element.GetWidth();
            StartHt = element.GetHeight();
            // Pointer position minus starting size: pageX 500 on a 300-wide element gives 200.
            StOffsetX = e.PageX - StartWd;
            StOffsetY = e.PageY - StartHt;
            StartAbsolutePos = element.GetOffset();
            StartRelativePos = element.Position();
            // The script's division is not truncated: a 300x150 element gives 0.5.
            WdHtRatio = StartHt / StartWd;

            // Set only if the caller gave none, so an explicit drag callback is kept.
            if (drag == null) drag = SetHandle;
            if (start != null) start(this);

            // Binding on the body keeps tracking after the pointer leaves the handle.
            jQuery.FromElement(Document.Body)
                .Bind("mousemove.SytenexDragBase", MousemoveEv)
                .Bind("mouseup.SytenexDragBase", MouseupEv)
                .Live("keydown.SytenexDragBase", KeydownEv);
        }

        protected virtual void MousemoveEv(jQueryEvent e)
        {
            ev = e;
            DomElement.CancelEvent(e);
            if (drag != null) drag(this);
        }

        protected virtual void MouseupEv(jQueryEvent e)
        {
            ev = e;
            DomElement.CancelEvent(e);

            // Unbind drops the mousemove and mouseup handlers; Die drops the live keydown one.
            jQuery.FromElement(Document.Body).Unbind(".SytenexDragBase").Die(".SytenexDragBase");
            if (stop != null) stop(this);
        }

        protected virtual void CancelEv(jQueryEvent e)
        {
            DomElement.Trigger(ResetCursorTg);
        }

        protected virtual void KeydownEv(jQueryEvent e)
        {
            if (e.Which == 27)
            {
                // Set before MouseupEv so the stop callback already sees the cancellation.
                cancelled = true;
                MouseupEv(e);
                CancelEv(e);
            }
        }


        public virtual void SetHandle(DragBase db)
        {
            if (handle != null)
            {
                var pos = element.Position();
                // Places the handle on the element's bottom-right corner: at position (20, 30)
                // with an outer size of 100x50, the handle goes to top 79, left 119.
                handle.CSS(new Dictionary("top", pos.Top + element.GetOuterHeight() - 1, "left", pos.Left + element.GetOuterWidth() - 1));
            }
        }
    }
}
