using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace Ixvotor.Core.Primitives.Service
{
    /// <summary>
    /// Both overloads reverse the whole target buffer, so the result is read as big-endian and any
    /// padding slots end up at the other end.
    /// </summary>
    internal class ByteCopyHelper
    {
        /// <summary>
        /// 从 List<byte> 取出指定范围的 byte 数据
        /// </summary>
        /// <param name="rawData"></param>
        /// <param name="copyRawDataIndex"></param>
        /// <param name="copyTargetDataIndex"></param>
        /// <param name="copyByteCount"></param>
        /// <param name="targetArrayLength"></param>
        /// <returns></returns>
        public static byte[] Copy(List<byte> rawData, int copyRawDataIndex, int copyTargetDataIndex, int copyByteCount, int targetArrayLength)
        {
            byte[] target = new byte[targetArrayLength];
            // Bytes go to targetArrayLength slots from copyTargetDataIndex; e.g. 3 bytes at slot 1
            // of 4 become zero, b0, b1, b2, then after reversal b2, b1, b0, zero.
            rawData.CopyTo(copyRawDataIndex, target, copyTargetDataIndex, copyByteCount);
            Array.Reverse(target);
            return target;
        }

        /// <summary>
        /// 从 byte[] 取出指定范围的 byte 数据
        /// </summary>
        /// <param name="rawData"></param>
        /// <param name="copyRawDataIndex"></param>
        /// <param name="copyTargetDataIndex"></param>
        /// <param name="copyByteCount"></param>
        /// <param name="targetArrayLength"></param>
        /// <returns></returns>
        public static byte[] Copy(byte[] rawData, int copyRawDataIndex, int copyTargetDataIndex, int copyByteCount, int targetArrayLength)
        {
            byte[] target = new byte[targetArrayLength];
            // Array.Copy throws if the source range passes the end of rawData or the target slots
            // pass targetArrayLength.
            Array.Copy(rawData, copyRawDataIndex, target, copyTargetDataIndex, copyByteCount);
            Array.Reverse(target);
            return target;
        }
    }
}
