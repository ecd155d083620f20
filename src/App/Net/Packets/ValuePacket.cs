/*
 * Sends one typed integer value such as volume. The type is written as an int before the value and
 * cast back on read without checking, so unknown numbers become unnamed ValueType values.
 */
namespace PelreLia.App.Net.Packets {
#pragma warning disable IDE1006
	[PacketId('V')]
	internal class ValuePacket : Packet {
#pragma warning restore IDE1006

		internal enum ValueType {
			None = 0,
			Volume = 1
		}

		public ValueType Type { get; private set; }

		public int Value { get; private set; }

		public ValuePacket() : this("", ValueType.None, 0) {
		}

		public ValuePacket(string hostName, ValueType key, int value) : base(hostName) {
			Type = key;
			Value = value;
		}

		/// <inheritdoc />
		protected override void WriteData(PacketOutputStream stream) {
			stream.WriteInt((int) Type);
			stream.WriteInt(Value);
		}

		/// <inheritdoc />
		protected override void ReadData(PacketInputStream stream) {
			Type = (ValueType) stream.ReadInt();
			Value = stream.ReadInt();
		}
	}
}
