/*
 * Extension helpers for uint arrays and numeric ranges: summing, zeroing, inclusive
 * between-checks, and clamping for several numeric types.
 */
using System;
using System.Linq;

namespace PelreLia.App
{
	internal static class MathExtensions
	{
		/// <summary>Sums array values.</summary>
		public static uint Sum(this uint[] array)
		{
			// Addition is unchecked by default, so a sum past uint.MaxValue wraps around instead
			// of throwing.
			return array.Aggregate((uint) 0, (current, t) => current + t);
		}

		/// <summary>Sets the value of all array elements to zero.</summary>
		public static void Zero(this uint[] array)
		{
			for (var i = 0; i < array.Length; i++) array[i] = 0;
		}

		/// <summary>Checks whether the specified value lies in between of A and B.</summary>
		public static bool IsBetween(this int value, int a, int b)
		{
			// Inclusive at both ends and independent of argument order, so 5.IsBetween(10, 1) is
			// true.
			return value >= Math.Min(a, b) && value <= Math.Max(a, b);
		}

		public static float Clamp(this float f, float min, float max)
		{
			// If f is NaN, Math.Max and Math.Min both return NaN, so NaN passes through unclamped.
			return Math.Min(Math.Max(f, min), max);
		}

		public static float ClampRounded(this float f, float min, float max)
		{
			// Math.Round rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
			return (float) Math.Round(Math.Min(Math.Max(f, min), max));
		}

		public static int Clamp(this float f, int min, int max)
		{
			// The cast truncates toward zero after clamping, so 3.9f with a range of 0 to 10 gives
			// 3.
			return (int) Math.Min(Math.Max(f, min), max);
		}

		public static int ClampRounded(this float f, int min, int max)
		{
			return (int) Math.Round(Math.Min(Math.Max(f, min), max));
		}

		public static double Clamp(this double f, double min, double max)
		{
			return Math.Min(Math.Max(f, min), max);
		}

		public static double ClampRounded(this double f, double min, double max)
		{
			return Math.Round(Math.Min(Math.Max(f, min), max));
		}

		public static int Clamp(this double f, int min, int max)
		{
			return (int) Math.Min(Math.Max(f, min), max);
		}

		public static int ClampRounded(this double f, int min, int max)
		{
			return (int) Math.Round(Math.Min(Math.Max(f, min), max));
		}

		public static short Clamp(this short u, short min, short max)
		{
			if (u > max) return max;
			return u < min ? min : u;
		}

		public static int Clamp(this int i, int min, int max)
		{
			if (i > max) return max;
			return i < min ? min : i;
		}

		public static ushort Clamp(this ushort u, ushort max)
		{
			if (u > max) return max;
			return u;
		}

		public static uint Clamp(this uint u, uint max)
		{
			if (u > max) return max;
			return u;
		}

		public static byte Clamp(this byte b, byte max)
		{
			if (b > max) return max;
			return b;
		}
	}
}
