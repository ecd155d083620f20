using System;

namespace PelreLia.OSC.Types
{
	/// <summary>
	/// Time tag consisting of Seconds since January 1st, 1900, and Fraction.
	/// Any tag with the value 1 will be considered immediate.
	///
	/// See: http://www.faqs.org/rfcs/rfc1305.html for full specification.
	/// </summary>
	public struct Timetag : IOSCType
	{
		/// <summary>
		/// Tag value.
		/// </summary>
		private ulong tag;

		/// <summary>
		/// 64bit NTP Timestamp value.
		/// </summary>
		public ulong Tag { get { return this.tag; } private set { this.tag = value; } }

		/// <summary>
		/// Scheduled-time as a Date.
		/// </summary>
		public DateTime Timestamp
		{
			get => ToDateTime(this.Tag);
		    set => this.Tag = DateTimeToTimetag(value);
		}

		/// <summary>
		/// Fraction value (between 0 and 1).
		/// </summary>
		public double Fraction
		{
			get => ToFraction(this.Tag);
		    // Keeps the upper 32 seconds bits and replaces the lower 32. Example: 0.5 times
		    // 0xFFFFFFFF truncates to 0x7FFFFFFF.
		    set => this.Tag = (Tag & 0xFFFFFFFF00000000UL) | (uint) (value * 0xFFFFFFFF);
		}

		/// <summary>
		/// Is the timetag immediate.
		/// </summary>
		/// <returns>true if immediate (i.e. tag is 1), false otherwise.</returns>
		public bool Immediately
		{
			// Exactly 1, meaning zero seconds and the smallest fraction, is the reserved
			// "immediately" value.
			get { return (this.Tag == 1); }
		}

		internal Timetag(ulong value)
		{
			this.tag = value;
		}

		internal Timetag(DateTime value)
		{
			this.tag = DateTimeToTimetag(value);
		}

		/// <summary>
		/// Return a human readable string for the timetag.
		/// </summary>
		/// <returns>a string.</returns>
		public override string ToString()
		{
			return String.Format("Timetag[{0}]", this.GetTimeString());
		}

		/// <summary>
		/// Get a human readable string for the timetag.
		/// </summary>
		/// <returns>a string</returns>
		public string GetTimeString()
		{
			// F4 turns 0.5 into "0.5000", and Substring(1) drops the leading zero, so ".5000"
			// follows the whole seconds.
			return $"{this.Timestamp:yyyy-MM-dd HH:mm:ss}{this.Fraction.ToString("F4").Substring(1)}";
		}

		/// <summary>
		/// Check if the given object equals this one.
		/// </summary>
		/// <param name="obj">an object.</param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			if (obj is Timetag)
				return this.Tag == ((Timetag)obj).Tag;
			return obj is ulong && (this.Tag == (ulong)obj);
		}

		public static bool operator ==(Timetag a, Timetag b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Timetag a, Timetag b)
		{
			return !a.Equals(b);
		}

		public override int GetHashCode()
		{
			// Adds the seconds and fraction halves as uint, wrapping on overflow, then halves the
			// sum so the int cast is never negative. Example: seconds 3 and fraction 5 give 4.
			return (int) ((((uint) (Tag >> 32)) + ((uint) (Tag & 0x00000000FFFFFFFFL))) >> 1);
		}

		/// <summary>
		/// Get the bytes that represent this Immutable Timetag. 
		/// </summary>
		/// <returns></returns>
		public byte[] GetOSCBytes()
		{
			return this.Tag.GetOSCBytes();
		}

		private static DateTime ToDateTime(ulong val)
		{
			// Immediate has no fixed time and maps to the current local time.
			if (val == 1) // Immediate: this should be interpreted as about now.
				return DateTime.Now;
			// The upper 32 bits are whole seconds since the 1900 reference.
			uint seconds = (uint) (val >> 32);
			var dt = DateTime.Parse("1900-01-01 00:00:00"); // NTP reference time
			dt = dt.AddSeconds(seconds);
			double fraction = ToFraction(val);
			dt = dt.AddSeconds(fraction);
			return dt;
		}

		private static double ToFraction(ulong val)
		{
			if (val == 1) // Immediate: this should be interpreted as 0.
				return 0;
			var fraction = (uint) (val & 0x00000000FFFFFFFF);
			// Dividing by 0xFFFFFFFF maps 0xFFFFFFFF to exactly 1.0 and 0x80000000 to about 0.5.
			return ((double) fraction / 0xFFFFFFFF);
		}

		/// <summary>
		/// Returns the timetag 64bit value from the date.
		/// </summary>
		/// <param name="value">.NET ticks or DateTime value.</param>
		/// <returns>64 bit timetag.</returns>
		private static ulong DateTimeToTimetag(DateTime value)
		{
			// Whole seconds are truncated. The sub-second part comes only from Millisecond, so
			// resolution is 1 ms. Example: .250 gives 0.25 times 0xFFFFFFFF, which is 0x3FFFFFFF.
			ulong seconds = (uint) (value - DateTime.Parse("1900-01-01 00:00:00.000")).TotalSeconds;
			ulong fraction = (uint) (0xFFFFFFFF * (value.Millisecond / 1000.0));
			return (seconds << 32) + fraction;
		}

		/// <summary>
		/// Return a new immutable Timetag instance from the 64bit NTP timetag value.
		/// </summary>
		/// <param name="value">64bit timetag value.</param>
		/// <returns>Timetag message type.</returns>
		public static Timetag Of(ulong value)
		{
			return new Timetag(value);
		}

		/// <summary>
		/// Return a new immutable Timetag instance from the given DateTime instance.
		/// </summary>
		/// <param name="value">DateTime instance.</param>
		/// <returns>Timetag message type.</returns>
		public static Timetag Of(DateTime value)
		{
			return new Timetag(value);
		}

		/// <summary>
		/// Get an immutable Timetag with the value of right now.
		/// </summary>
		public static Timetag Now
		{
			// Local time, with no conversion to UTC.
			get { return new Timetag(DateTime.Now); }
		}

		/// <summary>
		/// Get an immutable Timetag with an immediate value.
		/// </summary>
		public static Timetag Immediate
		{
			get { return new Timetag(1); }
		}
	}
}
