/*
 * A property bag for one pattern: its name, file path, starting and current K7 type, signal names,
 * a list of (int, OpCode) pairs, and several int-keyed dictionaries of byte arrays, pattern heads
 * and messages. There is no logic here. Getters return the live collections, so callers who change
 * them change this object, and setters replace the collection reference. Every dictionary except
 * DicPatternMsg starts empty, while DicPatternMsg and SignalNames stay null until assigned.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{

    /// <summary>
    /// 自动编译micro测试文件方法
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public class TrimOrderCompile : IPatternNameProperty
    {
        private string patternName;
        /// <summary>
        /// Null until SignalNames is assigned.
        /// </summary>
        private List<string> signalNames;
        /// <summary>
        /// Null until DicPatternMsg is assigned, unlike the dictionaries below.
        /// </summary>
        private Dictionary<int, string> dicPatternMsg;
        /// <summary>
        /// These dictionaries start empty, so callers can add entries without a null check.
        /// </summary>
        private Dictionary<int, byte[]> dicPatOrders = new Dictionary<int, byte[]>();
        private Dictionary<int, byte[]> dicOrderHead = new Dictionary<int, byte[]>();
        private Dictionary<int, PatternHead> dicPatHead = new Dictionary<int, PatternHead>();
        private Dictionary<int, byte[]> dicPatCompX = new Dictionary<int, byte[]>();
        private Dictionary<int, byte[]> dicPatComp = new Dictionary<int, byte[]>();
        private Dictionary<int, byte[]> dicPatDriver = new Dictionary<int, byte[]>();

        /// <summary>
        /// Patten的名称.
        /// </summary>
        /// <returns>The name.</returns>
        /// <value>名称.</value>
        public string PatternName
        {
            get
            {
                return patternName;
            }
            set
            {
                patternName = value;
            }
        }

        /// <summary>
        /// Patten的文件.
        /// </summary>
        /// <returns>The file path.</returns>
        /// <value>文件路径.</value>
        public string PatternFilePath
        {
            get; set;
        }

        /// <summary>
        /// 原始Pattern的name.
        /// </summary>
        /// <returns>The name origin.</returns>
        /// <value>原始pattern的name.</value>
        public string PatternNameOrigin
        {
            get; set;
        }

        /// <summary>
        /// 原始Patten的Type.
        /// </summary>
        /// <returns>The start K7 type.</returns>
        /// <value>原始的patten的type.</value>
        public K7Type StartK7Type
        {
            get; set;
        }

        /// <summary>
        /// 当前Patten的Type.
        /// </summary>
        /// <returns>The K7 type.</returns>
        /// <value>当前pattern的type.</value>
        public K7Type K7Type
        {
            // Nothing here keeps K7Type and StartK7Type in step; each is set separately.
            get; set;
        }

        /// <summary>
        /// 添加信号名称List.
        /// </summary>
        /// <returns>The signal names.</returns>
        /// <value>信号名称.</value>
        public List<string> SignalNames
        {
            get
            {
                return signalNames;
            }
            set
            {
                signalNames = value;

            }
        }

        /// <summary>
        /// 保存返回的添加用户的说明.
        /// </summary>
        /// <returns>The pattern message.</returns>
        /// <value>说明.</value>
        public Dictionary<int, string> DicPatternMsg
        {
            get
            {
                return dicPatternMsg;
            }

            set
            {
                dicPatternMsg = value;
            }
        }

        /// <summary>
        /// 保存保存编译后Micro.
        /// </summary>
        /// <returns>The pat orders.</returns>
        /// <value>Micro（16进制）.</value>
        public Dictionary<int, byte[]> DicPatOrders
        {
            get
            {
                return dicPatOrders;
            }
            set
            {
                // Assigning null makes the getter return null from then on.
                dicPatOrders = value;
            }
        }

        /// <summary>
        /// Keyed by int like the other dictionaries; the getter returns the stored instance itself.
        /// </summary>
        public Dictionary<int, byte[]> DicOrderHead
        {
            get
            {
                return dicOrderHead;
            }

            set
            {
                dicOrderHead = value;
            }
        }

        public Dictionary<int, PatternHead> DicPatHead
        {
            get
            {
                return dicPatHead;
            }

            set
            {
                dicPatHead = value;
            }
        }

        public Dictionary<int, byte[]> DicPatCompX
        {
            get
            {
                return dicPatCompX;
            }

            set
            {
                dicPatCompX = value;
            }
        }

        public Dictionary<int, byte[]> DicPatComp
        {
            get
            {
                return dicPatComp;
            }

            set
            {
                dicPatComp = value;
            }
        }

        /// <summary>
        /// Starts empty, and unlike the dictionaries it can hold several entries with the same int.
        /// </summary>
        public List<(int, OpCode)> OpCodeTuple { get; set; } = new List<(int, OpCode)>();

        public Dictionary<int, byte[]> DicPatDriver
        {
            get
            {
                return dicPatDriver;
            }

            set
            {
                dicPatDriver = value;
            }
        }

    }

}
