using System;
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// Pattern命令
    /// </summary>
    [DocBrowsable(DocBrowsableState.Hide)]
    public class PatternLineMsg : ICloneable
    {
        /// <summary>
        /// 获取设置Pattern 关键词
        /// </summary>
        public OpCode PatternKeyWord { get; set; }

        /// <summary>
        /// 获取设置Pattern关键词的参数
        /// </summary>
        public int KeyWordValue { get; set; } = 1;

        /// <summary>
        /// 获取设置　采用的数组
        /// </summary>
        public List<char> Msg { get; set; } = new List<char>();

        /// <summary>
        /// 获取设置采用采集数据
        /// </summary>
        public string CapValue { get; set; }

        /// <summary>
        /// 获取设置cycle
        /// </summary>
        public int Cycle { get; set; }

        /// <summary>
        /// 获取设置 在驱动单元中cycle序列
        /// </summary>
        public int ClientCycle { get; set; }

        /// <summary>
        /// 获取设置 行索引
        /// </summary>
        public int RowIndex { get; set; }

        /// <summary>
        /// 获取设置重复执行
        /// </summary>
        public int Repeat { get; set; } = 1;

        /// <summary>
        /// 获取设置重复执行
        /// </summary>
        public int RepeatedRowIndex { get; set; } = -1;

        public PatternLineMsg()
        {
        }

        /// <summary>
        /// 制作浅拷贝
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Shallow copy: Msg is shared with the original, and ClientCycle is not copied, so it
            // stays 0.
            return new PatternLineMsg() { PatternKeyWord = PatternKeyWord, KeyWordValue = KeyWordValue, CapValue = CapValue, Msg = Msg, Cycle = Cycle, RowIndex = RowIndex, Repeat = Repeat, RepeatedRowIndex = RepeatedRowIndex };
        }
    }
}
