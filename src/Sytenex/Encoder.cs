/*
 * Thin C# wrappers over a script-side Encoder object's LZW and base64 functions. Each method emits
 * a direct call with its argument substituted into the literal.
 */
namespace Sytenex
{
	public static class Encoder
	{
		public static string LzwEncode(string s)
		{
			return (string)Script.Literal("Encoder.LzwEncode({0})", s);
		}

		public static string LzwDecode(string s)
		{
			return (string)Script.Literal("Encoder.LzwDecode({0})", s);
		}

		public static string Encode64(string s)
		{
			return (string)Script.Literal("Encoder.Encode64({0})", s);
		}

		public static string Decode64(string s)
		{
			return (string)Script.Literal("Encoder.Decode64({0})", s);
		}
	}
}
