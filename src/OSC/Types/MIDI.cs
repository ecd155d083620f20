using System;

namespace PelreLia.OSC.Types
{
	/// <summary>
	/// OSC 'm' type is for MIDI packets.
	/// </summary>
	public struct MIDI : IOSCType
	{
		private readonly byte port;
		private readonly byte status;
		private readonly byte data1;
		private readonly byte data2;

		/// <summary>
		/// The port ID for the MIDI packet.
		/// </summary>
		public byte Port { get { return this.port; } }
		/// <summary>
		/// The Status (i.e. Opcode) for the MIDI packet.
		/// </summary>
		public byte Status { get { return this.status; } }
		/// <summary>
		/// The MIDI packet's first data byte.
		/// </summary>
		public byte Data1 { get { return this.data1; } }
		/// <summary>
		/// The MIDI packet's second data byte.
		/// </summary>
		public byte Data2 { get { return this.data2; } }

		/// <summary>
		/// Reads exactly the first four bytes; a shorter array throws IndexOutOfRangeException.
		/// </summary>
		internal MIDI(byte[] payload)
		{
			this.port = payload[0];
			this.status = payload[1];
			this.data1 = payload[2];
			this.data2 = payload[3];
		}

		internal MIDI(byte port, byte status, byte data1, byte data2)
		{
			this.port = port;
			this.status = status;
			this.data1 = data1;
			this.data2 = data2;
		}

		/// <summary>
		/// Return a human readable string of the MIDI packet.
		/// </summary>
		/// <returns>a string.</returns>
		public override string ToString()
		{
			return $"Midi[Port=0x{this.port},Status=0x{this.status},Data=[0x{this.data1},0x{this.data2}]]";
		}

		public override bool Equals(object obj)
		{
			if (obj is MIDI)
			{
				var m = (MIDI)obj;
				return (this.port == m.port && this.status == m.status
					 && this.data1 == m.data1 && this.data2 == m.data2);
			}
			// A byte array is equal when its first four bytes match port, status, data1 and data2
			// in that order.
			if (obj != null && obj.GetType() == typeof(byte[]))
			{
				return this.Equals(new MIDI((byte[])obj));
			}
			return false;
		}

		public static bool operator ==(MIDI a, MIDI b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(MIDI a, MIDI b)
		{
			return !a.Equals(b);
		}

		public override int GetHashCode()
		{
			// Packs the four bytes into one int, so different values never share a hash. Example:
			// port 1, status 0x90, data 60 and 100 give 0x01903C64.
			return (this.port << 24) + (this.status << 16) + (this.data1 << 8) + this.data2;
		}

		/// <summary>
		/// Return this as an OSC byte array.
		/// </summary>
		/// <returns></returns>
		public byte[] GetOSCBytes()
		{
			// The same byte order the array constructor reads, so Of(GetOSCBytes()) returns an
			// equal value.
			return new[] {this.Port, this.Status, this.Data1, this.Data2};
		}

		/// <summary>
		/// Return a new MIDI instance from the given OSC bytes.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The <paramref name="payload"/> byte array DOES NOT include the beginning comma (<code>,</code>)
		/// of the OSC typetag nor the 4 bytes that represent the typetag itself (i.e.<code>,m</code>). It
		/// must only contain the bytes of the MIDI itself.
		/// </para>
		/// </remarks>
		/// <param name="payload">Byte array of the MIDI data.</param>
		/// <returns>MIDI type instance.</returns>
		public static MIDI Of(byte[] payload)
		{
			return new MIDI(payload);
		}

		/// <summary>
		/// Create a new <see cref="MIDI"/> instance from the given raw values.
		/// </summary>
		/// <param name="port">MIDI Port ID</param>
		/// <param name="status">MIDI Status (i.e. Opcode)</param>
		/// <param name="data1">MIDI first data byte</param>
		/// <param name="data2">MIDI second data byte</param>
		/// <returns>MIDI type instance.</returns>
		public static MIDI Of(byte port, byte status, byte data1, byte data2)
		{
			return new MIDI(port, status, data1, data2);
		}
	}
}
