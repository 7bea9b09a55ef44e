/*
 * Checks BitReader and BitWriter against in-memory streams: numbers in either byte order, strings
 * read or written at a fixed length or up to a terminator, and the reversed BTF strings. Each case
 * builds its bytes in place and compares exact values or exact bytes. Test parallelization is
 * turned off for the whole assembly.
 */
using System.Extended;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dranotra.Tests
{
    public class BitStreamTests
    {
        /// <summary>
        /// Every reader starts big-endian; a case that needs little-endian sets Endian on the
        /// reader between reads.
        /// </summary>
        static BitReader Reader(params byte[] bytes)
        {
            return new BitReader(new MemoryStream(bytes), Endian.Big);
        }

        /// <summary>
        /// Returns exactly what write put into a fresh memory stream, flushed before the bytes are
        /// copied out.
        /// </summary>
        static byte[] Written(Endian endian, System.Action<BitWriter> write)
        {
            var ms = new MemoryStream();
            var bw = new BitWriter(ms, endian);
            write(bw);
            bw.Flush();
            return ms.ToArray();
        }

        [Fact]
        public void NumbersFollowTheEndian()
        {
            var br = Reader(0x12, 0x34, 0x56, 0x78, 0x12, 0x34, 0x56, 0x78, 0x3F, 0x80, 0x00, 0x00, 0xFF, 0xFE);
            Assert.Equal(0x12345678, br.ReadInt32());
            br.Endian = Endian.Little;
            // The same four bytes read after switching to little-endian come out as 0x78563412, so
            // a change of Endian applies from the next read on.
            Assert.Equal(0x78563412u, br.ReadUInt32());
            br.Endian = Endian.Big;
            // Big-endian 3F 80 00 00 is the single 1.0, and FF FE as a signed short is -2.
            Assert.Equal(1f, br.ReadSingle());
            Assert.Equal((short)-2, br.ReadInt16());

            // Big-endian puts the most significant byte first, so the long 1 is seven zeros and
            // then 1; little-endian puts the int 1 as 1 and then three zeros.
            Assert.Equal(new byte[] { 0x12, 0x34, 0, 0, 0, 0, 0, 0, 0, 1 }, Written(Endian.Big, bw => { bw.Write((short)0x1234); bw.Write(1L); }));
            Assert.Equal(new byte[] { 0x34, 0x12, 1, 0, 0, 0 }, Written(Endian.Little, bw => { bw.Write((ushort)0x1234); bw.Write(1); }));
            Assert.Equal(new byte[] { 0x40, 0, 0, 0, 0, 0, 0, 0 }, Written(Endian.Big, bw => bw.Write(2.0)));
        }

        [Fact]
        public void StringsHaveFixedLengthsOrTerminators()
        {
            var br = Reader(Encoding.ASCII.GetBytes("abc\0def\0ghij"));
            // A fixed-length read keeps the zero inside "abc\0d"; ReadCString then stops at the
            // next zero and consumes it, leaving "ghij" for the 2-byte C string.
            Assert.Equal("abc\0d", br.ReadString(5));
            Assert.Equal("ef", br.ReadCString());
            Assert.Equal("gh", br.ReadCString(2));
            // Past the end only the bytes left are read.
            Assert.Equal("ij", br.ReadString(10));
            Assert.Equal(string.Empty, br.ReadString(0));

            br = Reader(Encoding.ASCII.GetBytes("ab\0\0cd"));
            // A fixed-length C string consumes its whole block.
            Assert.Equal("ab", br.ReadCString(4));
            Assert.Equal("cd", br.ReadString());

            // A two-byte encoding is cut at its terminator character, not at a zero byte.
            br = Reader(Encoding.Unicode.GetBytes("Hi!\0zz"));
            Assert.Equal("Hi!", br.ReadCString(12, Encoding.Unicode));
            // All 12 requested bytes are consumed, including "zz" after the terminator.
            Assert.Equal(12, br.BaseStream.Position);

            // Fixed-length writes pad with zeros or cut: "ab" in 4 becomes "ab\0\0", "xyz" in 2
            // becomes "xy"; byte arrays behave the same.
            Assert.Equal(Encoding.ASCII.GetBytes("ab\0\0xy"), Written(Endian.Big, bw => { bw.Write("ab", 4); bw.Write("xyz", 2); }));
            Assert.Equal(new byte[] { 1, 2, 0, 9 }, Written(Endian.Big, bw => { bw.Write(new byte[] { 1, 2 }, 3); bw.Write(new byte[] { 9, 9 }, 1); }));
        }

        [Fact]
        public void BtfStringsAreReversed()
        {
            var br = Reader(Encoding.ASCII.GetBytes("cba\0fed"));
            // BTF text is stored reversed: "cba" up to its zero reads as "abc", and the next fixed
            // 3 bytes "fed" read as "def".
            Assert.Equal("abc", br.ReadBTFCString());
            Assert.Equal("def", br.ReadBTFString(3));

            br = Reader(Encoding.ASCII.GetBytes("ba\0\0"));
            Assert.Equal("ab", br.ReadBTFCString(4));
            br.BaseStream.Position = 0;
            // Asking for 5 chars with only 4 bytes left gives 4, reversed, so the zeros come
            // first.
            Assert.Equal(new[] { '\0', '\0', 'a', 'b' }, br.ReadBTFChars(5));

            // The text is reversed before it is cut: "xyz" in 2 becomes "zy", not "yx".
            Assert.Equal(Encoding.ASCII.GetBytes("cba\0zy"), Written(Endian.Big, bw => { bw.WriteBTFString("abc", 4); bw.WriteBTFString("xyz", 2); }));
        }
    }
}
