/*
 * Client-to-server packet that carries an action identifier and its argument array. WriteData and
 * ReadData handle them in the same order, and the parameterless constructor leaves empty strings
 * and null arguments for ReadData to fill in.
 */
namespace PelreLia.App.Net.Packets {
#pragma warning disable IDE1006
	[PacketId('A')]
	internal class ClientActionPacket : ClientToServerPacket {
#pragma warning restore IDE1006
		#region ClientActionPacket members

		public string ActionId { get; private set; }

		public object[] ActionArgs { get; private set; }

		#endregion

		#region Construction

		public ClientActionPacket() : this("", "", "", "", null) {
		}

		public ClientActionPacket(string hostName, string serverName, string sessionId, string actionId, object[] actionArgs) :
			base(hostName, serverName, sessionId) {
			ActionId = actionId;
			ActionArgs = actionArgs;
		}

		#endregion

		#region I/O

		protected override void WriteData(PacketOutputStream stream) {
			stream.WriteString(ActionId);
			stream.WriteArgs(ActionArgs);
		}

		protected override void ReadData(PacketInputStream stream) {
			ActionId = stream.ReadString();
			ActionArgs = stream.ReadArgs();
		}

		#endregion
	}
}
