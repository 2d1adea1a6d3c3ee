/*
 * Declares how flow settings are read. IFlowConfigurationProvider exposes a FlowConfiguration
 * object plus a string lookup for extension keys, and IFlowConfiguration lists the settings
 * themselves as properties. The settings cover the hardware abstract version and its board
 * versions, pattern memory geometry and delays, erase and read-id values, datalog and flow
 * switches, voltage, current and timing ranges, network transport, and slot and channel ranges.
 * Several property names match keys attached to HardwareAbstractVersion members. Only
 * AllSlotMaxLine, PatternPreSettingPageCount and ACTimingSingeEdgeRangeForMiSC have setters.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Model.VT;

namespace Ixvotor.Core.Model
{
    /// <summary>
    /// Flow配置提供者。
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IFlowConfigurationProvider
    {
        /// <summary>
        /// Flow配置类。
        /// </summary>
        FlowConfiguration Configuration { get; }

        /// <summary>
        /// 获取扩展配置。
        /// </summary>
        /// <param name="key">配置项名称。</param>
        /// <param name="value">配置项值。</param>
        /// <returns>找到返回true;否则false。</returns>
        bool TryGetExtensionConfig(string key, out string value);
    }

    /// <summary>
    /// 硬件抽象配置相关类。
    /// </summary>
    public interface IFlowConfiguration
    {
        /// <summary>
        /// 获取支持的硬件抽象版本集合。
        /// </summary>
        List<HardwareAbstractVersion> SupportHardwareAbstractVersions { get; }

        /// <summary>
        /// 获取当前硬件抽象版本号。
        /// </summary>
        HardwareAbstractVersion HardwareAbstractVersion { get; }

        /// <summary>
        /// 获取Pattern生成版本。
        /// </summary>
        PatternVersion PatternVersion { get; }

        /// <summary>
        /// 获取DPS板卡版本。
        /// </summary>
        DpsVersion DpsVersion { get; }
        
        /// <summary>
        /// 获取PPMU板卡版本。
        /// </summary>
        PpmuVersion PpmuVersion { get; }
        
        /// <summary>
        /// 获取VT板卡版本。
        /// </summary>
        VTVersion VTVersion { get; }
        
        /// <summary>
        /// 获取DCLevel读写版本。
        /// </summary>
        DCLevelVersion DCLevelVersion { get; }
        
        /// <summary>
        /// 获取继电器版本。
        /// </summary>
        RelayVersion RelayVersion { get; }
        
        /// <summary>
        /// 获取混合信号版本。
        /// </summary>
        MixSignalVersion MixSignalVersion { get; }
        
        /// <summary>
        /// 获取时序版本。
        /// </summary>
        FrequencyVersion FrequencyVersion { get; }

        /// <summary>
        /// AC FMT模式开关（false:NF、true:FMT）
        /// </summary>
        bool AC_FMT_MODE { get; }

        /// <summary>
        /// The first of eight ushort erase values: BITSLIP, DQS, IDELAY and OSR, each in an ACE
        /// form and a BDF form. The READID_ block below repeats the same four-by-two layout.
        /// </summary>
        ushort ERASE_BITSLIP_ACE { get; }
        
        ushort ERASE_BITSLIP_BDF { get; }

        ushort ERASE_DQS_ACE { get; }

        ushort ERASE_DQS_BDF { get; }

        ushort ERASE_IDELAY_ACE { get; }

        ushort ERASE_IDELAY_BDF { get; }

        ushort ERASE_OSR_ACE { get; }

        ushort ERASE_OSR_BDF { get; }

        int DDSAfter { get; }

        int DDSBefore { get; }

        bool CheckReadId { get; }

        bool ActiveTDRDriverOn { get; }

        bool ActiveTDREdge { get; }

        /// <summary>
        /// One of only three settable properties here, so its value can change after the
        /// configuration is read, unlike its read-only neighbours.
        /// </summary>
        int AllSlotMaxLine { get; set; }

        ushort READID_BITSLIP_ACE { get; }

        ushort READID_BITSLIP_BDF { get; }

        ushort READID_DQS_ACE { get; }

        ushort READID_DQS_BDF { get; }

        ushort READID_IDELAY_ACE { get; }

        ushort READID_IDELAY_BDF { get; }

        ushort READID_OSR_ACE { get; }

        ushort READID_OSR_BDF { get; }



        /// <summary>
        /// 最大可预处理的Pattern页数
        /// </summary>
        int PatternPreSettingPageCount { get; set; }
        
        bool EnableL2FreqCoef { get; }

        bool TTR_TRIM { get; }

        /// <summary>
        /// Held as a string rather than a number, as is SNOR_SPI_RECVSTR_BYTES below, so the
        /// interface does not fix its format.
        /// </summary>
        string DIGITALCARD_INPUT_DELAY { get; }

        int ONOR_NUMBER { get; }

        /// <summary>
        /// Together with PAR_SECTOR_HAVE_PAGE_COUNT, these counts relate blocks to sectors and
        /// sectors to pages. The PAT_ sizes below give blocks, pages and sectors in bytes, and
        /// pages and sectors also in lines.
        /// </summary>
        int PAR_BLOCK_HAVE_SECTOR_COUNT { get; }

        int PAR_SECTOR_HAVE_PAGE_COUNT { get; }

        int PAT_BLOCK_SIZE_BYTES { get; }

        int PAT_PAGE_SIZE_BYTES { get; }

        int PAT_PAGE_SIZE_LINES { get; }

        int PAT_SECTOR_SIZE_BYTES { get; }

        int PAT_SECTOR_SIZE_LINES { get; }

        int FIRSTPAT_START_SECTOR_ADDR { get; }

        string SNOR_SPI_RECVSTR_BYTES { get; }

        bool IS_PRINT_RAM_INFO { get; }

        bool IS_CHECK_ONOR_ERASE { get; }

        bool IS_CHECK_PATTERN_LOADING { get; }

        /// <summary>
        /// The DELAY_ properties are ints named with an _MS suffix. CheckBusyTimeout and
        /// CheckCrcDelayTime below have no unit in their names.
        /// </summary>
        int DELAY_AFTER_LOADING_ONE_PAGE_MS { get; }

        int DELAY_BEFORE_READ_ID_MS { get; }

        int DELAY_ERASE_ALL_BLOCK_MS { get; }

        int DELAY_ERASE_BLOCK_MS { get; }

        int DELAY_FAST_READ_FF_MS { get; }

        int DELAY_LOADING_CHECKBUSY_MS { get; }

        /// <summary>
        /// A ushort step, unlike LA_READMEMORY_STEP, which is an int.
        /// </summary>
        ushort FLOW_CONFIG_FIFO_CHECK_STEP { get; }

        int LA_READMEMORY_STEP { get; }

        int MAX_K7_COUNT { get; }

        int CheckBusyTimeout { get; }

        int CheckCrcDelayTime { get; }

        /// <summary>
        /// (废弃)
        /// </summary>
        bool AutoEditCap { get; }

        /// <summary>
        /// 是否启用高速编译。（如果为false,那么<see cref="PatternCompileSkipLinePage"/>将无效。)
        /// </summary>
        bool CompileHighSpeed { get; }

        /// <summary>
        /// 跳过编译Pattern行数页数
        /// </summary>
        int PatternCompileSkipLinePage { get; }

        /// <summary>
        /// 是否自动扩展RVI当出现错误区域时
        /// </summary>
        bool AutoExpendRviWhenErrorArea { get; }

        /// <summary>
        /// RVI行数是否自动扩展当RVI设置少于4时
        /// </summary>
        bool AutoExpendRviWhenLessThan4 { get; }

        /// <summary>
        /// Pattern编译后是否进行严格性校验(CRC、区域正确性等)
        /// </summary>
        bool PatternCompileValidation { get; }

        /// <summary>
        /// Mars2K的MISC单边沿范围
        /// </summary>
        string ACTimingSingeEdgeRangeForMiSC { get; set; }

        /// <summary>
        /// Ixvotor.Core.Code所在路径
        /// </summary>
        string IxvotorCodePath { get; }

        string MeasureOffsetPath { get; }

        /// <summary>
        /// WaveDefinition所在路径
        /// </summary>
        string WaveDefinitionFileName { get; }

        /// <summary>
        /// 单个flowBag中最大指令条数
        /// </summary>
        int MaxFlowBagCmdCount { get; }

        /// <summary>
        /// 单个flow中最大指令条数
        /// </summary>
        int MaxFlowCmdCount { get; }

        /// <summary>
        /// Ethernet返回心跳间隔
        /// </summary>
        int CycleTimeMs { get; }

        /// <summary>
        /// 是否允许收集Flow执行统计
        /// </summary>
        bool EnableFlowExecutionStats { get; }

        /// <summary>
        /// 是否允许收集Flow项执行统计
        /// </summary>
        bool EnableItemExecStats { get; }

        /// <summary>
        /// 检查固件是否兼容
        /// </summary>
        bool CheckFirmwareCompatible { get; }

        /// <summary>
        /// 延时模式
        /// </summary>
        DelayMode DelayMode { get; }

        /// <summary>
        /// 启用STDF输出
        /// </summary>
        bool DATALOG_ENABLED { get; }

        /// <summary>
        /// A plain string beside the DATALOG_ENABLED switch, so its accepted values are not limited
        /// by its type.
        /// </summary>
        string STDF_WRITE_MODE { get; }

        /// <summary>
        /// 启用输出CSV
        /// </summary>
        bool DATALOG_CSV_ENABLED { get; }

        /// <summary>
        /// 输出CSV格式类型
        /// </summary>
        string CSV_FTR_FAIL_PRINT { get; }

        /// <summary>
        /// 输出CSV格式类型
        /// </summary>
        string CSV_FTR_PASS_PRINT { get; }

        /// <summary>
        /// 启用RunToEnd
        /// </summary>
        bool RunToEndEnable { get; }

        /// <summary>
        /// 遇到FAIL停止执行
        /// </summary>
        bool StopOnFail { get; }

        /// <summary>
        /// 启用共享PIN
        /// </summary>
        bool EnableSharePin { get; }

        int StartVihVilDelay { get; }

        int StartVohVolDelay { get; }

        /// <summary>
        /// VihGain and VilGain are doubles, while the paired start delays above them are ints.
        /// </summary>
        double VihGain { get; }

        double VilGain { get; }

        /// <summary>
        /// 启用VT初始化
        /// </summary>
        bool VTInitEnable { get; }

        VTResistanceMode VTResistanceMode { get; }

        double VTResistanceUnit { get; }

        /// <summary>
        /// 高压模式
        /// </summary>
        bool HighVoltageMode { get; }

        /// <summary>
        /// TTR DPS &amp; PPMU
        /// </summary>
        bool IsTTRDPSPPMU { get; }

        /// <summary>
        /// Dps压范围
        /// </summary>
        RangeDouble DpsForceRange { get; }

        /// <summary>
        /// Ppmu压范围
        /// </summary>
        RangeDouble PpmuForceRange { get; }

        /// <summary>
        /// VT压范围
        /// </summary>
        RangeDouble VTVRange { get; }

        /// <summary>
        /// 时序范围
        /// </summary>
        RangeDouble ACTimingPeriodRange { get; }

        /// <summary>
        /// 时序选通沿范围
        /// </summary>
        RangeDouble ACTimingStrobeEdgeRange { get; }

        /// <summary>
        /// The first of fourteen clamp ranges, all RangeDouble. High and low voltage each have one
        /// range per current step (1A, 200uA, 20uA, 2mA, 5uA and 60mA) plus an overall voltage
        /// range.
        /// </summary>
        RangeDouble ClampHighVoltageCurrent1ARange { get; }

        RangeDouble ClampHighVoltageCurrent200uARange { get; }

        RangeDouble ClampHighVoltageCurrent20uARange { get; }

        RangeDouble ClampHighVoltageCurrent2mARange { get; }

        RangeDouble ClampHighVoltageCurrent5uARange { get; }

        RangeDouble ClampHighVoltageCurrent60mARange { get; }

        RangeDouble ClampHighVoltageRange { get; }

        RangeDouble ClampLowVoltageCurrent1ARange { get; }

        RangeDouble ClampLowVoltageCurrent200uARange { get; }

        RangeDouble ClampLowVoltageCurrent20uARange { get; }

        RangeDouble ClampLowVoltageCurrent2mARange { get; }

        RangeDouble ClampLowVoltageCurrent5uARange { get; }

        RangeDouble ClampLowVoltageCurrent60mARange { get; }

        RangeDouble ClampLowVoltageRange { get; }

        CommunicateWorkMode SocketProtocol { get; }

        /// <summary>
        /// 启用离线调试，不与Hardware通讯，仅TDR可用
        /// </summary>
        bool Offline { get; }

        int CrcErrorResendCount { get; }

        /// <summary>
        /// 断开后启用重连，开Flow前break机台，启用此选项可以开Flow时自动重连Hardware
        /// </summary>
        bool TimeoutReconnect { get; }

        /// <summary>
        /// TimeoutReconnectDelay and TimeoutRetransmissionRetry are ints with no unit in their
        /// names, unlike the _MS delays and DPSForceSwicthRelayDelayUs.
        /// </summary>
        int TimeoutReconnectDelay { get; }

        int TimeoutRetransmissionRetry { get; }

        bool ResendNextPkt { get; }

        bool UDPCrcCheck { get; }

        /// <summary>
        /// LocalIp is a string and LocalPort an int, so neither the address format nor the port
        /// range is enforced by the type.
        /// </summary>
        string LocalIp { get; }

        int LocalPort { get; }

        /// <summary>
        /// The slot and channel ranges use RangeInt, while the voltage, current and timing ranges
        /// above use RangeDouble.
        /// </summary>
        RangeInt SlotNoRange { get; }

        RangeInt DpsChannelRange { get; }

        RangeInt PpmuChannelRange { get; }

        bool SlotResourceMultiples { get; }

        double CheckBusyTimeGain { get; }

        /// <summary>
        /// StartFlowTimeoutGain and CheckBusyTimeGain are doubles, in contrast to the int
        /// CheckBusyTimeout.
        /// </summary>
        double StartFlowTimeoutGain { get; }

        /// <summary>
        /// Uses the same K7Type enum that one GetChannelInfos overload in IFlowChannelMapProvider
        /// takes.
        /// </summary>
        K7Type StartK7Type { get; }

        bool Direction2048Version { get; }

        int DirectionMaxCount { get; }

        /// <summary>
        ///  DPS切换强制继电器后延时
        /// </summary>
        int DPSForceSwicthRelayDelayUs { get; }

        /// <summary>
        /// Named with a Us suffix, like DPSForceSwicthRelayDelayUs above it, and unlike the _MS
        /// delays.
        /// </summary>
        int DPSGangFZMV5uADelayUs { get; }

        /// <summary>
        /// An int, whereas HardwareAbstractVersion members give FrequencyDoubling as the strings
        /// "4", "8" or "32".
        /// </summary>
        int FrequencyDoubling { get; }

        double SingleEdgePeriod { get; }

        int IDELAYTOTAPE { get; }

        bool EnableRelayTTR { get; }

        int MaxTTRDCLevelGroup { get; }

        /// <summary>
        /// 开始测试继续上次流程状态
        /// </summary>
        bool RestoreFlowStatus { get; }

        /// <summary>
        /// Its name matches a FlowConfigurationAttribute key that is "False" on V120 and V120Sync
        /// and "True" on every later attributed member.
        /// </summary>
        bool SupportFirmwareV1_1_1_2_1_15_2AndLater { get; }

        int WindowSize { get; }

        /// <summary>
        /// The only float in this interface; WindowSize beside it is an int.
        /// </summary>
        float Stringency { get; }

        bool EnableIROffset { get; }

        string TDRPath { get; }

        /// <summary>
        /// 确认配置是否有效
        /// </summary>
        [DocBrowsable(DocBrowsableState.Never)]
        bool IsEnabled(string config);
    }


}
