/*
 * Gives C# code typed access to jQuery plugin methods by declaring them on an imported class bound
 * to the script name jQuery, so calls on a Jewl become calls on the jQuery object itself. A second
 * class describes the ui argument that jQuery UI drag and drop callbacks receive.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;
using jQueryApi;

/// <summary>Declare all the names jquery.jewl exports directly manipulated by C# </summary>
[Imported][ScriptName("jQuery")]
public sealed class Jewl : jQueryObject
{

    #region Alternate Signatures

	/// <summary>
	/// Alternate signatures add overloads that map to the same script method as the fuller versions
	/// below, so FadeInW(ms) calls the same function as FadeInW(ms, fn), just without the callback.
	/// </summary>
	[AlternateSignature] extern public jQueryObject FadeInW(int ms);
	[AlternateSignature] extern public jQueryObject FadeOutW(int ms);
	[AlternateSignature] extern public string SelecTo();
	/// <summary>
	/// Maps to the same script method as the three-argument CopyRadius, called without the units
	/// argument.
	/// </summary>
	[AlternateSignature] extern public jQueryObject CopyRadius(Dictionary css, int xtra);

    #endregion

	public jQueryObject EndEvent(jQueryEvent e) { return null;}
	public string GetContent() { return null;}
	public jQueryObject SetContent(string text) { return null;}
	public jQueryObject FValueString(string value) { return null;}
	public jQueryObject FValue(Object value) { return null;}
	public string GetFValueString() { return null;}
	public string GetFEditString() { return null;}
	public Object GetFValue() { return null;}
	public jQueryObject ReFocus() { return null;}
	public jQueryObject SwallowAllMouseEvents() { return null;}
	public jQueryObject VertHtml() { return null;}
	public jQueryObject FitIntoWindow() { return null;}
	public Dictionary GetSelection(){ return null;}
	public Dictionary CloneEditCSS(){ return null;}
	public jQueryObject DisableLink(Boolean disable, string title){ return null;}
	public jQueryObject FadeInW(int ms, Action fn) { return null;}
	public jQueryObject FadeOutW(int ms, Action fn) { return null;}
	/// <summary>
	/// Position returns nothing, so unlike most members here it cannot be chained.
	/// </summary>
	public void Position(Dictionary options) { return;}
	public jQueryObject Draggable(Dictionary options) { return null;}
	public jQueryObject Droppable(Dictionary options) { return null;}
	public jQueryObject Resizable(Dictionary options) { return null;}
	public jQueryObject CloneToBody(jQueryObject Element) { return null;}
	public jQueryObject RemoveFromBody() { return null;}
	public jQueryObject SwallowClick(jQueryEventHandler fn) { return null;}
	public string SelecTo(Dictionary options) { return null; }
	public jQueryObject SetSelection(int start, int end) { return null; }
	public jQueryObject CarotToEnd() { return null; }
	public Dictionary GetStyles() { return null; }

	public jQueryObject Info(string msg) { return null; }
	public jQueryObject CopyRadius(Dictionary css, int xtra, string units) { return null; }
	/// <summary>
	/// CssInt returns a number rather than a jQueryObject, so it ends a call chain.
	/// </summary>
	public int CssInt(string prop) { return 0; }

}
/// <summary>Shape of object ui in jq events</summary>
public sealed class jQueryUiObject
{
    /// <summary>
    /// Lowercase names match the properties on the ui object that jQuery UI passes to callbacks.
    /// </summary>
    public jQueryObject draggable;
    public jQueryObject helper;
    public jQueryPosition position;
    public jQueryPosition offset;
    public jQueryEvent e;
}
