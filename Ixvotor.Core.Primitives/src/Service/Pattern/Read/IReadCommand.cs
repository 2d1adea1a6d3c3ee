using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware.Command.ReadMemory;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Pattern.Read
{
    /// <summary>
    /// BitOrder枚举
    /// </summary>
    public enum BitOrder
    {
        /// <summary>
        /// 低位优先
        /// </summary>
        LSB_FIRST,
        /// <summary>
        /// 高位优先
        /// </summary>
        MSB_FIRST
    }

    /// <summary>
    /// Read命令接口
    /// </summary>
    public interface IReadCommand
    {
        /// <summary>
        /// Burst pattern，并进行数字采集
        /// </summary>
        /// <param name="patternName">pattern名称</param>
        /// <returns></returns>
        DigCapResult DigCap(string patternName, byte[] recvBytes = null);
        /// <summary>
        /// Burst pattern，并进行数字采集
        /// </summary>
        /// <param name="patternName">pattern名称</param>
        /// <param name="startLabel"></param>
        /// <param name="endLabel"></param>
        /// <returns></returns>
        DigCapResult DigCap(string patternName, string startLabel, string endLabel, byte[] recvBytes = null);
        /// <summary>
        /// 获取读内存的寄存器类型
        /// </summary>
        /// <returns></returns>
        ReadMemoryRegisterBase GetReadMemoryRegister();

        /// <summary>
        /// 读取错误信息未指定Plist顺序
        /// </summary>
        /// <param name="patternName">pattern名称</param>
        /// <param name="signalNames">信号数组</param>
        /// <returns></returns>
        Result ReadErrorMemory(string patternName, string[] signalNames, int grabErrorCount = 1, bool isUpdateSiteResult = true, bool readLinesFlag = true,BinningInfo binningInfo=null);
        /// <summary>
        /// 读取错误信息未指定Plist顺序
        /// </summary>
        /// <param name="patternName">pattern名称</param>
        /// <param name="siteArray">site数组</param>
        /// <returns></returns>
        Result ReadErrorMemory(string patternName, int[] siteArray, int grabErrorCount = 1, bool isUpdateSiteResult = true, bool readLinesFlag = true, BinningInfo binningInfo = null);



        /// <summary>.
        /// 指定Acccuration获取Line相应的Cycle
        /// </summary>
        /// <param name="patName"></param>
        /// <param name="listChannel"></param>
        /// <param name="readMemoryFlag"></param>
        /// <param name="grabErrorCount"></param>
        /// <param name="recvBytes"></param>
        /// <param name="defStartAddr"></param>
        /// <param name="readLinesFlag"></param>
        /// <param name="cross"></param>
        /// <returns></returns>
        List<ReadErrorMsg> ReadErrorLog(string patName, List<ChannelInfo> listChannel, ReadMemoryFlag readMemoryFlag, int grabErrorCount, byte[] recvBytes,
            int defStartAddr = 1, bool readLinesFlag = true, int cross = 0);

        /// <summary>
        /// 通过pin频率命令 (板卡PIN脚)
        /// </summary>
        /// <param name="channelArray">通道列表</param>
        /// <param name="frequencyOffset">频率偏移</param>
        /// <param name="t">FVMI-YOFFSET-XDIVIDER-XMULTPIPLEY/FVMV-XOFFSET-YDIVIDER-YMULTPIPLE</param>
        /// <param name="frequencyRange">频率范围（板卡系统可选择范围，1:限制频率200KHz~2GHz 2:限制频率2GHz~4GHz</param>

        List<ChannelInfo> MeasureFrequencyByChannel(int[] channelArray, uint frequencyOffset, double t, FrequencyRange frequencyRange = FrequencyRange.Range200KHzTo2GHz);

        /// <summary>
        /// 通过pin频率命令(信号名称)
        /// </summary>
        /// <param name="pinNameArray">信号名称列表</param>
        /// <param name="frequencyOffset">频率偏移</param>
        /// <param name="t">FVMI-YOFFSET-XDIVIDER-XMULTPIPLEY/FVMV-XOFFSET-YDIVIDER-YMULTPIPLE</param>
        /// <param name="frequencyRange">频率范围（板卡系统可选择范围，1:限制频率200KHz~2GHz 2:限制频率2GHz~4GHz</param>
        List<ChannelInfo> MeasureFrequencyBySignal(string[] pinNameArray, uint frequencyOffset, double t, FrequencyRange frequencyRange = FrequencyRange.Range200KHzTo2GHz);
        /// <summary>
        /// 通过pin频率命令(信号名称)SiteInfo type写入
        /// </summary>
        /// <param name="pinNames">信号名称列表</param>
        /// <param name="frequencyOffset">频率偏移</param>
        /// <param name="t">FVMI-YOFFSET-XDIVIDER-XMULTPIPLEY/FVMV-XOFFSET-YDIVIDER-YMULTPIPLE</param>
        /// <param name="frequencyRange">频率范围（板卡系统可选择范围，1:限制频率200KHz~2GHz 2:限制频率2GHz~4GHz</param>
        List<SiteInfo> MeasureFrequency(string[] pinNames, uint frequencyOffset, double t, bool judge,uint testNo, FrequencyRange frequencyRange = FrequencyRange.Range200KHzTo2GHz);

        /// <summary>
        /// 通过pin频率命令(信号名称)SiteInfo type写入
        /// </summary>
        /// <param name="pinNames">信号名称列表</param>
        /// <param name="frequencyOffset">频率偏移</param>
        /// <param name="t">FVMI-YOFFSET-XDIVIDER-XMULTPIPLEY/FVMV-XOFFSET-YDIVIDER-YMULTPIPLE</param>
        /// <param name="frequencyRange">频率范围（板卡系统可选择范围，1:限制频率200KHz~2GHz 2:限制频率2GHz~4GHz</param>
        void MeasureFrequencyBySignal(string[] pinNames, uint frequencyOffset, double t, uint testNo, FrequencyRange frequencyRange = FrequencyRange.Range200KHzTo2GHz);

        /// <summary>
        /// 通过pin频率命令(板卡PIN脚)SiteInfo type写入
        /// </summary>
        /// <param name="channelArray">通道列表</param>
        /// <param name="frequencyOffset">频率偏移</param>
        /// <param name="t">FVMI-YOFFSET-XDIVIDER-XMULTPIPLEY/FVMV-XOFFSET-YDIVIDER-YMULTPIPLE</param>
        /// <param name="frequencyRange">频率范围（板卡系统可选择范围，1:限制频率200KHz~2GHz 2:限制频率2GHz~4GHz</param>

        List<SiteInfo> MeasureFrequency(int[] channelArray, uint frequencyOffset, double t, bool judge, uint testNo, FrequencyRange frequencyRange = FrequencyRange.Range200KHzTo2GHz);

        /// <summary>
        /// 通过pin频率命令(板卡PIN脚)SiteInfo type
        /// </summary>
        /// <param name="channelArray">通道列表</param>
        /// <param name="frequencyOffset">频率偏移</param>
        /// <param name="t">FVMI-YOFFSET-XDIVIDER-XMULTPIPLEY/FVMV-XOFFSET-YDIVIDER-YMULTPIPLE</param>
        /// <param name="frequencyRange">频率范围（板卡系统可选择范围，1:限制频率200KHz~2GHz 2:限制频率2GHz~4GHz</param>
        void MeasureFrequencyByChannel(int[] channelArray, uint frequencyOffset, double t, uint testNo, FrequencyRange frequencyRange = FrequencyRange.Range200KHzTo2GHz);

        /// <summary>
        /// 获取比特的计数值
        /// </summary>
        /// <param name="patternName">pattern名称</param>
        /// <param name="signalName">信号名称</param>
        /// <param name="capType">捕获类型：CAP0/CAP1/CAP0_NEQ1</param>
        /// <param name="recvBytes">未指定Pattern执行后的返回 固定4字节</param>
        /// <returns></returns>
        List<CaptureResult> CatchBitValue(string patternName, string signalName, string capType, byte[] recvBytes = null);

        /// <summary>
        /// 获取比特指定捕获类型的计数值
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="signalName"></param>
        /// <param name="capType"></param>
        /// <param name="recvBytes"></param>
        /// <returns></returns>
        int[] CatchNumberMethod(string patternName, string signalName, string capType, byte[] recvBytes = null);

        /// <summary>
        /// 获取每个信号中的站点值
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="signalName"></param>
        /// <param name="capType"></param>
        /// <returns></returns>
        List<SiteInfo> CatchSiteValueByPinName(string patternName, string signalName, string capType);

        /// <summary>
        /// 清除Capture和Memory
        /// </summary>
        void ClearCaptureMemory();
        /// <summary>
        /// 获取Pattern错误数，(Pattern执行无XZ区别)
        /// </summary>
        /// <param name="k7Index"></param>
        /// <returns></returns>
        uint GetErrorCycleCount(int k7Index);

    }
}
