/*
 * Passes an object to a global Test.addInstance function, but only while TheTest is non-null;
 * otherwise the call does nothing.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Serialization;
using Sytenex.Classes;

namespace Sytenex.Classes
{
	[IgnoreNamespace]
	public static class TestInstance
	{
		public static object TheTest;

		public static void AddInstance(object cls)
		{
			if (TheTest != null) {
				// The literal reads the global by name at run time; the assert reports a missing
				// function in debug builds, and the null check skips the call.
				var aI = (Action<object>)Script.Literal("Test.addInstance");
				Debug.Assert(aI != null, "Test.addInstance != null");
				if (aI != null)
					aI(cls);
			}
		}
	}
}
