/*
 * Extends BinaryReader with a switchable byte order for numbers and with string reads for
 * fixed-size and zero-terminated text fields. The numeric overrides check Endian on every call, so
 * changing the property affects only later reads. Each string read has a plain form and a BTF
 * form, and the BTF form reverses the order of what it reads. Reads that take a length first cut
 * it down to the bytes left in the stream.
 */
using System;
using System.IO;
using System.Text;

namespace System.Extended
{
    public class BitReader : BinaryReader
    {
        public Endian Endian { get; set; }

        /// <summary>
        /// Opens for reading only, with ReadWrite sharing so the file can be read while another
        /// writer has it open.
        /// </summary>
        public BitReader(string fileName, Endian endian) 
            : base(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        { Endian = endian; }

        /// <summary>
        /// BinaryReader closes the given stream when this reader is closed.
        /// </summary>
        public BitReader(Stream stream, Endian endian) : base(stream)
        { Endian = endian; }

        #region chars
        public override char ReadChar()
        {
            // The byte value becomes the character code directly, so 0x41 gives 'A' and 0xE9 gives
            // 'é'; the reader's encoding is not used.
            return Convert.ToChar(ReadByte());
        }
        public override char[] ReadChars(int count)
        {
            // Counts the bytes left in the stream and shrinks the read to that count, so a read
            // near the end returns fewer chars. ASCII decoding turns bytes above 0x7F into '?'.
            int _count = (int)(BaseStream.Length - BaseStream.Position);

            if (_count < count) return Encoding.ASCII.GetChars(ReadBytes(_count));

            return Encoding.ASCII.GetChars(ReadBytes(count));
        }
        public char[] ReadBTFChars(int count)
        {
            int _count = (int)(BaseStream.Length - BaseStream.Position);
            char[] _buffer;

            if (_count < count) _buffer = Encoding.ASCII.GetChars(ReadBytes(_count));
            else _buffer = Encoding.ASCII.GetChars(ReadBytes(count));
           
            // With "abc" next in the stream, the result is c, b, a.
            Array.Reverse(_buffer);
            return _buffer;
        }
        #endregion

        #region strings
        public override string ReadString()
        {
            char c;

            StringBuilder sb = new StringBuilder();

            long baseStreamPosition = BaseStream.Position;
            long baseStreamLength = BaseStream.Length;

            // A char always lies between 0 and 0xFFFF, so only the end of the stream stops this
            // loop. Every remaining byte is read as one char, and the stream is left at its end.
            while (baseStreamPosition != baseStreamLength
                && (c = Convert.ToChar(ReadByte())) >= 0x00 && c <= 0xFFFF)
            {
                sb.Append(c);
                baseStreamPosition++;
            }

            return sb.ToString();
        }
        public string ReadBTFString()
        {
            char c;

            long baseStreamPosition = BaseStream.Position;
            long baseStream = baseStreamPosition;
            long baseStreamLength = BaseStream.Length;

            int length = 0;

            // Counts the remaining bytes the same way as ReadString(), then rewinds and reads them
            // again.
            while (baseStreamPosition != baseStreamLength
                && (c = Convert.ToChar(ReadByte())) >= 0x00 && c <= 0xFFFF)
            {
                length++;
                baseStreamPosition++;
            }

            if (length == 0 && baseStreamPosition == baseStreamLength)
                length = (int)(baseStreamLength - baseStreamPosition);

            BaseStream.Position = baseStream;
            // ASCII decoding turns bytes above 0x7F into '?', unlike the per-byte conversion in
            // ReadString().
            char[] buffer = Encoding.ASCII.GetChars(ReadBytes(length));
            Array.Reverse(buffer);

            return new string(buffer);
        }
        public string ReadString(int length)
        {
            return ReadString(length, Encoding.ASCII);
        }
        public string ReadBTFString(int length)
        {
            return ReadBTFString(length, Encoding.ASCII);
        }
        public string ReadString(int length, Encoding encoding)
        {
            // A zero or negative length reads nothing and leaves the position unchanged.
            if (!(length > 0)) return string.Empty;

            int _length = (int)(BaseStream.Length - BaseStream.Position);

            if (_length < length) return encoding.GetString(ReadBytes(_length));

            return encoding.GetString(ReadBytes(length));
        }
        public string ReadBTFString(int length, Encoding encoding)
        {
            if (!(length > 0)) return string.Empty;

            int _length = (int)(BaseStream.Length - BaseStream.Position);
            char[] _buffer;

            if (_length < length) _buffer = encoding.GetChars(ReadBytes(_length));
            else _buffer = encoding.GetChars(ReadBytes(length));

            // Characters are reversed after decoding, so each two-byte UTF-16 character stays
            // whole.
            Array.Reverse(_buffer);
            return new string(_buffer);
        }
        #endregion

        #region cstrings
        public string ReadCString()
        {
            return ReadCString('\0');
        }
        public string ReadBTFCString()
        {
            return ReadBTFCString('\0');
        }
        public string ReadCString(char terminator)
        {
            StringBuilder sb = new StringBuilder();
            char c;

            long baseStreamPosition = BaseStream.Position;
            long baseStreamLength = BaseStream.Length;

            // The terminator is consumed but not returned. With a, b, 0, c next, the result is
            // "ab" and the next read starts at c. Without a terminator, the read runs to the end
            // of the stream.
            while (baseStreamPosition != baseStreamLength
                && ( c = Convert.ToChar(ReadByte()) ) != terminator)
            {
                sb.Append(c);
                baseStreamPosition++;
            }

            return sb.ToString();
        }
        public string ReadBTFCString(char terminator)
        {
            long baseStreamPosition = BaseStream.Position;
            long baseStream = baseStreamPosition;
            long baseStreamLength = BaseStream.Length;

            char c;
            int length = 0;

            while (baseStreamPosition != baseStreamLength
                && ( c = Convert.ToChar(ReadByte()) ) != terminator)
            {
                length++;
                baseStreamPosition++;
            }

            // If the terminator was the first byte, it has already been consumed here, so the
            // position is just past it.
            if (length == 0) return string.Empty;

            BaseStream.Position = baseStream;
            char[] buffer = Encoding.ASCII.GetChars(ReadBytes(length));

            // Steps over the terminator after the re-read, which leaves a terminated string where
            // ReadCString(char) would leave it.
            BaseStream.Position += 1;

            Array.Reverse(buffer);
            return new string(buffer);
        }
        public string ReadCString(int length)
        {
            return ReadCString(length, Encoding.ASCII, '\0');
        }
        public string ReadBTFCString(int length)
        {
            return ReadBTFCString(length, Encoding.ASCII, '\0');
        }
        public string ReadCString(int length, Encoding encoding)
        {
            return ReadCString(length, encoding, '\0');
        }
        public string ReadBTFCString(int length, Encoding encoding)
        {
            return ReadBTFCString(length, encoding, '\0');
        }
        public string ReadCString(int length, Encoding encoding, char terminator)
        {
            if (!(length > 0)) return string.Empty;

            int _length = (int)(BaseStream.Length - BaseStream.Position);
            if (_length < length) length = _length;

            // The whole block is read even when the text ends early, so the next read starts at
            // the following fixed-size field.
            byte[] buffer = ReadBytes(length);

            // The block is decoded first and cut at the first terminator character, so a
            // two-byte encoding is not cut at the zero half of a character.
            string text = encoding.GetString(buffer);
            int end = text.IndexOf(terminator);

            return end == -1 ? text : text.Substring(0, end);
        }
        public string ReadBTFCString(int length, Encoding encoding, char terminator)
        {
            if (!(length > 0)) return string.Empty;

            int _length = (int)(BaseStream.Length - BaseStream.Position);
            if (_length < length) length = _length;

            byte[] buffer = ReadBytes(length);
            Array.Reverse(buffer);

            // After reversal, the last terminator byte in the buffer is the first one in file
            // order, and the bytes after it are the earlier text, reversed. For example, the block
            // a, b, 0, 0 becomes 0, 0, b, a; the loop stops at index 1 and returns "ba".
            for (int i = length - 1; i >= 0; i--) if (buffer[i] == terminator)
                return encoding.GetString(buffer, i + 1, length - i - 1);

            // Without a terminator byte, the whole reversed block is decoded.
            return encoding.GetString(buffer);
        }
        #endregion

        #region numerical
        public override short ReadInt16()
        {
            // Endian.Little defers to BinaryReader, which always reads little-endian. Any other
            // Endian value reads the bytes, reverses them and passes them to BitConverter, which
            // uses the machine's byte order; on a little-endian machine, 00 01 reads as 1. Every
            // numeric read below follows this pattern.
            if (Endian == Endian.Little) return base.ReadInt16();

            var buffer = ReadBytes(2);
            Array.Reverse(buffer);
            return BitConverter.ToInt16(buffer, 0);
        }
        public override int ReadInt32()
        {
            if (Endian == Endian.Little) return base.ReadInt32();

            var buffer = ReadBytes(4);
            Array.Reverse(buffer);
            return BitConverter.ToInt32(buffer, 0);
        }
        public override long ReadInt64()
        {
            if (Endian == Endian.Little) return base.ReadInt64();

            var buffer = ReadBytes(8);
            Array.Reverse(buffer);
            return BitConverter.ToInt64(buffer, 0);
        }
        public override ushort ReadUInt16()
        {
            if (Endian == Endian.Little) return base.ReadUInt16();

            var buffer = ReadBytes(2);
            Array.Reverse(buffer);
            return BitConverter.ToUInt16(buffer, 0);
        }
        public override uint ReadUInt32()
        {
            if (Endian == Endian.Little) return base.ReadUInt32();
            
            var buffer = ReadBytes(4);
            Array.Reverse(buffer);
            return BitConverter.ToUInt32(buffer, 0);
        }
        public override ulong ReadUInt64()
        {
            if (Endian == Endian.Little) return base.ReadUInt64();
            
            var buffer = ReadBytes(8);
            Array.Reverse(buffer);
            return BitConverter.ToUInt64(buffer, 0);
        }
        public override float ReadSingle()
        {
            if (Endian == Endian.Little) return base.ReadSingle();
            
            var buffer = ReadBytes(4);
            Array.Reverse(buffer);
            return BitConverter.ToSingle(buffer, 0);
        }
        public override double ReadDouble()
        {
            if (Endian == Endian.Little) return base.ReadDouble();
            
            var buffer = ReadBytes(8);
            Array.Reverse(buffer);
            return BitConverter.ToDouble(buffer, 0);
        }
        #endregion
    }
}
