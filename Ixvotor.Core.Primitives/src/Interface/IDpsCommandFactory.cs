/*
 * Declares the builder that turns DPS settings into byte commands for IDpsHardware. It covers
 * force, clamp, relay, gang, read-back, averaging, analog read and current-monitor configuration.
 * Commands can target all channels, channel numbers, pin names, DPS names or function names. It
 * also updates per-channel relay state and converts monitor replies into voltage and current.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Hardware.Implementation;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Measure;

namespace Ixvotor.Core.Primitives.Interface
{
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IDpsCommandFactory : ICommandFactory<IDpsHardware>
    {
        IFlowRunnerContext Context { get;}

        /// <summary>
        /// The three force builders differ only in scope: all channels, channel numbers or pin
        /// names. offset, repeatCount, delayNanoSec and repeatOffset default to false, 1, 1920 and
        /// 0.
        /// </summary>
        List<List<byte>> GetForceCmdByAll(DpsMode mode, double force, DpsIRange range, VRange voltageRange, bool offset = false, int repeatCount = 1, int delayNanoSec = 1920, double repeatOffset = 0);

        List<List<byte>> GetForceCmdByChannel(int[] channels, DpsMode mode, double force, DpsIRange range, VRange voltageRange, bool offset = false, int repeatCount = 1, int delayNanoSec = 1920, double repeatOffset = 0);

        List<List<byte>> GetForceCmdByPinName(string[] pinNames, DpsMode mode, double force, DpsIRange range, VRange voltageRange, bool offset = false, int repeatCount = 1, int delayNanoSec = 1920, double repeatOffset = 0);

        /// <summary>
        /// Unlike the other force builders, it returns List&lt;byte[]&gt; and takes HIRange and
        /// HVRange.
        /// </summary>
        List<byte[]> GetForceCmdByPinNameGain(string[] pinNames, DpsMode mode, double force, HIRange iRange, HVRange vRange, bool offset = false, int repeatCount = 1, int delayNanoSec = 1920, double repeatOffset = 0);

        /// <summary>
        /// Besides the command bytes, it reports a resistance value through the out parameter.
        /// </summary>
        List<byte> GetDpsContinuousReadBackCmd(double startVoltage, double endVoltage, double stepVoltage, double startSleepTime, double stepSleepTime, MeasureMode measureMode, int[] channels,out int resistance);

        List<byte> GetDpsGangCmd(List<DPSGangInfo> DPSGangInfos);

        List<List<byte>> GetDpsCmdsByInfo( DpsInfo dpsInfo , bool dpsOffset);

        List<List<byte>> GetDpsCmdsByFunctionName(string functionName, bool dpsOffset);

        List<List<byte>> GetDpsRelayCmdByStatus(DpsRelayState dpsRelayState);

        List<List<byte>> GetDpsRelayCmdsByPinNames(string[] pinNames, DpsRelayState mode);

        List<List<byte>> GetDpsRelayCmdsByChannel(int[] channels, DpsRelayState mode);

        List<byte> GetReadAverageCmd(int times, double intervalTime);

        List<List<byte>> GetClampCmdsByPinName(string[] pinNames, DpsMode dpsMode, DpsIRange dpsIRange, VRange vRange, string clampH, string clampL);

        List<List<byte>> GetDpsClampCmds(DpsClampMode dpsClampMode, double clampValue);
        
        List<byte> GetDpsClampCmd(double clampValue);

        /// <summary>
        /// An overload keyed by DpsMode and DpsIRange rather than DpsRelayState.
        /// </summary>
        List<List<byte>> GetDpsRelayCmdsByPinNames(string[] pinNames, DpsMode mode, DpsIRange range);
        /// <summary>
        /// Takes one numeric clamp with its unit string and an isClampH flag, unlike the pin-name
        /// builder, which takes both clamp strings.
        /// </summary>
        List<List<byte>> GetClampCmd(int[] channels, DpsMode mode, DpsIRange range, VRange vRange, double clamp, string clampUnit, bool isClampH);

        List<List<byte>> RecoverFlowDPSStatus(List<ChannelInfo> channelInfos);

        /// <summary>
        /// The callback receives a DpsInfo and returns the commands; isOnlyForce defaults to false.
        /// </summary>
        List<List<byte>> GetDPSCmdByDpsName(string name, System.Func<DpsInfo, List<List<byte>>> callBack, bool isOnlyForce = false);
        /// <summary>
        /// 根据继电器状态更新每通道的继电器状态缓存
        /// </summary>
        void UpdateRelayStatus(int[] channels, DpsRelayState mode);
        List<byte> GetReadDPSAnalogDataCmd(int[] channels, int readTimes, int readInterval, MeasureType measureType);
        /// <summary>
        /// Converts a current-monitor reply into a DpsMonitorInfo rather than building commands.
        /// </summary>
        DpsMonitorInfo CalcMonitorVoltageAndCurrent(CurrentMonitorReplyData currentMonitorReplyData);
        List<List<byte>> GetDPSCurrentMonitoringConfigCmd(DpsCurrentMonitorConfigInfo dpsCurrentMonitorConfigInfo);
    }
}
