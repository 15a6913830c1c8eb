/*
 * Methods mixed into jQuery.fn, where jQuery.Current is the set the method was called on. Most of
 * them return that set so calls can be chained. The core pair converts between stored display HTML
 * and editable text: FValue and FValueString decode HTML into a control's edit text, and GetFValue
 * encodes that text back into HTML. The rest cancel mouse events, position and clone elements,
 * read caret selections and styles, and wrap fades in a shared counter.
 */
using System.Runtime.CompilerServices;
using jQueryApi;
using System;
using System.Collections.Generic;
using System.Json;
using System.Html;
using jQueryApi.UI.Widgets;
using Sytenex.Classes;
using ThemeChain;

[Mixin("jQuery.fn")]
public static class jQueryJewlExtensions
{
	public static jQueryObject EndEvent(jQueryEvent e)
	{
		Sytenex.Classes.DomElement.CancelEvent(e);
		return jQueryApi.jQuery.Current;
	}

	/// <summary>
	/// Text controls and select return their value, a checkbox returns its checked state as a
	/// string, and any other element returns its inner HTML. A null value becomes "".
	/// </summary>
	public static string GetContent()
	{
		if (jQuery.Current.Is("input[type=text],input[type=password],textarea,select"))
			return jQuery.Current.GetValue()?? "";
		if (jQuery.Current.Is("input[type=checkbox]"))
			return jQuery.Current.Is(":checked").ToString();
		return jQuery.Current.GetHtml()?? "";
	}

	public static jQueryObject SetContent(string txt)
	{
		if (jQuery.Current.Is("input[type=text],input[type=password],textarea,select"))
		{
			// A textarea also gets the text as inner HTML, so its default content matches the
			// value set just below.
			if (jQuery.Current.Is("textarea"))
				jQuery.Current.Html(txt);
			else
				jQuery.Current.Attribute("value", txt); // .Value() no good!
			return jQuery.Current.Value(txt);
		}
		if (jQuery.Current.Is("input[type=checkbox]"))
		{
			// For a checkbox, txt must parse as a boolean: true sets the checked attribute and
			// false removes it.
			if (bool.Parse(txt)) return jQuery.Current.Attribute("checked", "checked");
			else return jQuery.Current.RemoveAttr("checked");
		}
		return jQuery.Current.Html(txt);
	}

	public static jQueryObject FValueString(string txt)
	{
		// WhiteSpaces are stripped from input by browser/jq, '\n'->' ' by browser, ' '->'<br/>' by HTML+CSS
		if (jQuery.Current.Is("input[type=password]"))
			return jQuery.Current.Value(txt);
		// Anchors are converted to their edit form before the entities are decoded.
		txt = ThemeBase.ParseAnchorsToEdit(txt);
		// Reverses the space and line-break encoding: &nbsp; becomes a space, and <br> or <br/>
		// becomes a newline.
		txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/&nbsp;/g"), " ");
		txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/<br\\/?>/g"), "\n");
		// Entities are decoded with &amp; last, so a literal "&amp;lt;" becomes "&lt;" and not
		// "<".
		txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/&lt;/g"), "<");
		txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/&gt;/g"), ">");
		txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/&amp;/g"), "&");

		// Turns a right-floated span back into the <right> marker that GetFValue expands, e.g.
		// '<span style="float:right">12</span>' becomes "<right>12".
		txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/<span style=[\"']float:right[\"']>(.*?)<\\/span>/g"), "<right>$1");

