namespace PelreLia.App.Net {
    /// <summary>
    /// V2__0 is Packet.PROTOCOL_VERSION.
    /// </summary>
    public enum ProtocolVersion : byte {
        Unknown = 0,
        V2__0 = 2
    }
}
