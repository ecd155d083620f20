namespace PelreLia.LxProtocols.ArtNet
{
    /// <summary>
    /// A shared Art-Net socket on one interface, as handed out by ArtNetManager.GetSocket.
    /// </summary>
    interface IArtNetSocket
    {
        void Release();

        void SendTimeCode(byte streamId, LTC.Timecode timecode, int frameRate);
    }
}
