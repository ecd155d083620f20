namespace PelreLia.LxProtocols.ArtNet
{
    /// <summary>
    /// Timecode type byte of an ArtTimeCode packet; the values are the ones sent on the wire.
    /// </summary>
    public enum ArtTimeCodeType : byte
    {
        Film = 0,
        EBU = 1,
        DF = 2,
        SMPTE = 3
    }
}
