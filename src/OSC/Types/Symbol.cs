using System;

namespace PelreLia.OSC.Types
{
	/// <summary>
	/// Arbitrary symbol type. The OSC Type Tag for this type is 'S'.
	/// </summary>
	public sealed class Symbol : IOSCType
	{
		/// <summary>
		/// The String symbol value.
		/// </summary>
		public string Value { get; private set; }

		internal Symbol() : this("") { }

		internal Symbol(string value)
		{
			this.Value = value;
		}

		/// <summary>
		/// Human readable representation of the symbol value. 
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return $"Symbol[\"{this.Value}\"]";
		}

		/// <summary>
		/// Compare if the this symbol is equal to the given object or not.
		/// </summary>
		/// <param name="obj">Symbol or String.</param>
		/// <returns>if it's equal or not.</returns>
		public override bool Equals(object obj)
		{
			//Symbol has to cast to Object here
			//so that the compiler knows what to compare
			if (obj as Symbol != (Object)null)
				return this.Value == ((Symbol)obj).Value;
			// A plain string with the same value compares equal here. The reverse string.Equals
			// call does not, so the relation is one-sided.
			return (obj is string && this.Value == (string)obj);
		}

		public static bool operator ==(Symbol a, Symbol b)
		{
			// The casts to Object make these null checks use reference comparison instead of
			// calling this operator again. Two nulls are equal; null and non-null are not.
			return (a == (Object)null && b == (Object)null)
				|| (a != (Object)null && a.Equals(b));
		}

		public static bool operator !=(Symbol a, Symbol b)
		{
			return (a == (Object)null && b != (Object)null)
				|| (a != (Object)null && !a.Equals(b));
		}

		public override int GetHashCode()
		{
			// The hash follows Value, so symbols that Equals calls equal hash alike.
			return this.Value.GetHashCode();
		}

		/// <summary>
		/// Return this as an OSC byte array.
		/// </summary>
		/// <returns></returns>
		public byte[] GetOSCBytes()
		{
			return this.Value.GetOSCBytes();
		}

		/// <summary>
		/// Return a new Empty Symbol instance. Useful if you need a symbol with an empty string as the 
		/// value.
		/// </summary>
		/// <returns></returns>
		public static Symbol Empty()
		{
			return new Symbol();
		}

		/// <summary>
		/// Return a new Immutable Symbol instance given the string value.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static Symbol Of(string value)
		{
			return new Symbol(value);
		}
	}
}
