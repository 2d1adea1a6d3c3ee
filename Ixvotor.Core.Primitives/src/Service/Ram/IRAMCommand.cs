/*
 * Builds RAM orders from a TrimOrder for a board type and start address, and returns write bytes.
 * It also checks load state as a flag plus text, and reads memory back as a string-keyed
 * dictionary of byte arrays.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Ram
{
    /// <summary>
    /// RAMOrder命令接口
    /// </summary>
    public interface IRAMCommand
    {
        List<byte[]> GetWriteBytes();

        (bool,string) CheckIsLoading();
        /// <summary>
        /// 读回RAM内存
        /// </summary>
        /// <param name="patternName"></param>
        /// <returns></returns>
        Dictionary<string, byte[]> ReadRAMMemory(string patternName);
        void GetRAMOrders(TrimOrder trimInfo, K7Type k7Type, int StartAddr);

    }
}
