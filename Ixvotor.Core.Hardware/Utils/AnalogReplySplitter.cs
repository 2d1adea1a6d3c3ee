using System;
using System.Collections.Generic;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Hardware.Utils
{
    /// <summary>
    /// Splits an analog read reply (<see cref="HardwareOpcodes.DPS_READ_ANALOG"/>,
    /// <see cref="HardwareOpcodes.PPMU_READ_ANALOG"/>): one equal code block for each MeasureType
    /// bit that is set, in the order Average, Max, Min.
    /// </summary>
    public static class AnalogReplySplitter
    {
        private static readonly MeasureType[] Order = { MeasureType.Average, MeasureType.Max, MeasureType.Min };

        public static (List<byte[]> RawData, List<MeasureType> MeasureType) Split(byte[] data, MeasureType measureType)
        {
            var types = new List<MeasureType>();
            foreach (var type in Order)
            {
                if (measureType.HasFlag(type))
                {
                    types.Add(type);
                }
            }
            var blocks = new List<byte[]>();
            if (types.Count == 0)
            {
                return (blocks, types);
            }
            int blockLength = data.Length / types.Count;
            for (int i = 0; i < types.Count; i++)
            {
                var block = new byte[blockLength];
                Array.Copy(data, i * blockLength, block, 0, blockLength);
                blocks.Add(block);
            }
            return (blocks, types);
        }
    }
}
