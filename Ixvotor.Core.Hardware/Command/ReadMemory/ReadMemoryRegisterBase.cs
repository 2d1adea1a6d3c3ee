using System;
using System.Collections.Generic;
using Ixvotor.Core.Hardware.Utils;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Hardware.Command.ReadMemory
{
    /// <summary>
    /// Reads of the K7 result memories: the error summary, the error and capture logs and the
    /// frequency counters.
    /// </summary>
    public abstract class ReadMemoryRegisterBase
    {
        /// <summary>
        /// Most 12-byte records one log read returns.
        /// </summary>
        public const int MAX_RECORDS_PER_READ = 256;

        /// <summary>
        /// Reads the error summary of every K7 (<see cref="HardwareOpcodes.READ_ERROR_SUMMARY"/>).
        /// </summary>
        public virtual byte[] GetFirstCmd()
        {
            return new CmdBuilder(HardwareOpcodes.READ_ERROR_SUMMARY).ToArray();
        }

        public virtual byte[] GetClearCapCmd()
        {
            return new CmdBuilder(HardwareOpcodes.CLEAR_CAPTURE).ToArray();
        }

        /// <summary>
        /// Reads the records <paramref name="startAddress"/>..<paramref name="endAddress"/> of
        /// one memory of one K7 block (<see cref="HardwareOpcodes.READ_LOG"/>).
        /// </summary>
        public virtual byte[] GetLogCmd(byte block, byte memoryCode, ushort startAddress, ushort endAddress)
        {
            return new CmdBuilder(HardwareOpcodes.READ_LOG).U8(block).U8(memoryCode).U16(startAddress).U16(endAddress).ToArray();
        }

        /// <summary>
        /// The log reads covering <paramref name="startAddress"/>..<paramref name="endAddress"/>,
        /// at most <see cref="MAX_RECORDS_PER_READ"/> records each, in address order.
        /// </summary>
        public virtual List<byte[]> GetReadMemoryLogCmds(ReadMemoryFlag readMemoryFlag, ReadMemoryType readMemoryType, ushort startAddress, ushort endAddress)
        {
            var cmds = new List<byte[]>();
            for (int start = startAddress; start <= endAddress; start += MAX_RECORDS_PER_READ)
            {
                int end = Math.Min(endAddress, start + MAX_RECORDS_PER_READ - 1);
                cmds.Add(GetLogCmd((byte)readMemoryFlag, (byte)readMemoryType, (ushort)start, (ushort)end));
            }
            return cmds;
        }
    }
}
