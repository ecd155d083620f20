using System;

namespace PelreLia.OSC.Types
{
	/// <summary>
	/// Represents the OSC 'r' typetag as a immutable structure of R,G,B & A bytes.
	/// </summary>
	public struct RGBA : IOSCType
	{
		private readonly byte r;
		private readonly byte g;
		private readonly byte b;
		private readonly byte a;

		/// <summary>
		/// Red color component byte.
		/// </summary>
		public byte R { get { return this.r; } }
		/// <summary>
		/// Green color component byte.
		/// </summary>
		public byte G { get { return this.g; } }
		/// <summary>
		/// Blue color component byte.
		/// </summary>
		public byte B { get { return this.b; } }
		/// <summary>
		/// Alpha channel byte (where 255 represents opaque and 0 represents transparency).
		/// </summary>
		public byte A { get { return this.a; } }

		/// <summary>
		/// Needs at least four elements; any beyond the fourth are ignored.
		/// </summary>
		private RGBA(byte[] rgba) : this(rgba[0], rgba[1], rgba[2], rgba[3]) { }

		private RGBA(byte red, byte green, byte blue, byte alpha)
		{
			this.r = red;
			this.g = green;
			this.b = blue;
			this.a = alpha;
		}

		/// <summary>
		/// Human readable string representation of the RGBA.
		/// </summary>
		/// <returns>a string.</returns>
		public override string ToString()
		{
			return $"RGBA[{this.r},{this.g},{this.b},{this.a}]";
		}

		/// <summary>
		/// Return if the given object is equal to this one or not.
		/// </summary>
		/// <param name="obj">an object.</param>
		/// <returns>Whether they are equal or not.</returns>
		public override bool Equals(object obj)
		{
			if (obj is RGBA)
			{
				var o = (RGBA) obj;
				return (this.r == o.r && this.g == o.g
				        && this.b == o.b && this.a == o.a);
			}
			// A byte array is equal when its first four elements match r, g, b and a in that
			// order.
			if (obj != null && obj.GetType() == typeof (byte[]))
			{
				var rgba = (byte[]) obj;
				return (this.r == rgba[0] && this.g == rgba[1]
				        && this.b == rgba[2] && this.a == rgba[3]);
			}
			return false;
		}

		public static bool operator ==(RGBA a, RGBA b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(RGBA a, RGBA b)
		{
			return !a.Equals(b);
		}

		public override int GetHashCode()
		{
			// Packs the components into one int, unique per colour. Example: (255, 128, 0, 255)
			// gives 0xFF8000FF, which is negative as an int.
			return (this.r << 24) + (this.g << 16) + (this.b << 8) + this.a;
		}

		/// <summary>
		/// Return this as an OSC byte array.
		/// </summary>
		/// <returns></returns>
		public byte[] GetOSCBytes()
		{
			// Same order as the array constructor, so Of(GetOSCBytes()) returns an equal value.
			return new[] { this.r, this.g, this.b, this.a };
		}

		/// <summary>
		/// Return an RGBA instance from the given values.
		/// </summary>
		/// <param name="rgba">4-Element Array consisting of Red, Green, Blue, & Alpha</param>
		/// <returns>RGBA Type Instance</returns>
		public static RGBA Of(byte[] rgba)
		{
			return new RGBA(rgba);
		}

		/// <summary>
		/// Return an <see cref="RGBA"/> instance from the given values. (Alpha defaulted to 255)
		/// </summary>
		/// <param name="red">Red implicit color value</param>
		/// <param name="green">Green implicit color value</param>
		/// <param name="blue">Blue implicit color value</param>
		/// <returns>RGBA Type Instance</returns>
		public static RGBA Of(byte red, byte green, byte blue)
		{
			// 255 makes the colour opaque.
			return new RGBA(red, green, blue, 255);
		}

		/// <summary>
		/// Return an <see cref="RGBA"/> instance from the given values.
		/// </summary>
		/// <param name="red">Red implicit color value</param>
		/// <param name="green">Green implicit color value</param>
		/// <param name="blue">Blue implicit color value</param>
		/// <param name="alpha">Alpha channel value</param>
		/// <returns>RGBA Type Instance</returns>
		public static RGBA Of(byte red, byte green, byte blue, byte alpha)
		{
			return new RGBA(red, green, blue, alpha);
		}
	}
}
