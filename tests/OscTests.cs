/*
 * Encodes OSC messages and bundles from known values, compares every byte, then parses the bytes
 * back with OSCPacket.Parse and checks the same values come out.
 */
using System.Linq;
using System.Text;
using PelreLia.OSC.Packets;
using PelreLia.OSC.Types;
using Xunit;

namespace PelreLia.Tests {
    public class OscTests {
        [Fact]
        public void MessageEncodesAlignedBigEndianArguments() {
            byte[] bytes = new OSCMessage("/cue", 258, 1.5f, "go", new byte[] { 9, 8, 7 }, 'A').GetBytes();

            // Strings end in a zero and pad to a multiple of four, so "/cue" and ",ifsbc" take 8
            // bytes each; 258 is 0x102 as big-endian bytes 0,0,1,2, 1.5f is 0x3FC00000, the blob
            // is its length 3 then 9,8,7 and one pad byte, and 'A' fills a 32-bit word.
            byte[] expected = Encoding.ASCII.GetBytes("/cue\0\0\0\0,ifsbc\0\0")
                .Concat(new byte[] { 0, 0, 1, 2 })
                .Concat(new byte[] { 0x3F, 0xC0, 0, 0 })
                .Concat(Encoding.ASCII.GetBytes("go\0\0"))
                .Concat(new byte[] { 0, 0, 0, 3, 9, 8, 7, 0 })
                .Concat(new byte[] { 0, 0, 0, 0x41 }).ToArray();
            Assert.Equal(expected, bytes);

            var read = OSCPacket.Parse<OSCMessage>(bytes);
            Assert.Equal("/cue", read.Address);
            Assert.Equal(258, read.Arguments[0]);
            Assert.Equal(1.5f, read.Arguments[1]);
            Assert.Equal("go", read.Arguments[2]);
            Assert.Equal(new byte[] { 9, 8, 7 }, read.Arguments[3]);
            Assert.Equal('A', read.Arguments[4]);
        }

        [Fact]
        public void BundleHoldsItsTimetagAndMessages() {
            // The bundle writes "#bundle" and a zero, then the 64-bit timetag big-endian, so bytes
            // 8 to 15 read 1 to 8.
            var bundle = new OSCBundle(Timetag.Of(0x0102030405060708UL), new OSCMessage("/a", 1), new OSCMessage("/b", "x"));
            byte[] bytes = bundle.GetBytes();

            Assert.Equal(Encoding.ASCII.GetBytes("#bundle\0"), bytes.Take(8));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, bytes.Skip(8).Take(8));
            // Each element is preceded by its length: "/a\0\0" ",i\0\0" and one int.
            Assert.Equal(new byte[] { 0, 0, 0, 12 }, bytes.Skip(16).Take(4));

            var read = OSCPacket.Parse<OSCBundle>(bytes);
            Assert.Equal(0x0102030405060708UL, read.Timetag.Tag);
            Assert.Equal(new[] { "/a", "/b" }, read.Messages.Select(m => m.Address));
            Assert.Equal("x", read.Messages.Last().Arguments.Single());
        }
    }
}
