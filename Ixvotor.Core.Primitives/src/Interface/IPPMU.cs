using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.Binning;

namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// 
    /// </summary>
    public interface IPPMU : IService<IPpmuCommandFactory, IPpmuHardware>
    {
        /// <summary>
        /// Clone同名的PPMU，创建一个PPMUBatch对象.
        /// </summary>
        /// <param name="ppmuName"></param>
        /// <returns></returns>
        PpmuInfo Clone(string ppmuName);

        /// <summary>
        /// Get IAnalog by command xml file
        /// </summary>
        IAnalog Analog { get; }
        /// <summary>
        /// Get ITrigger by command xml file
        /// </summary>
        ITrigger Trigger { get; }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        IPPMUBatch CreateBatch();

        #region...Already Obsolete...
        /// <summary>
        /// Kept only for compatibility; the non-obsolete Force overloads take clampH and clampL
        /// separately instead of one clamp string.
        /// </summary>
        [System.Obsolete]
        void Force(
            string[] pinNames,
            double startValue,
            PpmuMode mode,
            PpmuIRange iRange,
            VRange vRange,
            string clamp,
            double stepCount = 1.0,
            double stepDelay = 1920.0,
            double stepValue = 0);
        #endregion

        #region...New function...
        /// <summary>
        /// PPMU测量
        /// </summary>
        /// <param name="pinNames">pin名集合</param>
        /// <param name="judge">是否判定</param>
        /// <param name="mode">PPMU模式</param>
        /// <param name="force">Force值</param>
        /// <param name="iRange">电流量程</param>
        /// <param name="vRange">电压量程</param>
        /// <param name="measureMode">测量模式</param>
        /// <param name="delayUs">延时</param>
        /// <param name="testNo">TestNo</param>
        /// <returns>site结果</returns>
        List<SiteInfo> Measure(
            string[] pinNames,
            bool judge,
            PpmuMode mode,
            double force,
            PpmuIRange iRange,
            VRange vRange,
            PpmuSettingMeasureMode measureMode,
            double delayUs,
            uint testNo);

        /// <summary>
        /// Same measurement as the testNo overload, but the result is binned with the given
        /// BinningInfo instead of a test number.
        /// </summary>
        List<SiteInfo> Measure(
            string[] pinNames,
            bool judge,
            PpmuMode mode,
            double force,
            PpmuIRange iRange,
            VRange vRange,
            PpmuSettingMeasureMode measureMode,
            double delayUs,
            BinningInfo binning);

        /// <summary>
        /// 获取指定pin和模式下的测量结果
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="judge"></param>
        /// <param name="mode"></param>
        /// <param name="force"></param>
        /// <param name="iRange"></param>
        /// <param name="vRange"></param>
        /// <param name="measureMode"></param>
        /// <param name="delayUs"></param>
        /// <param name="clampL"></param>
        /// <param name="clampH"></param>
        /// <param name="binning"></param>
        /// <returns></returns>
        List<SiteInfo> Measure(
            string[] pinNames,
            bool judge,
            PpmuMode mode,
            double force,
            PpmuIRange iRange,
            VRange vRange,
            PpmuSettingMeasureMode measureMode,
            double delayUs,
            string clampL,
            string clampH,
            BinningInfo binning);

        /// <summary>
        /// 获取单个测量结果 模式切换 FVMI FIMV测量
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="judge"></param>
        /// <param name="mode"></param>
        /// <param name="force"></param>
        /// <param name="iRange"></param>
        /// <param name="vRange"></param>
        /// <param name="clampL"></param>
        /// <param name="clampH"></param>
        /// <param name="testMode"></param>
        /// <param name="delayUs"></param>
        /// <param name="otherPinVoltage"></param>
        /// <param name="binning"></param>
        /// <returns></returns>
        List<SiteInfo> Measure(
            string[] pinNames,
            bool judge,
            PpmuMode mode,
            double force,
            PpmuIRange iRange,
            VRange vRange,
            string clampL,
            string clampH,
            TestMode testMode,
            double delayUs,
            double otherPinVoltage,
            BinningInfo binning);

        /// <summary>
        /// Force
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="startValue"></param>
        /// <param name="mode"></param>
        /// <param name="iRange"></param>
        /// <param name="vRange"></param>
        /// <param name="stepCount"></param>
        /// <param name="stepDelay"></param>
        /// <param name="stepValue"></param>
        void Force(
            string[] pinNames,
            double startValue,
            PpmuMode mode,
            PpmuIRange iRange,
            VRange vRange,
            double stepCount = 1.0,
            double stepDelay = 1920.0,
            double stepValue = 0);

        /// <summary>
        /// Force
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="startValue"></param>
        /// <param name="mode"></param>
        /// <param name="iRange"></param>
        /// <param name="vRange"></param>
        /// <param name="clampH"></param>
        /// <param name="clampL"></param>
        /// <param name="stepCount"></param>
        /// <param name="stepDelay"></param>
        /// <param name="stepValue"></param>
        void Force(
            string[] pinNames,
            double startValue,
            PpmuMode mode,
            PpmuIRange iRange,
            VRange vRange,
            string clampH,
            string clampL,
            double stepCount = 1.0,
            double stepDelay = 1920.0,
            double stepValue = 0);
        /// <summary>
        /// 获取多个点的测量值
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="judge"></param>
        /// <param name="testNo"></param>
        /// <param name="numberOfSamples"></param>
        /// <param name="intervalTimeUs"></param>
        /// <returns></returns>
        List<SiteInfo> Measure(string[] pinNames, bool judge, uint testNo, int numberOfSamples = 1, double intervalTimeUs = 0);

        /// <summary>
        /// Samples numberOfSamples times, intervalTimeUs apart, using the settings already applied
        /// to the pins; with the defaults it takes a single reading.
        /// </summary>
        List<SiteInfo> Measure(string[] pinNames, bool judge, BinningInfo binning, int numberOfSamples = 1, double intervalTimeUs = 0);

        /// <summary>
        /// 获取指定测量模式下的测量结果
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="judge"></param>
        /// <param name="mode"></param>
        /// <param name="iRange"></param>
        /// <param name="vRange"></param>
        /// <param name="force"></param>
        /// <param name="delayUs"></param>
        /// <param name="binning"></param>
        /// <returns></returns>
        List<SiteInfo> Measure(string[] pinNames, bool judge, PpmuMode mode, PpmuIRange iRange, VRange vRange, double force, double delayUs, BinningInfo binning);

        /// <summary>
        ///  Force N measure one pin
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="judge"></param>
        /// <param name="mode"></param>
        /// <param name="iRange"></param>
        /// <param name="vRange"></param>
        /// <param name="force"></param>
        /// <param name="delayUs"></param>
        /// <param name="binning"></param>
        /// <returns></returns>
        List<SiteInfo> Force_N_Measure(string[] pinNames, bool judge, PpmuMode mode, PpmuIRange iRange, VRange vRange, double force, double delayUs, BinningInfo binning);

        /// <summary>
        /// 获取多个点平均的测量值
        /// </summary>
        /// <param name="testPin"></param>
        /// <param name="referencePin"></param>
        /// <param name="judge"></param>
        /// <param name="binning"></param>
        /// <param name="isOffset"></param>
        /// <param name="numberOfSamples"></param>
        /// <param name="intervalTimeUs">默认为 0， 必须=0</param>
        /// <returns></returns>
        List<SiteInfo> Measure_FIMV_Offset(string testPin, string referencePin, bool judge, BinningInfo binning, bool isOffset, int numberOfSamples = 1, double intervalTimeUs = 0);


        #endregion


        /// <summary>
        /// 设置PPMU的Clamp值
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="mode"></param>
        /// <param name="iRange"></param>
        /// <param name="vRange"></param>
        /// <param name="clampH"></param>
        /// <param name="clampL"></param>
        void SetClamp(string[] pinNames, PpmuMode mode, PpmuIRange iRange, VRange vRange, string clampH, string clampL);

        /// <summary>
        /// 出波功放模块板温度
        /// </summary>
        /// <returns></returns>
        double[] ReadTemperature();
        /// <summary>
        /// 重载：出波功放模块指定通道上模式
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="numberOfSamples"></param>
        /// <param name="intervalTimeUs"></param>
        /// <param name="judgeType"></param>
        /// <param name="measureType"></param>
        /// <param name="binning"></param>
        /// <returns></returns>
        List<SiteInfo> Measure(string[] pinNames, int numberOfSamples, int intervalTimeUs, JudgeType judgeType, MeasureType measureType, BinningInfo binning);
    }

    /// <summary>
    /// PPMUBatch命令集
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IPPMUBatch : IBatch<IPPMUBatch>
    {
        /// <summary>
        /// Batch模式下，设置PPMU数据
        /// </summary>
        /// <param name="ppmuInfo">PPMU数据</param>
        /// <returns>IPPMUBatch</returns>
        IPPMUBatch SetPMU(PpmuInfo ppmuInfo);

        /// <summary>
        /// Batch模式下，设置PPMU电流量程
        /// </summary>
        /// <param name="iRange">电流量程</param>
        /// <returns>IPPMUBatch</returns>
        IPPMUBatch SetIRange(PpmuIRange iRange);

        /// <summary>
        /// Batch模式下，设置PPMU FIMV模式值
        /// </summary>
        /// <param name="startValue">PPMU值</param>
        /// <returns>IPPMUBatch</returns>
        IPPMUBatch SetForce(double startValue);

        /// <summary>
        /// Batch模式下，设置PPMU Mode
        /// </summary>
        /// <param name="mode">PPMU模式</param>
        /// <returns>IPPMUBatch</returns>
        IPPMUBatch SetMode(PpmuMode mode);

        /// <summary>
        /// Batch模式下，设置PPMU作用的Pin
        /// </summary>
        /// <param name="pins">PPMU作用的Pin集合</param>
        /// <returns>IPPMUBatch</returns>
        IPPMUBatch SetPin(params string[] pins);

        /// <summary>
        /// Batch模式下，设置PPMU电压量程
        /// </summary>
        /// <param name="vRange">电压量程</param>
        /// <returns>IPPMUBatch</returns>
        IPPMUBatch SetVRange(VRange vRange);

        /// <summary>
        /// Batch模式下，设置PPMU Clamp值
        /// </summary>
        /// <param name="clampL">CampL值</param>
        /// <param name="clampH">CampH值</param>
        /// <returns>IPPMUBatch</returns>
        IPPMUBatch SetClamp(string clampL, string clampH);

        /// <summary>
        /// Batch模式下，设置PPMU StepCount
        /// </summary>
        /// <param name="stepCount">StepCount值</param>
        /// <returns>IPPMUBatch</returns>
        IPPMUBatch SetStepCount(double stepCount);

        /// <summary>
        /// Batch模式下，设置PPMU StepValue
        /// </summary>
        /// <param name="stepValue">StepValue值</param>
        /// <returns>IPPMUBatch</returns>
        IPPMUBatch SetStepValue(double stepValue);

        /// <summary>
        /// Batch模式下，设置PPMU StepDelay
        /// </summary>
        /// <param name="stepDelay">StepDelay值</param>
        /// <returns>IPPMUBatch</returns>
        IPPMUBatch SetStepDelay(double stepDelay);
    }

    /// <summary>
    /// IPPMUCommandFactory接口
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IPpmuCommandFactory : ICommandFactory<IPpmuHardware>
    {
        #region 属性
        /// <summary>
        /// 任务上下文
        /// </summary>
        IFlowRunnerContext Context { get; }
        #endregion
        
        #region FIMV FVMI的FORCE、CLAMP
        #region FIMV FVMI公共部分的Force命令

        /// <summary>
        /// 设置所有Channels，工作模式，Range和设置值
        /// </summary>
        /// <param name="mode">PpuMode模式</param>
        /// <param name="force">设置的值</param>
        /// <param name="range">量程</param>
        /// <param name="voltageRange">电压量程</param>
        /// <param name="offset">setCommand</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        List<byte> GetForceCmdByAll(PpmuMode mode, double force, PpmuIRange range,VRange voltageRange, bool offset=false);

        /// <summary>
        /// 指定指定Channels，工作模式，Range和Value
        /// </summary>
        /// <param name="channels">指定的通道号</param>
        /// <param name="mode">PpuMode模式</param>
        /// <param name="repeatCount">重复数量</param>
        /// <param name="delayNanoSec">重复延迟</param>
        /// <param name="force">设置的值</param>
        /// <param name="range">量程</param>
        /// <param name="voltageRange">电压量程</param>
        /// <param name="repeatOffset">重复的增量值，第一次疯狂值为force，之后每次为force + repeatOffset</param>
        /// <param name="offset">setCommand</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        List<List<byte>> GetForceCmdsByChannel(int[] channels, PpmuMode mode,  double force, PpmuIRange range, VRange voltageRange, bool offset = false, int repeatCount = 1, int delayNanoSec = 1920, double repeatOffset = 0);

        /// <summary>
        /// 指定指定pinName，工作模式，Range和Value
        /// </summary>
        /// <param name="pinName">指定的Pin名数组</param>
        /// <param name="mode">PpuMode模式</param>
        /// <param name="repeatCount">重复数量</param>
        /// <param name="delayNanoSec">重复延迟</param>
        /// <param name="force">设置的值</param>
        /// <param name="range">量程</param>
        /// <param name="voltageRange">电压量程</param>
        /// <param name="repeatOffset">重复的增量值，第一次疯狂值为force，之后每次为force + repeatOffset</param>
        /// <param name="offset">setCommand</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        List<List<byte>> GetForceCmdsByPinName(string[] pinName, PpmuMode mode, double force, PpmuIRange range, VRange voltageRange, bool offset = false, int repeatCount = 1, int delayNanoSec = 1920, double repeatOffset = 0);
        #endregion

        #region FIMV Clamp命令

        /// <summary>
        /// 获取Clamp命令
        /// </summary>
        /// <param name="clampMode">Clamp模式，支持ClampH和ClampL</param>
        /// <param name="clampValue">输入的Clmap值，如果输入的模式和Clamp模式不匹配将生成异常</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        List<List<byte>> GetClampCmds(PpmuClampMode clampMode, double clampValue);
        #endregion
        #endregion

        #region 设置PPMU

        /// <summary>
        /// 基于PPMU信息对象，获取byte集合的PPMU设置指令
        /// </summary>
        /// <param name="ppmuInfo">PPmu信息</param>
        /// <param name="offset">setCommand</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        List<List<byte>> GetPpmuCmdsByInfo(PpmuInfo ppmuInfo, bool offset);

        /// <summary>
        /// 基于PPMU功能模块的名称，获取byte集合的PPMU设置指令
        /// </summary>
        /// <param name="functionName">功能模块名称</param>
        /// <param name="offset">setCommand</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        List<List<byte>> GetPpmuCmdsByFunctionName(string functionName, bool offset);

        /// <summary>
        /// 获取寄存器标志位
        /// </summary>
        /// <param name="channels">指定的通道号数组</param>
        /// <param name="mode">PpuMode模式</param>
        /// <param name="force">设置的值</param>
        /// <param name="range">量程</param>
        /// <param name="voltageRange">电压量程</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        byte GetPpmuRegFlag(int[] channels, PpmuMode mode, PpmuIRange range, VRange voltageRange, double force);

        /// <summary>
        /// 获取PPMU Setting指令
        /// </summary>
        /// <param name="pinNames">pin名集合</param>
        /// <param name="mode">PPMU模式</param>
        /// <param name="force">Force值</param>
        /// <param name="range">电流量程</param>
        /// <param name="measureMode">测量模式</param>
        /// <param name="delay">测量（Force）延时</param>
        /// <returns>Setting指令</returns>
        List<byte> GetPpmuSettingCmd(
            string[] pinNames,
            PpmuMode mode,
            double force,
            PpmuIRange range,
            PpmuSettingMeasureMode measureMode,
            double delay);

        /// <summary>
        /// Setting完成标记
        /// </summary>
        /// <returns></returns>
        List<byte> GetPpmuSettingMarkCmd();
        #endregion

        #region 触发
        /// <summary>
        /// 设置触发功能
        /// </summary>
        /// <param name="pinNames">指定Pin名集合</param>
        /// <param name="averageCount">取平均值的数量</param>
        /// <param name="delay">设置的延时</param>
        /// <returns>Setting指令</returns>
        List<byte> GetTriggerSettingCmd(string[] pinNames, int averageCount, int delay);

        /// <summary>
        /// 触发读取指令
        /// </summary>
        /// <param name="context">任务上下文</param>
        /// <returns>读取指令</returns>
        List<byte> GetTriggerReadCmd(IFlowRunnerContext context);
        #endregion

        #region Status
        /// <summary>
        /// 基于指定的PinNames，获取ChannelInfo集合的Status指令
        /// </summary>
        /// <param name="pinNames">需要切换的Pin名数组</param>
        /// <returns>PinName和ChannelInfo集合的字典</returns>
        List<IOChannelInfo> GetAllStatusChannelInfoByPinNames(string[] pinNames);
        #endregion

        #region 测量
        /// <summary>
        /// 获取多个点的测量值
        /// </summary>
        /// <param name="times">测量次数</param>
        /// <param name="intervalTime">测量间隔</param>
        /// <param name="updateAPI">是否刷新API中PPMU的StatusRecord</param>
        /// <returns></returns>
        List<byte> GetReadAverageCmd(int times, double intervalTime, bool updateAPI);

        /// <summary>
        /// 获取出波功放模块ICV值类型
        /// </summary>
        /// <param name="channels">0-31 通道号数组</param>
        /// <param name="readTimes">读取次数</param>
        /// <param name="readInterval">读取时间</param>
        /// <param name="measureType">测量类型 VMax = 1, VMin = 2, Average = 3,</param>
        /// <param name="readGroup">组号 0-16</param>
        /// <returns></returns>
        List<byte> GetPPMUReadAnalogCmd(int[] channels, int readTimes, int readInterval, MeasureType measureType, int readGroup = 0);

        /// <summary>
        /// 出波功放模块启动图象采集指令
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="numberOfSamples"></param>
        /// <param name="sampleInterval"></param>
        /// <returns></returns>
        List<byte> GetStartFigureCollectionCmd(int channel, int numberOfSamples, int sampleInterval);

        /// <summary>
        /// 出波功放模块获取数据统计指令
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        List<byte> GetFigureCollectionStatisticCmd(int channel);

        /// <summary>
        /// 出波功放模块获取数据值指令
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        List<byte> GetFigureCollectionValueCmd(int channel, int groupId);
        #endregion

        #region 波形发生器指令
        /// <summary>
        /// 开始信号发生器
        /// </summary>
        /// <param name="signalType"></param>
        /// <param name="frequency"></param>
        /// <param name="amplitude"></param>
        /// <param name="offset"></param>
        /// <param name="dutyRatio"></param>
        /// <param name="channel"></param>
        /// <returns></returns>
        List<byte> GetStartSignalGenneratorConfigCmd(SignalType signalType, double frequency, double amplitude, double offset, double dutyRatio, int channel);

        /// <summary>
        /// 停止信号发生器
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        List<byte> GetStopSignalGenneratorCmd(int channel);
        #endregion
        
        /// <summary>
        /// Pin to Pin模式发送ppmu数据
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="ppmuMode"></param>
        /// <param name="ppmuRange"></param>
        /// <param name="value"></param>
        /// <param name="delayUs"></param>
        /// <returns></returns>
        List<byte> GetPinToPinPpmuSettingCmd(int[] channels, PpmuMode ppmuMode, PpmuIRange ppmuRange, double value, double delayUs);


        /// <summary>
        /// 获取PPMU Clamp指令
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="mode"></param>
        /// <param name="iRange"></param>
        /// <param name="vRange"></param>
        /// <param name="clampH"></param>
        /// <param name="clampL"></param>
        /// <returns></returns>
        List<List<byte>> GetPPMUClampCmd(string[] pinNames, PpmuMode mode, PpmuIRange iRange, VRange vRange, string clampH, string clampL);

        /// <summary>
        /// 获取PPMU OS Pin到Pin的指令
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="mode"></param>
        /// <param name="iRange"></param>
        /// <param name="vRange"></param>
        /// <param name="clampH"></param>
        /// <param name="clampL"></param>
        /// <returns></returns>
        List<List<byte>> GetPPMUOSPinToPinClampCmd(string[] pinNames, PpmuMode mode, PpmuIRange iRange, VRange vRange, string clampH, string clampL);

        /// <summary>
        /// 获取PPMU的ReadCmd
        /// </summary>
        /// <returns></returns>
        List<byte> GetPPMUReadCmd();

        /// <summary>
        /// 获取切换到FVMI模式的FIMV_REG操作
        /// </summary>
        /// <returns></returns>
        List<List<byte>> GetArmForceOffsetParaCmd();
        
        /// <summary>
        /// 生成出波功放FIMV 、 VIMV 设置命令
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="mode"></param>
        /// <param name="force"></param>
        /// <param name="range"></param>
        /// <param name="vRange"></param>
        /// <param name="delayUs"></param>
        /// <param name="testMode"></param>
        /// <param name="otherPinVoltage"></param>
        /// <returns></returns>
        List<byte> GetPPMUSettingCmd(string[] pinNames, PpmuMode mode, double force, PpmuIRange range, VRange vRange, double delayUs, TestMode testMode, double otherPinVoltage);

        /// <summary>
        /// 出波功放模式PPMU Setting指令
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="ppmuMode"></param>
        /// <param name="value"></param>
        /// <param name="ppmuRange"></param>
        /// <param name="delayUs"></param>
        /// <returns></returns>
        List<byte> GetPpmuSettingCmd(string[] pinNames, PpmuMode ppmuMode, double value, PpmuIRange ppmuRange, double delayUs);

    }
}
