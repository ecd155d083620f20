/*
 * Carries one chunk of a file along with the file name, hash, write time, Length and chunk index.
 * WriteData adds a checksum and byte count before the data, and ReadData uses them to set Valid,
 * which FileTransferManager checks before using the packet.
 */
using System;
using PelreLia.Util;

namespace PelreLia.App.Net.Packets {
#pragma warning disable IDE1006
	[PacketId('T')]
	internal class FileTransferPacket : Packet {
#pragma warning restore IDE1006

		public string File { get; private set; }
		public string Hash { get; private set; }
		public DateTime LastWriteTimeUtc { get; private set; }
		public int Length { get; private set; }
		public int Chunk { get; private set; }
		public byte[] Data { get; private set; }
		/// <summary>
		/// Whether this packet is valid to read from
		/// </summary>
		public bool Valid { get; private set; } 

		public FileTransferPacket() : this("", null, null, DateTime.MinValue, -1, 0, new byte[0]) {
			// Valid is set false after the main constructor set it true, so only ReadData can make
			// a deserialized packet valid.
			Valid = false;
		}

		public FileTransferPacket(string hostName, string file, string hash, DateTime lastWriteTimeUtc, int length, int chunk, byte[] data) : base(hostName) {
			File = file ?? "";
			Hash = hash ?? "0000000000000000000000000000000000000000";
			LastWriteTimeUtc = lastWriteTimeUtc;
			Length = length;
			Chunk = chunk;
			Data = data;
			Valid = true;
		}
		protected override void WriteData(PacketOutputStream stream) {
			stream.WriteString(File);
			stream.WriteString(Hash);
			stream.WriteDateTime(LastWriteTimeUtc);
			stream.WriteInt(Length);
			stream.WriteInt(Chunk);
			stream.WriteInt(Data.CheckSum());
			stream.WriteInt(Data.Length);
			stream.Write(Data, 0, Data.Length);
		}

		protected override void ReadData(PacketInputStream stream) {
			// Valid is cleared first, so a read that throws partway leaves the packet invalid.
			Valid = false;
			File = stream.ReadString();
			Hash = stream.ReadString();
			LastWriteTimeUtc = stream.ReadDateTime();
			Length = stream.ReadInt();
			Chunk = stream.ReadInt();
			int csum = stream.ReadInt();
			int size = stream.ReadInt();
			// A negative size, or one larger than the bytes left, yields an empty buffer; read is
			// then 0, which differs from size, so Valid becomes false. For size 100 with 40 bytes
			// left, Data is empty and the packet is rejected.
			Data = new byte[size < 0 || size > stream.Length - stream.Position ? 0 : size];
			int read = stream.Read(Data, 0, Data.Length);
			Valid = read == size && csum == Data.CheckSum();
		}
	}
}
