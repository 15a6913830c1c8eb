/*
 * Exposes the SnapTo jQuery extension to C# through an imported class named jQuery, so each call
 * here runs the matching plugin method on a jQuery object.
 */
using System.Html;
using System.Runtime.CompilerServices;
using jQueryApi;

/// <summary>compatibility layer for SnapTo jQuery extension</summary>
[Imported][ScriptName("jQuery")]
public sealed class SnapTo : jQueryObject
{
    #region Native
    public jQueryObject SnapCollect(string filter) { return null;}
    public jQueryObject SnapDump() { return null; }
    /// <summary>
    /// These return arrays, numbers or flags instead of a jQueryObject, so each ends a call chain.
    /// </summary>
    public double[] SnapDim(double x, double y, double horz, double vert) { return null;}
    public double[] SnapPos(double x, double y, double width, double height) { return null;}
    public double SnapToTilt(double t) {return 0;}
    public double SnapToTiltW(double t, double w, double h) {return 0;}
    public double SnapToTiltH(double t, double w, double h)  {return 0;}
    public bool SnappedHorz() {return false;}
    public bool SnappedVert() {return false;}
    #endregion
}
