// Stands in for Lidgren.Network.NetBuffer: a bit buffer in the library's layout (little-endian, bits packed from
// the low bit, a bool is one bit, a string is its UTF-8 byte count as a 7-bit variable integer and then the bytes),
// read from bit 0 with a read position of its own.
using System;
using System.Text;

namespace Lidgren.Network
{
    public class NetBuffer
    {
        private byte[] data = new byte[16];
        private int bitLength;
        private int readPosition;

        /// <summary>
        /// Get-only here, while Lidgren's NetBuffer also has a setter that replaces the array.
        /// </summary>
        public byte[] Data
        {
            get { return data; }
        }

        public int LengthBytes
        {
            get { return (bitLength + 7) >> 3; }
        }

        /// <summary>
        /// The read position in bits.
        /// </summary>
        public long Position
        {
            get { return readPosition; }
            set { readPosition = (int)value; }
        }

        public void Write(bool value)
        {
            WriteBits(value ? 1UL : 0UL, 1);
        }

        public void Write(byte value)
        {
            WriteBits(value, 8);
        }

        public void Write(short value)
        {
            WriteBits((ushort)value, 16);
        }

        public void Write(ushort value)
        {
            WriteBits(value, 16);
        }

        public void Write(int value)
        {
            WriteBits((uint)value, 32);
        }

        public void Write(uint value)
        {
            WriteBits(value, 32);
        }

        public void Write(long value)
        {
            WriteBits((ulong)value, 64);
        }

        public void Write(byte[] source)
        {
            foreach (var b in source)
            {
                WriteBits(b, 8);
            }
        }

        /// <summary>
        /// Null and empty are both written as length 0 and read back as an empty string.
        /// </summary>
        public void Write(string source)
        {
            var bytes = string.IsNullOrEmpty(source) ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(source);
            var length = (uint)bytes.Length;
            while (length >= 0x80)
            {
                WriteBits(length | 0x80, 8);
                length >>= 7;
            }
            WriteBits(length, 8);
            Write(bytes);
        }

        public bool ReadBoolean()
        {
            return ReadBits(1) != 0;
        }

        public byte ReadByte()
        {
            return (byte)ReadBits(8);
        }

        public short ReadInt16()
        {
            return (short)ReadBits(16);
        }

        public ushort ReadUInt16()
        {
            return (ushort)ReadBits(16);
        }

        public int ReadInt32()
        {
            return (int)ReadBits(32);
        }

        public uint ReadUInt32()
        {
            return (uint)ReadBits(32);
        }

        public long ReadInt64()
        {
            return (long)ReadBits(64);
        }

        public byte[] ReadBytes(int numberOfBytes)
        {
            var bytes = new byte[numberOfBytes];
            for (int i = 0; i < numberOfBytes; i++)
            {
                bytes[i] = ReadByte();
            }
            return bytes;
        }

        public string ReadString()
        {
            int length = 0;
            int shift = 0;
            byte b;
            do
            {
                b = ReadByte();
                length |= (b & 0x7f) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            return length == 0 ? string.Empty : Encoding.UTF8.GetString(ReadBytes(length));
        }

        private void WriteBits(ulong value, int numberOfBits)
        {
            if (data.Length * 8 < bitLength + numberOfBits)
            {
                Array.Resize(ref data, Math.Max(data.Length * 2, (bitLength + numberOfBits + 7) >> 3));
            }
            for (int i = 0; i < numberOfBits; i++, bitLength++)
            {
                if (((value >> i) & 1) != 0)
                {
                    data[bitLength >> 3] |= (byte)(1 << (bitLength & 7));
                }
            }
        }

        private ulong ReadBits(int numberOfBits)
        {
            if (readPosition + numberOfBits > bitLength)
            {
                throw new InvalidOperationException("Trying to read past the buffer size - likely caused by mismatching Write/Reads, different size or order.");
            }
            ulong value = 0;
            for (int i = 0; i < numberOfBits; i++, readPosition++)
            {
                if ((data[readPosition >> 3] & (1 << (readPosition & 7))) != 0)
                {
                    value |= 1UL << i;
                }
            }
            return value;
        }
    }
}
