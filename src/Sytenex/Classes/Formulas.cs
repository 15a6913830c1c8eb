/*
 * Small numeric helpers: unique id strings, random integers, a position-weighted string hash,
 * decimal rounding and the distance between two latitude/longitude points. NewId is the only
 * member with state, a counter shared by every caller.
 */
using System;
using System.Runtime.CompilerServices;

namespace Sytenex.Classes
{
	[IgnoreNamespace]
	public static class Formulas
	{
		static int _idCnt;
		public static string NewIdPrefix;

		public static string NewId {
			get {
				// The id is prefix or random number, 'q', epoch milliseconds, 'n', counter. The
				// counter goes 99999 to 100000, then wraps to 1. Example: prefix 'ab' at time 1000
				// with counter 4 gives 'abq1000n5'.
				return string.Concat((NewIdPrefix ?? RandomOf(10000000).ToString()), "q", new Date().GetTime().ToString(), "n", (_idCnt = _idCnt > 99999 ? 1 : _idCnt + 1).ToString()
				);
			}
		}

		/// <summary>
		/// Gets a random positive number less than or equal to the parameter.
		/// </summary>
		public static int RandomOf(int max)
		{
			// Random() is in [0,1), so scaling by max+1 and flooring gives 0 through max
			// inclusive; RandomOf(3) yields 0, 1, 2 or 3.
			return (int)Math.Floor(Math.Random() * (max + 1));
		}

		public static int Hash(string s)
		{
			int hash = 0;
			// Each char code is weighted by its 1-based position, so 'ab' gives 97 + 98*2 = 293
			// and 'ba' gives 98 + 97*2 = 292; an empty string gives 0.
			for (var i = 0; i < s.Length; ++i)
				hash += s.CharCodeAt(i) * (i + 1);
			return (int)Math.Abs(hash);
		}

		public static double Round(double v, double sig)
		{
			// sig is the number of decimal places: Round(3.14159, 2) scales to 314.159, rounds to
			// 314, then divides back to 3.14.
			return Math.Round(v * Math.Pow(10, sig)) / Math.Pow(10, sig);
		}

		public static double Distance(double lat1, double lon1, double lat2, double lon2, string unit)
		{
			var radlat1 = (Math.PI * lat1 / 180);
			var radlat2 = (Math.PI * lat2 / 180);
			var theta = lon1 - lon2;
			var radtheta = (Math.PI * theta / 180);
			// Spherical law of cosines on the radian values gives the cosine of the central angle.
			double dist = Math.Sin(radlat1) * Math.Sin(radlat2) + Math.Cos(radlat1) * Math.Cos(radlat2) * Math.Cos(radtheta);
			// Rounding can push the cosine slightly above 1 for identical points, where Acos would
			// return NaN.
			dist = Math.Acos(Math.Min(dist, 1));
			dist = dist * 180 / Math.PI;
			// Sixty minutes per degree times 1.1515 gives statute miles; K converts to kilometres,
			// N to nautical miles, and any other unit keeps miles.
			dist = dist * 60 * 1.1515;
			if (unit == "K")
				dist *= 1.609344;
			else if (unit == "N")
				dist *= 0.8684;
			return dist;
		}

		/// <summary>
		/// Calling without a unit returns statute miles.
		/// </summary>
		[AlternateSignature]
		public extern static double Distance(double lat1, double lon1, double lat2, double lon2);
	}
}
