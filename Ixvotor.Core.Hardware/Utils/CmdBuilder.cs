using System;
using System.Collections.Generic;

namespace Ixvotor.Core.Hardware.Utils
{
    /// <summary>
    /// Builds one command in the layout of <see cref="HardwareOpcodes"/>: the head byte 0x0E, the
    /// opcode, then the fields in order, all big-endian.
    /// </summary>
    public sealed class CmdBuilder
    {
        private readonly List<byte> _bytes = new List<byte>();

        /// <summary>
        /// Fields only, without head and opcode.
        /// </summary>
        public CmdBuilder()
        {
        }

        public CmdBuilder(byte opcode)
        {
            _bytes.Add(HardwareOpcodes.HEAD);
            _bytes.Add(opcode);
        }

        public CmdBuilder U8(int value)
        {
            _bytes.Add((byte)value);
            return this;
        }

        public CmdBuilder Bool(bool value)
        {
            _bytes.Add(value ? (byte)1 : (byte)0);
            return this;
        }

        /// <summary>
        /// An enum as one byte holding its numeric value.
        /// </summary>
        public CmdBuilder Enum<T>(T value) where T : struct, Enum
        {
            _bytes.Add((byte)Convert.ToInt32(value));
            return this;
        }

        public CmdBuilder U16(int value)
        {
            _bytes.Add((byte)(value >> 8));
            _bytes.Add((byte)value);
            return this;
        }

        public CmdBuilder U32(long value)
        {
            _bytes.Add((byte)(value >> 24));
            _bytes.Add((byte)(value >> 16));
            _bytes.Add((byte)(value >> 8));
            _bytes.Add((byte)value);
            return this;
        }

        /// <summary>
        /// IEEE-754 double, big-endian.
        /// </summary>
        public CmdBuilder F64(double value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            _bytes.AddRange(bytes);
            return this;
        }

        /// <summary>
        /// A channel list: u16 count, then each channel as u16. A null list is written as the count
        /// <see cref="HardwareOpcodes.ALL_CHANNELS"/> with no channels and means every channel.
        /// </summary>
        public CmdBuilder Channels(IReadOnlyCollection<int> channels)
        {
            if (channels == null)
            {
                return U16(HardwareOpcodes.ALL_CHANNELS);
            }
            U16(channels.Count);
            foreach (var channel in channels)
            {
                U16(channel);
            }
            return this;
        }

        /// <summary>
        /// A byte block: u16 length, then the bytes. Null is written as length 0.
        /// </summary>
        public CmdBuilder Block(byte[] data)
        {
            data = data ?? new byte[0];
            U16(data.Length);
            _bytes.AddRange(data);
            return this;
        }

        public CmdBuilder Bytes(IEnumerable<byte> data)
        {
            _bytes.AddRange(data);
            return this;
        }

        public List<byte> ToList()
        {
            return new List<byte>(_bytes);
        }

        public byte[] ToArray()
        {
            return _bytes.ToArray();
        }
    }
}
