/*
 * ZLibCompressionProvider writes the zlib format (RFC 1950) that device and server exchange,
 * restores what it compressed, and reports failures as CompressionException.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace FenriNor.Data.Tests
{
    /// <summary>
    /// Checks that Compress produces a zlib stream by taking it apart by hand. The test checks the
    /// two header bytes, inflates the raw deflate body with DeflateStream, and compares the four
    /// trailer bytes with an Adler-32 computed locally. It then checks that Decompress restores the
    /// input and that invalid input raises CompressionException with fixed messages.
    /// </summary>
    public class ZLibCompressionProviderTests
    {
        [Fact]
        public void CompressWritesAZlibStreamThatDecompressRestores()
        {
            // The fragment is repeated 40 times so that the output is clearly smaller than the
            // input, which the size check further down relies on.
            byte[] data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("<r guid=\"1\" state=\"m\"><name><![CDATA[Desk]]></name></r>", 40)));
            ZLibCompressionProvider provider = new ZLibCompressionProvider();

            byte[] packed = provider.Compress(data);

            // Header 78 DA (deflate, best compression), the deflate data, then the Adler-32 of the input.
            Assert.Equal(new byte[] { 0x78, 0xDA }, packed.Take(2));
            // The trailer is the Adler-32 checksum of the uncompressed input, high byte first.
            Assert.Equal(Adler32(data), packed.Skip(packed.Length - 4));
            // Leaving out the first 2 bytes and the last 4 bytes hands DeflateStream only the raw
            // deflate data, which it cannot read with the zlib header and trailer attached.
            using (DeflateStream inflate = new DeflateStream(new MemoryStream(packed, 2, packed.Length - 6), CompressionMode.Decompress))
            using (MemoryStream plain = new MemoryStream())
            {
                inflate.CopyTo(plain);
                Assert.Equal(data, plain.ToArray());
            }
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, provider.Decompress(packed));
        }

        [Fact]
        public void FailuresAreRaisedAsCompressionException()
        {
            ZLibCompressionProvider provider = new ZLibCompressionProvider();

            Assert.Equal("Unable to compress data.", Assert.Throws<CompressionException>(() => provider.Compress(null)).Message);
            Assert.Equal("Unable to decompress data.", Assert.Throws<CompressionException>(() => provider.Decompress(null)).Message);
            // Input that is not in zlib format also fails with CompressionException.
            Assert.Throws<CompressionException>(() => provider.Decompress(Encoding.ASCII.GetBytes("not zlib data")));
        }

        /// <summary>
        /// Adler-32 keeps a, starting at 1, and b, starting at 0, both modulo 65521, and returns b
        /// then a, high bytes first. For the single byte 0x01, a becomes 2 and b becomes 2, giving
        /// 00 02 00 02. Both sums stay below 65521 before each step, so they cannot overflow a
        /// uint.
        /// </summary>
        private static byte[] Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (byte value in data)
            {
                a = (a + value) % 65521;
                b = (b + a) % 65521;
            }
            return new[] { (byte)(b >> 8), (byte)b, (byte)(a >> 8), (byte)a };
        }
    }
}
