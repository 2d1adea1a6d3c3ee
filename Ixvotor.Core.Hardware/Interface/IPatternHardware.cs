using System.Collections.Generic;
using Ixvotor.Core.Hardware.Model;
using Ixvotor.Core.Hardware.Model.Memory;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Hardware.Interface
{
    /// <summary>
    /// Encoder of the pattern engine: the K7 FPGAs that run the vectors, their registers and
    /// memories, and the NOR flash (ONOR) that stores the patterns.
    /// </summary>
    public interface IPatternHardware : IHardware
    {
        PatternVersion PatternVersion { get; }

        #region start / stop

        byte[] GetPatternPreSetting(K7Type k7Type, int patternIndex);

        byte[] GetPatternPreSettingDir(byte[] directions, K7Type k7Type);

        byte[] GetPatternPreSettingDriverValue(byte[] driverValues, K7Type k7Type);

        byte[] GetPatternPreSettingCPLD(int cpld, K7Type k7Type);

        byte[] GetReadId8(K7Type k7Type, int patternIndex);

        byte[] GetStartPatternPage(K7Type k7Type, int start, int amount);

        byte[] GetStart(K7Type k7Type);

        /// <summary>
        /// The per-K7 command lists merged into one list, K7 by K7.
        /// </summary>
        List<byte[]> GetUnionK7Cmd(LinkedList<byte[]>[] k7Cmds);

        /// <summary>
        /// Vector line updates of every K7 (line index to line bytes), merged line by line.
        /// </summary>
        List<byte[]> GetUnionK7Cmd(Dictionary<int, byte[]>[] k7Lines);

        /// <summary>
        /// The start instructions, which address every K7 at once.
        /// </summary>
        List<byte[]> GetLindK7Cmd(LinkedList<byte[]> startCmds);

        List<byte[]> ClearErrorMemoryCMD(int k7Count);

        List<byte[]> ClearErrorMemoryAllCMD(int k7Count);

        #endregion

        #region registers / memories

        byte[] GetCfgBytes(bool isWrite, K7Type k7Type, RegListType regListType);

        byte[] GetCfgBytes(RegCommand regCommand, int bitCount);

        byte[] GetMemBytes(MemoryCommand memoryCommand, int startBit, int bitCount);

        byte[] GetSampleConfig(K7Type k7Type, ushort value);

        byte[] DDS_Set(int first, int second);

        byte[] GetDirections(int address, byte[] directions, K7Type k7Type);

        byte[] GetDirectionSum(int count, K7Type k7Type);

        void GetDefaultConfig(K7Type k7Type, LinkedList<byte[]> cmds);

        void GetDefaultConfigDebug(K7Type k7Type, LinkedList<byte[]> cmds);

        void GetChannelPage(K7Type k7Type, LinkedList<byte[]> cmds);

        void GetVolVohPage(K7Type k7Type, LinkedList<byte[]> cmds);

        List<byte[]> K7PowerUpCfg(K7Type k7Type, int k7Count, ushort powerUpIdx, ushort sampleDataIdx, ushort postTimingIdx, ushort whichSvmSetIdx,
            ushort postTimingPeriodIdx, ushort sampleDataPeriodIdx, ushort postTimingSetIdx, ushort sampleDataSetIdx, bool isACTimingMap, bool isDDR);

        List<byte[]> K7RegConfig(K7Type k7Type, int k7Count, ushort osrBdf, ushort osrAce, ushort dqsBdf, ushort dqsAce, ushort idelayBdf, ushort idelayAce,
            ushort bitslipBdf, ushort bitslipAce, bool isGroup2, bool isVersion2, int ddsBefore, int ddsAfter, List<byte[]> clockCmds);

        #endregion

        #region pattern flash (ONOR)

        List<byte[]> OnorAccess(K7Type k7Type);

        List<byte[]> GetReadOsrId(K7Type k7Type);

        List<byte[]> ReadOsrId(K7Type k7Type);

        byte[] GetOnorMasterStatus(K7Type k7Type);

        List<byte[]> ReadFF(K7Type k7Type, int startSector, int sectorCount, int sectorBytes, int lastSectorLines, K7Type readK7Type = default);

        List<byte[]> ReadCrcReg(K7Type k7Type);

        List<byte[]> OnorErase(K7Type k7Type, int startBlock, int blockCount, int blockBytes);

        List<byte[]> GetChipAllEraseOrders(K7Type k7Type);

        /// <summary>
        /// Compares a reply printed as hex with the expected hex text, a comma-separated list of
        /// accepted ids; spaces and case are ignored.
        /// </summary>
        bool CheckSpiRecv(string received, string expected);

        byte[] GetSendK7Cmd(int k7Count);

        byte[] Cmd_2K7 { get; }

        byte[] Cmd_4K7 { get; }

        byte[] Str_Dmapt_U9 { get; }

        byte[] File_Mode { get; }

        byte[] Command_Mode { get; }

        byte[] Start_Pat { get; }

        #endregion
    }
}
