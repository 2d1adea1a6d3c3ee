using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Pattern.Trim
{
    /// <summary>
    /// TrimOrder命令接口
    /// </summary>
    public interface ITrimCommand
    {

        /// <summary>
        /// 更新Opcode对应行值
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="opCode"></param>
        /// <param name="trimValue"></param>
        void UpdateCompare(string patternName, string pinName, int site, OpCode opCode, char[] trimValue);

        /// <summary>
        /// 更新区间行值
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="startLine"></param>
        /// <param name="deep"></param>
        /// <param name="trimValue"></param>
        void UpdateCompare(string patternName, string pinName, int site, int startLine, int deep, char[] trimValue);

        /// <summary>
        /// 将2set缓存的替换value值 刷新到pin db
        /// </summary>
        void RefreshCompare();

        /// <summary>
        /// 更新pin db中替换char类型value值
        /// </summary>
        void UpdatePatternCache(string patternName, string pinName, int site, int numberLine, char trimValue);

        /// <summary>
        /// 更新pin db中替换单值
        /// </summary>
        void UpdatePatternCache(string patternName, string pinName, int site, int[] numberLine, char[] trimValue, bool isOpcode = false);

        /// <summary>
        /// 更新pin db中替换opcode对应行值
        /// </summary>
        void UpdatePatternCache(string patternName, string pinName, int site, OpCode opCode, char[] trimValue);

        /// <summary>
        /// 刷新修调值至pattern链表
        /// </summary>
        void RefreshPatternMemory();
        /// <summary>
        /// 更新opcode对应行值
        /// </summary>
        /// <param name="patternName">pattern名称</param>
        /// <param name="opCode">opcode</param>
        /// <param name="trimValue">修调值</param>
        /// <returns></returns>
        List<List<byte>> Update(string patternName, string pinName, int site, OpCode opCode, char[] trimValue);
        /// <summary>
        /// 操作区间
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="startLine"></param>
        /// <param name="deep"></param>
        /// <param name="trimValue"></param>
        /// <returns></returns>
        List<List<byte>> Update(string patternName, string pinName, int site, int startLine, int deep, char[] trimValue);

        /// <summary>
        /// 刷新pattern修调信息
        /// </summary>
        /// <returns></returns>
        List<List<byte>> Refresh();

        /// <summary>
        /// 对比Trim.fdf 文件预期和pattern内存修调结果否一致,pattern执行之后
        /// </summary>
        /// <param name="patternName"></param>
        /// <returns></returns>
        Dictionary<string, bool> CheckTrimUpdate(string patternName);

        /// <summary>
        /// 单列修改并发送Trim信息
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="signalName"></param>
        /// <param name="numberLine"></param>
        /// <param name="trimValue"></param>
        void TrimChangeSingleColumn(string patternName, string signalName, int site, int[] numberLine, long trimValue);
        /// <summary>
        /// 指定opcode修改单个column
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="signalName"></param>
        /// <param name="opCode"></param>
        /// <param name="trimValue"></param>
        void TrimChangeSingleColumnWithOpCode(string patternName, string signalName, int site, OpCode opCode, long trimValue);

        /// <summary>
        /// 针对一组opcode修改单个column
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="signalName"></param>
        /// <param name="opCode"></param>
        /// <param name="trimValue"></param>
        void TrimChangeSingleColumnWithOpCode(string patternName, string signalName, int site, IList<OpCode> opCode, long trimValue);

        /// <summary>
        /// 替换修调值发送 
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="opCode"></param>
        List<List<byte>> SendTrimInfoWithOpcode(string patternName, OpCode opCode);

        /// <summary>
        /// Overload taking several opcodes at once, so one call returns the commands for all of
        /// them.
        /// </summary>
        List<List<byte>> SendTrimInfoWithOpcode(string patternName, IList<OpCode> opCode);        

        /// <summary>
        /// 替换修调值发送 
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="numberLine"></param>
        List<List<byte>> SendTrimInfo(string patternName, int[] numberLine);
    }
}
