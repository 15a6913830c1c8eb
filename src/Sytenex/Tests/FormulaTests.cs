/*
 * Checks only that Formulas.NewId yields a string of at least 10 characters; the id format itself
 * is not inspected.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Testing;
using Sytenex.Classes;

namespace Sytenex.Tests
{
	[SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Tests don't have internal consumers. They're only compiled into .test.js scripts.")]
	internal sealed class FormulaTests : TestClass
	{
		public void TestFormulas()
		{
			// NewId
			var s = Formulas.NewId;
			Assert.IsTrue(Type.GetScriptType(s) == "string", "NewId["+s+"] is a string");
			Assert.IsTrue(s.Length >= 10, "NewId["+s+"] length >= 10");
		}
	}
}
