// Part of TesterStandIn, the stand-in for the tester hardware (see TesterStandIn.cs).
using System;
using System.IO;
using System.Linq;

namespace Ixvotor.Stubs.TesterStandIn
{
    /// <summary>
    /// Reads the big-endian fields of one command (layouts in HardwareOpcodes). A command that ends
    /// too early throws InvalidDataException.
    /// </summary>
    internal sealed class FieldReader
    {
        private readonly byte[] _bytes;

        private int _position;

        public FieldReader(byte[] bytes, int start)
        {
            _bytes = bytes;
            _position = start;
        }

        public int Remaining => _bytes.Length - _position;

        public int U8()
        {
            Need(1);
            return _bytes[_position++];
        }

        public bool Bool()
        {
            return U8() != 0;
        }

        public int U16()
        {
            Need(2);
            int value = _bytes[_position] << 8 | _bytes[_position + 1];
            _position += 2;
            return value;
        }

        public long U32()
        {
            return (uint)I32();
        }

        public int I32()
        {
            Need(4);
            int value = _bytes[_position] << 24 | _bytes[_position + 1] << 16 | _bytes[_position + 2] << 8 | _bytes[_position + 3];
            _position += 4;
            return value;
        }

        public double F64()
        {
            Need(8);
            var bytes = new byte[8];
            Array.Copy(_bytes, _position, bytes, 0, 8);
            _position += 8;
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return BitConverter.ToDouble(bytes, 0);
        }

        /// <summary>
        /// A channel list: u16 n then n x u16; n = 0xFFFF means channels 1..<paramref name="all"/>.
        /// </summary>
        public int[] Channels(int all)
        {
            int count = U16();
            if (count == 0xFFFF)
            {
                return Enumerable.Range(1, all).ToArray();
            }
            var channels = new int[count];
            for (int i = 0; i < count; i++)
            {
                channels[i] = U16();
            }
            return channels;
        }

        /// <summary>
        /// u16 length, then that many bytes.
        /// </summary>
        public byte[] Block()
        {
            return Bytes(U16());
        }

        public byte[] Bytes(int count)
        {
            Need(count);
            var bytes = new byte[count];
            Array.Copy(_bytes, _position, bytes, 0, count);
            _position += count;
            return bytes;
        }

        public byte[] Rest()
        {
            return Bytes(Remaining);
        }

        private void Need(int count)
        {
            if (Remaining < count)
            {
                throw new InvalidDataException($"command ends at byte {_bytes.Length}, field needs {count} more from byte {_position}");
            }
        }
    }
}