		if (jQuery.Current.Is("input[type=text],textarea,select"))
			return jQuery.Current.Value(txt);
		if (jQuery.Current.Is("input[type=checkbox]"))
		{
			if (bool.Parse(txt)) return jQuery.Current.Attribute("checked", "checked");
			else return jQuery.Current.RemoveAttr("checked");
		}
		return jQuery.Current.Html(txt);
	}

	public static jQueryObject FValue(object dta)
	{
		if (jQuery.Current.Is("input[type=checkbox]"))
			{if ((bool)Script.Literal("{0}", dta)) return jQuery.Current.Attribute("checked", "checked"); else return jQuery.Current.RemoveAttr("checked");}
		dta = (dta == null)? "" : dta.ToString();
		return jQuery.Current.Plugin<Jewl>().FValueString((string)dta);
	}

    public static object GetFValue()
    {
        // An empty set reads as "".
        if(jQuery.Current.Length == 0) return "";
        string txt;
        if (jQuery.Current.Is("input[type=text],textarea,select"))
			txt = jQuery.Current.GetValue();
        else
        {
	        // Password, checkbox and non-form elements return their raw value, checked flag or
	        // HTML, and skip the encoding below. Only text inputs, textareas and selects are
	        // encoded.
	        if (jQuery.Current.Is("input[type=password]"))
	            return jQuery.Current.GetValue();
	        if (jQuery.Current.Is("input[type=checkbox]"))
	            return jQuery.Current.Is(":checked");
	        return jQuery.Current.GetHtml();
        }
        txt = txt.Trim();
        // A <right> marker runs to the end of its line: "<right>12\nx" becomes '<span
        // style="float:right">12</span>\nx', and the newline later becomes <br>.
        txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/<right>(.*?)(\\r?\\n|$)/g"), "<span style=\"float:right\">$1</span>\n");
        // Shorthand markers become character entities before SanitizeTags runs on the text.
        txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/<smile>/g"), "&#9786;");
        txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/<ball>/g"), "&#9679;");
        txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/<heart>/g"), "&hearts;");
        txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/<spade>/g"), "&spades;");
        txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/<club>/g"), "&clubs;");
        txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/<diamond>/g"), "&diams;");
        txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/<sun>/g"), "&#9788;");
        txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/<line>/g"), "&#8212;");
        txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/<leftarrow>/g"), "&#8592;");
        txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/<rightarrow>/g"), "&#8594;");
        txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/<dbllfarrow>/g"), "&#8656;");
        txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/<dblrtarrow>/g"), "&#8658;");
        txt = Sytenex.Classes.Strings.SanitizeTags(txt);
        txt = ThemeBase.ParseEditToAnchors(txt);
	    // Carriage returns are removed first, so a CRLF ending produces a single <br>.
	    txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/\\r/g"), ""); // Always present
	    txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/\\n/g"), "<br>");
	    // Two passes over runs of spaces: the first turns each pair into "&nbsp; ", and the second
	    // catches pairs left behind, e.g. "a    b" keeps a breakable space between each &nbsp.
	    txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/  /g"), "&nbsp; ");   // Preserve space to wrap
	    // Three spaces show the need for this pass: "a   b" becomes "a&nbsp;  b" after the first
	    // pass and "a&nbsp; &nbsp;b" after this one.
	    txt = txt.ReplaceRegex((RegularExpression)Script.Literal("/  /g"), " &nbsp;");
        return txt.Trim();
    }

    public static string GetFValueString()
    {
        // The value is turned into a string, so a checkbox gives "true" or "false".
        return jQuery.Current.Plugin<Jewl>().GetFValue().ToString();
    }

    public static string GetFEditString()
    {
        // Special case, since there is a difference between display html and underlying edit txt, for now.
        var edit = jQuery.Current.GetValue();
        var raw = jQuery.Current.Plugin<Jewl>().GetFValue().ToString();
        // GetFValue trims trailing spaces, so one is put back when the raw edit value matches
        // Rx.HasEndSpace.
        if (Rx.HasEndSpace.Test(edit)) raw += " "; // Convert always exposes a word break, which matches end space
        return raw;
    }

    public static jQueryObject ReFocus()
    {
        // The set is held in a local so the delayed callback focuses these same elements.
        var ths = jQuery.Current;
        Window.SetTimeout(() => ths.Focus(), 1);    // Need a little delay for browser
        return jQuery.Current;
    }

    public static jQueryObject SwallowAllMouseEvents()
    {
        // Every handler uses the ".swallowed" namespace, so all of them can be unbound together.
        return jQuery.Current
	        .Bind("click.swallowed", e => {Sytenex.Classes.DomElement.CancelEvent(e);})
	        .Bind("dblclick.swallowed", e => {Sytenex.Classes.DomElement.CancelEvent(e);})
	        .Bind("mousedown.swallowed", e => {Sytenex.Classes.DomElement.CancelEvent(e);})
	        .Bind("mouseup.swallowed", e => {Sytenex.Classes.DomElement.CancelEvent(e);})
	        .Bind("mouseover.swallowed", e => {Sytenex.Classes.DomElement.CancelEvent(e);})
	        .Bind("mouseenter.swallowed", e => {Sytenex.Classes.DomElement.CancelEvent(e);})
	        .Bind("mouseleave.swallowed", e => {Sytenex.Classes.DomElement.CancelEvent(e);});
    }

    public static jQueryObject SwallowClick(jQueryEventHandler fn)
	{
		// Click runs fn, while mousedown, dblclick and mouseup are cancelled.
		return jQuery.Current.Click(fn)
			.MouseDown(Sytenex.Classes.DomElement.CancelEvent)
			.DoubleClick(Sytenex.Classes.DomElement.CancelEvent)
			.MouseUp(Sytenex.Classes.DomElement.CancelEvent);
	}

	public static jQueryObject VertHtml()
    {
        // Round trip through a detached <p>: the browser re-parses the encoded HTML, and its
        // normalized HTML is decoded back into the control as edit text.
        string txt = jQuery.Current.Plugin<Jewl>().GetFValueString();
        var el = jQuery.FromHtml("<p/>").Html(txt);
        return jQuery.Current.Plugin<Jewl>().FValueString(el.GetHtml());
    }

    public static jQueryObject FitIntoWindow()
    {
        int scrollTop = jQuery.FromObject(Window.Document).GetScrollTop();
		int scrollLeft = jQuery.FromObject(Window.Document).GetScrollLeft();
		int top = jQuery.Current.GetOffset().Top;
		int left = jQuery.Current.GetOffset().Left;
		// Clamps the element into the visible part of the page. With scrollTop 100, window height
		// 800, outer height 200 and offset top 750, top becomes min(max(750,100), 700) = 700. The
		// minimum is applied last, so an element taller than the window ends above the scrolled
		// top.
		top = Math.Max(top, scrollTop);
		left = Math.Max(left, scrollLeft);
		top = Math.Min(top, scrollTop + jQuery.FromObject(Window.Self).GetInnerHeight() - jQuery.Current.GetOuterHeight());
		left = Math.Min(left, scrollLeft + jQuery.FromObject(Window.Self).GetInnerWidth() - jQuery.Current.GetOuterWidth());
		jQuery.Current.CSS("top", top + "px");
		return jQuery.Current.CSS("left", left + "px");
    }

    public static jQueryObject CloneToBody(jQueryObject element)
    {
		var ths = jQuery.Current;
		// A new wrapper div is placed in the body at the offset of element, and this set is moved
		// into it.
		var el = jQuery.FromHtml("<div class='GigMu MenuZee'/>")
			.AppendTo(Document.Body)
			.Offset(element.GetOffset());
		
		ths.AppendTo(el)
			.Show();
		// GigMu1 marks that the mouseleave handler is already bound, so it is bound only on the
		// first call.
		if (ths.GetDataValue("GigMu1") == null)
			ths.Bind("mouseleave.Gears",e => {
				// Detach, not remove, keeps the element's data and handlers for the next clone,
				// and only the latest call's wrapper is destroyed.
				ths.Detach();
				// An optional callback stored under "GearsOff" runs after the element is detached.
				var fn = (Action)ths.GetDataValue("GearsOff");
				if(fn != null) fn();
				((jQueryObject)ths.GetDataValue("GigMu2")).Remove();
			});

		ths.Data("GigMu1", ths);
		// GigMu2 is overwritten on each call, and the handler reads it when it fires.
		ths.Data("GigMu2", el);
		return ths;
    }

    public static Dictionary GetSelection()
    {
        var element = jQuery.Current[0];
        int start = 0, end = 0;
        // Uses the standard selectionStart and selectionEnd when the browser has them. Otherwise
        // it falls back to document.selection ranges, and both offsets stay 0 if neither yields a
        // selection inside this element.
        if ((bool)Script.Literal("typeof {0}.selectionStart == 'number'", element)
        && (bool)Script.Literal("typeof {0}.selectionEnd == 'number'", element))
        {
            start = (int)Script.Literal("{0}.selectionStart", element);
            end = (int)Script.Literal("{0}.selectionEnd", element);
        }
        else
        {
            var range = (int)Script.Literal("document.selection.createRange()");
            if (range != 0 && (bool)Script.Literal("{0}.parentElement() == {1}", range, element))
            {
                var len = (int)Script.Literal("{0}.value.length", element);
                var normalizedValue = (string)Script.Literal("{0}.value.replace(/\\r\\n/g, '\\n')", element);
                var textInputRange = (int)Script.Literal("{0}.createTextRange()", element);
                Script.Literal("{0}.moveToBookmark({1}.getBookmark())", textInputRange, range);
                var endRange = (int)Script.Literal("{0}.createTextRange()", element);
                Script.Literal("{0}.collapse(false)", endRange);

                // When the selection starts at or after the end of the field, both offsets are the
                // value length.
                if ((int)Script.Literal("{0}.compareEndPoints('StartToEnd', {1})", textInputRange, endRange) > -1)
                    start = end = len;
                else
                {
                    // Moving the start back by len returns minus the number of characters moved,
                    // and a CRLF line break counts as one character.
                    start = (int)Script.Literal("-{0}.moveStart('character', -{1})", textInputRange, len);
                    // Adds one for each line break before start, so the offset matches the value,
                    // where CRLF is two characters. For example, with "ab\r\ncd" and the caret
                    // before "c", 3 becomes 4.
                    start += (int)Script.Literal("{0}.slice(0, {1}).split('\\n').length - 1", normalizedValue, start);
                    if ((bool)Script.Literal("{0}.compareEndPoints('EndToEnd', {1}) > -1", textInputRange, endRange))
                        end = len;
                    else
                    {
                        end = (int)Script.Literal("-{0}.moveEnd('character', -{1})", textInputRange, len);
                        end += (int)Script.Literal("{0}.slice(0, {1}).split('\\n').length - 1", normalizedValue, end);
                    }

                }
            }
        }
        return new Dictionary("start", start, "end", end);
    }

    public static Dictionary CloneEditCSS()
    {
        var el = jQuery.Current;
        var pos = el.GetOffset();
        // A CSS map for a transparent, absolutely placed overlay that covers the element exactly,
        // with the same font, padding and borders and with overflow hidden.
        return new Dictionary(
					"position", "absolute",
					"margin", 0,
					"top", pos.Top,
					"left", pos.Left,
					"width", el.GetInnerWidth(),
					"height", el.GetInnerHeight(),
					"background", "transparent",
					"font-family", el.GetCSS("font-family"),
					"font-size", el.GetCSS("font-size"),
					"font-weight", el.GetCSS("font-weight"),
					"line-height", el.GetCSS("line-height"),
					"text-decoration", el.GetCSS("text-decoration"),
					"text-align", el.GetCSS("text-align"),
					"padding-top", el.GetCSS("padding-top"),
					"padding-left", el.GetCSS("padding-left"),
					"padding-right", el.GetCSS("padding-right"),
					"padding-bottom", el.GetCSS("padding-bottom"),
					"border-top-width", el.GetCSS("border-top-width"),
					"border-left-width", el.GetCSS("border-left-width"),
					"border-right-width", el.GetCSS("border-right-width"),
					"border-bottom-width", el.GetCSS("border-bottom-width"),
					"border-top-style", el.GetCSS("border-top-style"),
					"border-left-style", el.GetCSS("border-left-style"),
					"border-right-style", el.GetCSS("border-right-style"),
					"border-bottom-style", el.GetCSS("border-bottom-style"),
					"overflow", "hidden");
    }

    public static jQueryObject DisableLink(bool disable, string title)
    {
        // Disabling keeps the href in data and removes the attribute, and enabling restores it
        // from that data. The title is set in both cases.
        if (disable)
            jQuery.Current.Data("href", jQuery.Current.GetAttribute("href")).RemoveAttr("href");
        else
            jQuery.Current.Attribute("href", (string)jQuery.Current.GetDataValue("href"));
        return jQuery.Current.Attribute("title", title);
    }

    public static jQueryObject FadeInW(int ms, Action fn)
    {
        // SvCnt goes up before the fade and down after fn has run in the completion callback, so
        // it counts the fades still running.
        FileBlobBase.SvCnt++;
        return jQuery.Current.FadeIn(ms, () => {
            if(fn != null) fn();
            FileBlobBase.SvCnt--;
        });
    }

    public static jQueryObject FadeOutW(int ms, Action fn)
    {
        FileBlobBase.SvCnt++;
        return jQuery.Current.FadeOut(ms, () => {
            if(fn != null) fn();
            FileBlobBase.SvCnt--;
        });
    }

    public static jQueryObject Info(string msg)
    {
        // Passes this method's own arguments object, so Inform.Event reads the name of this
        // function.
        Inform.Event(Script.Literal("arguments"), msg);
        return jQuery.Current;
    }

    public static jQueryObject CopyRadius(Dictionary<string, string> css, int xtra, string units)
    {
    	units = units?? ThemeBase.StdUnits;
        // A missing border-radius counts as 0, and units falls back to ThemeBase.StdUnits. A
        // radius of 5 with xtra 2 sets 7 plus the units on the standard and both vendor-prefixed
        // properties.
        var rad = int.Parse(css["border-radius"]?? "0");
        var c = new Dictionary();
        c["border-radius"] = (rad + xtra) + units;
        c["-moz-border-radius"] = (rad + xtra) + units;
        c["-webkit-border-radius"] = (rad + xtra) + units;
        return jQuery.Current.CSS(c);
    }

    public static int CssInt(string prop)
    {
        return Css.Pint(jQuery.Current, prop);
    }

    public static string SelecTo()
    {
        // Steps of tag:nth-child from the element up to the nearest ancestor with an id (or up to
        // html), so jQuery(selector) finds the same element again.
        string sel = "";
        jQueryObject el = jQuery.Current;
        while (el.Length > 0 && !el.Is("html"))
        {
            string id = el.GetAttribute("id");
            if (!string.IsNullOrEmpty(id)) return "#" + id + sel;
            // Index() is zero-based among siblings, hence the +1. For example, the second li of
            // the first ul inside div#menu gives "#menu > ul:nth-child(1) > li:nth-child(2)".
            sel = " > " + el[0].TagName.ToLowerCase() + ":nth-child(" + (el.Index() + 1) + ")" + sel;
            el = el.Parent();
        }
        // Reached only when no ancestor has an id, so the path is anchored at html.
        return "html" + sel;
    }

    public static jQueryObject CarotToEnd()
    {
        // The caret goes after the last character, with nothing selected.
        int end = jQuery.Current.GetValue().Length;
        jQuery.Current[0].SetField("selectionStart", end);
        jQuery.Current[0].SetField("selectionEnd", end);
        return jQuery.Current;
    }

    public static Dictionary GetStyles()
    {
        // Every computed style of the first element by name, in the form CSS() takes.
        var styles = new Dictionary();
        object cs = Script.Literal("window.getComputedStyle({0})", jQuery.Current[0]);
        // The computed style declaration is walked by index, and each property name found maps to
        // its resolved value.
        for (int i = 0; i < (int)Script.Literal("{0}.length", cs); i++)
        {
            string name = (string)Script.Literal("{0}[{1}]", cs, i);
            styles[name] = Script.Literal("{0}.getPropertyValue({1})", cs, name);
        }
        return styles;
    }
}
