/*
 * Carries CRC-related state for one pattern on one slot: the pattern name, start block, depth, an
 * integer mode code, and two lists of byte arrays, CRC and Expected. Each property is a plain
 * get/set over a backing field with no validation. Both lists start empty rather than null. Their
 * setters replace the list object, so code still holding the old list no longer sees what this
 * context holds.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// Pattern CRC上下文
    /// </summary>
    [DocBrowsable(DocBrowsableState.Hide)]
    public sealed class PatternCrcContext
    {
        /// <summary>
        /// Pattern名
        /// </summary>
        private string patternName = "patternName";
        private List<byte[]> _CRC = new List<byte[]>();
        /// <summary>
        /// Pattern名
        /// </summary>
        public string PatternName
        {
            // Until it is assigned, PatternName returns the literal text "patternName" rather than
            // null.
            set { patternName = value; }
            get { return patternName; }
        }

        /// <summary>
        /// 起始块
        /// </summary>
        private int startBlock;

        /// <summary>
        /// 起始块
        /// </summary>
        public int StartBlock
        {
            set { startBlock = value; }
            get { return startBlock; }
        }

        /// <summary>
        /// Deep
        /// </summary>
        private int deep;
        /// <summary>
        /// Deep
        /// </summary>
        public int Deep
        {
            set { deep = value; }
            get { return deep; }
        }



        public List<byte[]> CRC
        {
            set { _CRC = value; }
            get { return _CRC; }
        }


        private int slotNo;

        /// <summary>
        /// 槽号
        /// </summary>
        public int SlotNo
        {
            set { slotNo = value; }
            get { return slotNo; }
        }

        /// <summary>
        /// 1-FVMI_20NA...
        /// </summary>
        private int type;

        /// <summary>
        /// 模式
        /// </summary>
        public int Type
        {
            // Type is stored as a raw int. Nothing here limits it to known mode codes.
            set { type = value; }
            get { return type; }
        }


        private List<byte[]> expected = new List<byte[]>();

        public List<byte[]> Expected
        {
            set { expected = value; }
            get { return expected; }
        }
    }
}
