/*
 * Extends BinaryWriter with a switchable byte order for numbers and with string and byte writes
 * that fill fixed-size fields. Strings are written as bare characters in the writer's encoding,
 * without BinaryWriter's length prefix. The length overloads cut or zero-pad to the given size,
 * and the BTF forms write the characters in reversed order, matching BitReader's BTF reads.
 */
using System;
using System.IO;
using System.Text;

namespace System.Extended
{
    public class BitWriter : BinaryWriter
    {
        public Endian Endian { get; set; }

        /// <summary>
        /// FileMode.Open needs an existing file and keeps its contents, so writes overwrite bytes
        /// from the start and any bytes past the last write remain.
        /// </summary>
        public BitWriter(string fileName, Endian endian) 
            : base(new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
        { Endian = endian; }

        public BitWriter(Stream stream, Endian endian) : base(stream)
        { Endian = endian; }

        /// <summary>
        /// Replaces BinaryWriter's length-prefixed string with the bare characters; a null value
        /// throws at ToCharArray.
        /// </summary>
        public override void Write(string value)
        {
            Write(value.ToCharArray());
        }

        public void WriteBTFString(string value)
        {
            char[] chars = value.ToCharArray();
            Array.Reverse(chars);
            Write(chars);
        }

        public void Write(string value, int length)
        {
            // Cuts or pads to length, so "ab" with length 4 writes a, b, 0, 0. The padding counts
            // characters, so the field is exactly length bytes only when each character encodes to
            // one byte.
            if (value.Length > length) Write(value.Substring(0, length).ToCharArray());
            else if (value.Length < length)
            {
                Write(value.ToCharArray());
                Write(new byte[length - value.Length]);
            }
            else Write(value.ToCharArray());
        }

        public void WriteBTFString(string value, int length)
        {
            char[] chars = value.ToCharArray();
            Array.Reverse(chars);

            // The string is reversed before the cut, so "abcd" with length 2 writes d, c: the end
            // of the string, reversed.
            if (value.Length > length) Write(chars, 0, length);
            else if (value.Length < length)
            {
                Write(chars);
                Write(new byte[length - value.Length]);
            }
            else Write(chars);
        }

        public void Write(byte[] buffer, int length)
        {
            // For a non-negative length, the output is exactly length bytes. Three bytes with
            // length 5 gain two zero bytes, and seven bytes with length 5 lose the last two.
            if (buffer.Length > length) Write(buffer, 0, length);
            else if (buffer.Length < length)
            {
                Write(buffer);
                Write(new byte[length - buffer.Length]);
            }
            else Write(buffer);
        }

        public override void Write(short value)
        {
            // As in BitReader, Endian.Little uses BinaryWriter's little-endian write, and any
            // other value writes BitConverter's machine-order bytes reversed. Every numeric write
            // below follows this pattern.
            if (Endian == Endian.Little) base.Write(value);
            else
            {
                var buffer = BitConverter.GetBytes(value);
                Array.Reverse(buffer);
                Write(buffer);
            }
        }

        public override void Write(int value)
        {
            if (Endian == Endian.Little) base.Write(value);
            else
            {
                var buffer = BitConverter.GetBytes(value);
                Array.Reverse(buffer);
                Write(buffer);
            }
        }

        public override void Write(long value)
        {
            if (Endian == Endian.Little) base.Write(value);
            else
            {
                var buffer = BitConverter.GetBytes(value);
                Array.Reverse(buffer);
                Write(buffer);
            }
        }

        public override void Write(ushort value)
        {
            if (Endian == Endian.Little) base.Write(value);
            else
            {
                var buffer = BitConverter.GetBytes(value);
                Array.Reverse(buffer);
                Write(buffer);
            }
        }

        public override void Write(uint value)
        {
            if (Endian == Endian.Little) base.Write(value);
            else
            {
                var buffer = BitConverter.GetBytes(value);
                Array.Reverse(buffer);
                Write(buffer);
            }
        }

        public override void Write(ulong value)
        {
            if (Endian == Endian.Little) base.Write(value);
            else
            {
                var buffer = BitConverter.GetBytes(value);
                Array.Reverse(buffer);
                Write(buffer);
            }
        }

        public override void Write(float value)
        {
            if (Endian == Endian.Little) base.Write(value);
            else
            {
                var buffer = BitConverter.GetBytes(value);
                Array.Reverse(buffer);
                Write(buffer);
            }
        }

        public override void Write(double value)
        {
            if (Endian == Endian.Little) base.Write(value);
            else
            {
                var buffer = BitConverter.GetBytes(value);
                Array.Reverse(buffer);
                Write(buffer);
            }
        }
    }
}
