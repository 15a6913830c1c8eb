/*
 * Turns browser drop events into DropResult objects. Listen makes an element a drop zone: it
 * cancels dragenter, dragexit and dragover once per element, then binds one namespaced drop
 * handler that builds a DropResult with DropObject, adds page coordinates and passes it to the
 * callback. DropObject reads each dataTransfer type it knows, extracts a candidate URL from each,
 * and picks one in a fixed order as url.
 */
using System;
using System.Runtime.CompilerServices;
using jQueryApi;
using System.Collections.Generic;

namespace Sytenex.Classes 
{
    [IgnoreNamespace]
    public static class DropTarget
    {
        public static void Listen(jQueryObject el, Action<DropResult> fn)
        {
            // Browsers drop only onto elements whose dragover is cancelled; the data flag stops
            // these native listeners being added twice.
            if (!(bool)el.GetDataValue("hasDragNoop"))
            {
                Script.Literal("{0}.addEventListener('dragenter', {1}, false)", el[0], (jQueryEventHandler)DragCancelEv);
                Script.Literal("{0}.addEventListener('dragexit', {1}, false)", el[0], (jQueryEventHandler)DragCancelEv);
                Script.Literal("{0}.addEventListener('dragover', {1}, false)", el[0], (jQueryEventHandler)DragCancelEv);
                el.Data("hasDragNoop", true);
            }
            // Unbinding first makes a repeated Listen replace the drop handler instead of adding
            // another.
            el.Unbind("drop.SytenexDrop")  // try once
              .Bind("drop.SytenexDrop", delegate(jQueryEvent e)
                  {
                      DropResult dr = DropObject(e);
                      dr.pageX = e.PageX;
                      dr.pageY = e.PageY;
                      fn(dr);
                  });
        }

        static void DragCancelEv(jQueryEvent e)
        {
            DomElement.CancelEvent(e);
        }

        public static DropResult DropObject(jQueryEvent e)
        {
            if (Type.GetScriptType(e.PageX) != "number")
            {
                // When jQuery's event has no numeric pageX, the native event's pageX, else
                // clientX, is copied onto it.
                Script.Literal("{0}.pageX = {0}.originalEvent.pageX || {0}.originalEvent.clientX", e);
                Script.Literal("{0}.pageY = {0}.originalEvent.pageY || {0}.originalEvent.clientY", e);
            }
            DomElement.CancelEvent(e);

            // A plain dictionary cast to DropResult; fields not set below stay unset.
            DropResult dr = (DropResult)(object)new Dictionary();
            jQueryObject target = jQuery.FromElement(e.Target);
            dr.mouseX = (int)(Type.GetField(e, "pageX") ?? Script.Literal("{0}.originalEvent.pageX", e));
            dr.mouseY = (int)(Type.GetField(e, "pageY") ?? Script.Literal("{0}.originalEvent.pageY", e));
            dr.target = target;
            dr.selectTo = target.Plugin<Jewl>().SelecTo();

            // Any failure while reading dataTransfer keeps the fields set so far and still goes on
            // to choose url.
            try
            {
                List<string> types = (List<string>)Script.Literal("{0}.originalEvent.dataTransfer.types", e);
                dr.types = types;

                if (types.Contains("url"))
                {
                    string txt = (string)Script.Literal("{0}.originalEvent.dataTransfer.getData({1})", e, "url");
                    if (txt != null) dr.imgurl = GetUrl(txt);
                }
                if (types.Contains("text/html"))
                {
                    string html = (string)Script.Literal("{0}.originalEvent.dataTransfer.getData({1})", e, "text/html");
                    dr.html = html;
                    // The HTML is parsed in a separate document; the first img src inside it wins,
                    // else a src on its top-level elements.
                    var h = jQuery.FromElement((System.Html.Element)Script.Literal("new DOMParser().parseFromString({0}, 'text/html').body", html)).Children();
                    string url = h.Find("img").GetAttribute("src");
                    if (string.IsNullOrEmpty(url)) url = h.GetAttribute("src");
                    dr.srcurl = url;

                    // handle imgurl in text/html data
                    var i = html.IndexOf("imgurl=");
                    if (i > 0)
                    {
                        var hu = html.Substr(i + 7).Split("&")[0];
                        dr.htmlurl = hu.DecodeUriComponent();
                    }
                }
                if (types.Contains("text/uri-list"))
                {
                    string txt = (string)Script.Literal("{0}.originalEvent.dataTransfer.getData({1})", e, "text/uri-list");
                    dr.uriurl = GetUrl(txt);
                }
                if (types.Contains("text"))
                {
                    string txt = (string)Script.Literal("{0}.originalEvent.dataTransfer.getData({1})", e, "text");
                    dr.texturl = GetUrl(txt);
                }
                if (types.Contains("text/plain"))
                {
                    string txt = (string)Script.Literal("{0}.originalEvent.dataTransfer.getData({1})", e, "text/plain");
                    dr.texturl2 = GetUrl(txt);
                }
                if (types.Contains("Files"))
                {
                    dr.files = (List<LocalFile>)Script.Literal("{0}.originalEvent.dataTransfer.files", e);
                }
                
            }
            catch { }


            // Priority order is imgurl, htmlurl, texturl, texturl2, uriurl, srcurl; urlPrime keeps
            // the choice as found.
            dr.url = dr.urlPrime = dr.imgurl ?? dr.htmlurl ?? dr.texturl ?? dr.texturl2 ?? dr.uriurl ?? dr.srcurl;
            if (!Script.IsValue(dr.url))
                dr.url = null;
            else if (!new RegularExpression("^https?:").Test(dr.url))
                dr.url = "http://" + dr.url;
            return dr;
        }

        public static string[] ImgPossibles = new[] { "url", "imgurl", "uriurl", "srcurl" };

        private static string GetUrl(string txt)
        {
            string[] frags = txt.Split("?");
            // Takes the text after the first "?", or all of it when there is none, and returns its
            // imgurl pair if Uri.Pairs finds one, else the whole text.
            string last = frags[1] ?? txt;
            Dictionary pairs = Uri.Pairs(last);
            return (string)pairs["imgurl"] ?? txt;
        }

    }

}
