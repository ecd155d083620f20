/*
 * Types that write themselves to a packet stream and read themselves back from one.
 */
namespace PelreLia.App.Net {
    internal interface IStreamSerialisable {
        void WriteToStream(PacketOutputStream output);
        void ReadFromStream(PacketInputStream input);
    }
}
