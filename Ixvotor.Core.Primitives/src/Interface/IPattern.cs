using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Service.Pattern;
using Ixvotor.Core.Primitives.Service.Pattern.Read;

namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// 
    /// </summary>
    public interface IPattern : IService<Service.Pattern.IPatternCommandFactory, IPatternHardware>
    {
        /// <summary>
        /// 
        /// </summary>
        IACTiming ACTiming { get; }

        /// <summary>
        /// 
        /// </summary>
        IDCLevel DCLevel { get; }

        /// <summary>
        /// The PatternInfo object manager
        /// </summary>
        /// <param name="patternName">克隆的pattern名</param>
        /// <returns></returns>
        PatternInfo Clone(string patternName);

        /// <summary>
        /// 该方法将指定的值加载到由其操作码指定的Label的内存中，并将其应用到整个测试过程。然后可以从该功能返回修改后的模式数据。
        /// </summary>
        /// <param name="patternName">要修改的pattern名</param>
        /// <param name="pinName">要修改的Pin名</param>
        /// <param name="siteNumber">要修改的Site已启用的数量</param>
        /// <param name="opcode"></param>
        /// <param name="updateValue">修改改值要为已启用的Site配置该值，需至少提供一个进行修改,要修改指定的Site，需传入不为 null 的值</param>
        void Update
        (
            string patternName,
            string pinName,
            int siteNumber,
            OpCode opcode,
            char[] updateValue
        );

        /// <summary>
        /// 修改向量，如果操作码不存在或Site未启用，则会抛出异常
        /// </summary>
        /// <param name="patternName">要修改的pattern名</param>
        /// <param name="pinName">要修改的Pin名</param>
        /// <param name="siteNumber">要修改的Site已启用的数量</param>
        /// <param name="startLine">要修改的首行</param>
        /// <param name="updateDepth">要修改的深度 当updateDepth不为1时，修改临近行会覆盖已配置的行</param>
        /// <param name="updateValue">修改改值要为已启用的Site配置该值，需至少提供一个进行修改,要修改指定的Site，需传入不为 null 的值</param>
        void Update(
            string patternName,
            string pinName,
           int siteNumber,
            int startLine,
            int updateDepth,
            char[] updateValue
        );

        /// <summary>
        /// 修改向量，如果操作码不存在或Site未启用，则会抛出异常
        /// </summary>
        /// <param name="patternName">要修改的pattern名</param>
        /// <param name="pinName">要修改的Pin名</param>
        /// <param name="siteNumber">要修改的Site已启用的数量</param>
        /// <param name="opcode"></param>
        /// <param name="updateValue">修改改值要为已启用的Site配置该值，需至少提供一个进行修改,要修改指定的Site，需传入不为 null 的值</param>
        void Update
        (
            string patternName,
            string pinName,
            int siteNumber,
            OpCode opcode,
            long updateValue
        );

        /// <summary>
        /// 
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="pinName"></param>
        /// <param name="site"></param>
        /// <param name="numberLine"></param>
        /// <param name="trimValue"></param>
        void UpdatePatternCache(
            string patternName,
            string pinName,
            int site,
            int numberLine,
            char trimValue);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="pinName"></param>
        /// <param name="site"></param>
        /// <param name="numberLines"></param>
        /// <param name="trimValues"></param>
        void UpdatePatternCache(
            string patternName,
            string pinName,
            int site,
            int[] numberLines,
            char[] trimValues);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="pinName"></param>
        /// <param name="site"></param>
        /// <param name="opCode"></param>
        /// <param name="trimValues"></param>
        void UpdatePatternCache(
            string patternName,
            string pinName,
            int site,
            OpCode opCode,
            char[] trimValues);

        /// <summary>
        /// 
        /// </summary>
        void RefreshPatternMemory();

        /// <summary>
        /// 刷新所有pattern
        /// </summary>
        void Refresh();

        /// <summary>
        /// Refreshes only the part of the named pattern that the opcode points to, instead of every
        /// pattern.
        /// </summary>
        void Refresh(string patternName, OpCode opcode);

        /// <summary>
        /// Runs the pattern and returns its result. By default it waits for halt and clears the
        /// fail flag first; clearAllDelay only matters when fail history is cleared.
        /// </summary>
        Result Burst(string patternName, string[] pinNames, int failHistoryDepth = 1, bool haltWait = true, bool clearFailHistory = false, int clearAllDelay = 10, bool clearFailFlag = true);

        /// <summary>
        /// Runs the pattern without collecting a result; with haltWait false it returns before the
        /// pattern halts.
        /// </summary>
        void Burst(string patternName, bool haltWait = true);

        /// <summary>
        /// Same as the burst above, but runs only between startLabel and endLabel.
        /// </summary>
        Result Burst(string patternName, string[] signalNames, string startLabel, string endLabel, int failHistoryDepth = 1, bool haltWait = true, bool clearFailHistory = false, int clearAllDelay = 10, bool clearFailFlag = true);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="signalNames"></param>
        /// <returns></returns>
        Dictionary<int, bool> Burst(string patternName, List<string> signalNames);

        /// <summary>
        /// Starts the pattern without waiting for it to halt or reading any result.
        /// </summary>
        void StartPattern(string patternName);

        /// <summary>
        /// Returns raw memory bytes for each key of the named pattern.
        /// </summary>
        Dictionary<string, byte[]> ReadRAMMemory(IFlowRunnerContext context, string patternName);

        /// <summary>
        /// 判定Label的结果
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="pinName"></param>
        /// <param name="testNo"></param>
        /// <param name="grabErrorCount"></param>
        /// <param name="isUpdateSiteResult"></param>
        /// <param name="readLinesFlag"></param>
        /// <returns></returns>
        Result GetPatternResult(string patternName, string pinName, uint testNo, int grabErrorCount = 1, bool isUpdateSiteResult = true, bool readLinesFlag = true);

        /// <summary>
        /// 频率测量
        /// </summary>
        /// <param name="pinNames">pin名数组</param>
        /// <param name="sampling">设置的采样</param>
        /// <param name="period">设置的采样周期</param>
        /// <param name="frequencyRange">设置为Normal FreRange = 1 ，设置为High FreRange = 2</param>
        /// <param name="judge">是否判定</param>
        /// <param name="testNo">测试项编号</param>
        List<SiteInfo> MeasureFrequency(
            string[] pinNames,
            uint sampling,
            double period,
            bool judge,
            uint testNo,
            FrequencyRange frequencyRange = FrequencyRange.Normal);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="pinNames"></param>
        /// <param name="opcode"></param>
        /// <returns></returns>
        List<CaptureResult> CaptureFailedCycle(string patternName, string[] pinNames, OpCode opcode);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="pinName"></param>
        /// <param name="siteNumber"></param>
        /// <param name="startLine"></param>
        /// <param name="updateDepth"></param>
        /// <param name="updateValue"></param>
        [DocBrowsable(DocBrowsableState.Never)]
        void ModifyVectorData(string patternName, string pinName, int siteNumber, int startLine, int updateDepth, char[] updateValue);


        /// <summary>
        /// 
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="pinName"></param>
        /// <param name="siteNumber"></param>
        /// <param name="opcode"></param>
        /// <param name="updateValue"></param>
        [DocBrowsable(DocBrowsableState.Never)]
        void ModifyVectorData(string patternName, string pinName, int siteNumber, OpCode opcode, char[] updateValue);

        /// <summary>
        /// 
        /// </summary>
        [DocBrowsable(DocBrowsableState.Never)]
        void FlushVectorData();

        /// <summary>
        /// Starts a free-running clock with the given period on the pins; abort with the same
        /// period and pins.
        /// </summary>
        void StartClockGeneration(double period, params string[] pinNames);

        /// <summary>
        /// Stops a clock started with StartClockGeneration; pass the same period and pins.
        /// </summary>
        void AbortClockGeneration(double period, params string[] pinNames);

        /// <summary>
        /// Starts a clock on the pins without passing a period.
        /// </summary>
        void StartClockGeneration(params string[] pinNames);

        /// <summary>
        /// Stops a clock started without a period.
        /// </summary>
        void AbortClockGeneration(params string[] pinNames);

        /// <summary>
        /// Keeps the pins driven until AbortKeepAlive is called with the same pins.
        /// </summary>
        void StartKeepAlive(params string[] pinNames);

        /// <summary>
        /// Releases pins driven by StartKeepAlive.
        /// </summary>
        void AbortKeepAlive(params string[] pinNames);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="patternName"></param>
        /// <returns></returns>
        DigCapResult DigCap(string patternName);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="startLabel"></param>
        /// <param name="endLabel"></param>
        /// <returns></returns>
        DigCapResult DigCap(string patternName, string startLabel, string endLabel);
    }
}
