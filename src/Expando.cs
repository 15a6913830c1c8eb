/*
 * Turns each matched element, which should hold dt and dd children, into a collapsible list. A
 * mark span is added to every dt, and clicking it (or the whole dt when fullSurface is set) shows
 * or hides all dd children of the nearest dl. User options are merged over defaults, then open and
 * close handlers are stored on that shared options object, each rebinding the clicked element's
 * click to the other. The click handler picks which one to run by whether the dd after the clicked
 * dt is visible, and the initial open or closed state is applied last.
 */
using System;
using System.Runtime.CompilerServices;
using jQueryApi;
using Sytenex.Classes;

/// <summary>
/// A simple plugin to turn a definition list into an expando component.
/// </summary>
[Mixin("jQuery.fn")]
public static class ExpandoPlugin
{
	public static jQueryObject Expando(ExpandoOptions customOptions)
	{
		var eMarkClass = "expandoPluginMark";
		// Default settings
		var options = new ExpandoOptions {
			side = "left",
			initiallyClosed = true,
			fullSurface = false
		};
		// Merge user defined options
		options = jQuery.ExtendObject(new ExpandoOptions(), options, customOptions);
		// Setup some defaults
		if (Script.IsNullOrUndefined(options.openMark))
			options.openMark = Constants.DownMark;
		// The closed mark points toward the text: a right arrow when the mark sits on the left, a
		// left arrow otherwise.
		if (Script.IsNullOrUndefined(options.closedMark))
			options.closedMark = options.side == "left" ? Constants.RightMark : Constants.LeftMark;
		// Do stuff for every element
		return jQuery.Current.Each((i, element) => {
			jQueryObject eMark = jQuery.FromHtml("<span/>")
				.CSS(new { color = "#008", padding = (options.side == "left") ? "0 5px 0 0" : "0 0 0 5px" })
				.AddClass(eMarkClass);
			eMark = eMark.Html(options.initiallyClosed ? options.closedMark : options.openMark);

			// Both handlers act on jQuery.This, the element they are called on, so they keep no
			// per-element state even though the options object is shared.
			options.clickOpen = delegate (jQueryEvent e) {
				// Unbinding every click handler first leaves only the opposite toggle bound; it
				// then opens every dd in the enclosing dl, not just the one after this dt.
				jQuery.This.Unbind("click").Click(options.clickClosed)
				.Closest("dl").Children("dd").Show();

				// Called on the mark span, Parent is its dt; called on a dt (fullSurface), Parent
				// is the dl, so every mark in the list is updated.
				jQuery.This.Parent().Find("."+eMarkClass).Html(options.openMark);
				// Stopping propagation and the default action keeps outer handlers, such as an
				// enclosing expando, from reacting to the same click.
				e.StopImmediatePropagation();
				e.PreventDefault();
			};

			options.clickClosed = delegate(jQueryEvent e) {
				jQuery.This.Unbind("click").Click(options.clickOpen).
				Closest("dl").Children("dd").Hide();

				jQuery.This.Parent().Find("."+eMarkClass).Html(options.closedMark);
				e.StopImmediatePropagation();
				e.PreventDefault();
			};

			if (options.side == "left") eMark = eMark.PrependTo(jQuery.This.Children("dt"));
			else eMark = eMark.AppendTo(jQuery.This.Children("dt"));

			(options.fullSurface ? eMark.Parent() : eMark).Click(delegate(jQueryEvent e) {
				// Only the dd right after the clicked dt decides the current state, but the chosen
				// handler then shows or hides all dd in the dl.
				var tDd = jQuery.This.Closest("dt").Next("dd");
				if (tDd.Is(":visible"))
					((Function)(object)options.clickClosed).Call(jQuery.Element, e);
				else
					((Function)(object)options.clickOpen).Call(jQuery.Element, e);
			}).CSS("cursor", "pointer");

			// Ready to go!
			if (options.initiallyClosed)
				jQuery.This.Children("dd").Hide();
			else
				jQuery.This.Children("dd").Show();
		});
	}
}

/// <summary>
/// Imported means no script is emitted for this type; the bodies only let C# code call Expando on a
/// jQuery object.
/// </summary>
[ImportedAttribute]
public sealed class ExpandoObject : jQueryObject
{
	public jQueryObject Expando()
	{
		return null;
	}
	public jQueryObject Expando(ExpandoOptions options)
	{
		return null;
	}
}

/// <summary>
/// Compiled as a plain script Object, so its fields are ordinary properties that jQuery.extend can
/// merge.
/// </summary>
[ScriptName("Object")]
[ImportedAttribute]
public sealed class ExpandoOptions
{
	public string side;
	public bool initiallyClosed;
	public bool fullSurface;
	public string openMark;
	public string closedMark;
	public jQueryEventHandler clickOpen;
	public jQueryEventHandler clickClosed;

	public ExpandoOptions()
	{
	}

	public ExpandoOptions(params object[] nameValuePairs)
	{
	}
}
