using System;
using jQueryApi;

namespace Sytenex.Classes
{
    //ControlEventDelegate, a function called by control events
    public delegate void ControlEventDelegate(jQueryEvent e, string postName);

    //BoolAction - function called in a await for the magic delegate action
	public delegate bool BoolAction();
    //ActionB - when a Button object is delegated to Await
	public delegate bool ActionB(object value);
    //ActionO - when an object is delegated to Await, and isn't proven BoolAction or ActionB, it's considered an ActionO
	public delegate object ActionO(object value);
    //EasingDelegate - in case there are future easings
	public delegate double EasingDelegate(int t, int millisecondsSince, int startValue, int endValue, int totalDuration);
    //KeyAction - ControlEdit and SwallowClick keydelegate target
    public delegate void KeyAction(jQueryEvent e);
}
