/*
 * Server-to-client counterpart of ClientActionPacket: an action identifier and argument array
 * addressed to a client, written and read in the same order. The parameterless constructor starts
 * with empty strings and null arguments.
 */
namespace PelreLia.App.Net.Packets {
#pragma warning disable IDE1006
	[PacketId('E')]
	internal class ServerActionPacket : ServerToClientPacket {
#pragma warning restore IDE1006
		#region ServerActionPacket members

		public string ActionId { get; private set; }

		public object[] ActionArgs { get; private set; }

		#endregion

		#region Construction

		public ServerActionPacket() : this("", "", "", "", null) {
		}

		public ServerActionPacket(string hostName, string clientName, string sessionId, string actionId, object[] actionArgs) :
			base(hostName, clientName, sessionId) {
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
