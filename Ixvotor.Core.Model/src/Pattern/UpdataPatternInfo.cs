/*
 * Records a single bit value for one channel at a pattern line, tagged with a type character.
 * Instances compare by NumberLine alone, so a list of them sorts by line.
 */
using System;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public class UpdataPatternInfo : IComparable<UpdataPatternInfo>
    {
        #region Private Fields

        private int _channel;
        private int _numberLine; 
        private bool _bit;
        private char _type;

        #endregion

        #region Public Properties

        public int Channel
        {
            get { return _channel; }
            set { _channel = value; }
        }

        public int NumberLine
        {
            get { return _numberLine; }
            set { _numberLine = value; }
        }

        public bool Bit
        {
            get { return _bit; }
            set { _bit = value; }
        }

        /// <summary>
        /// 'C':比较   'B' 断点   'T' label
        /// </summary>
        /// <returns>The type.</returns>
        public char Type
        {
            get { return _type; }
            set { _type = value; }
        }
        #endregion

        #region Contrustor
        /// <summary>
        /// Type is not set here and stays '\0'.
        /// </summary>
        public UpdataPatternInfo(int channel, int numberLine, bool bit)
        {
            _channel = channel;
            _numberLine = numberLine;
            _bit = bit;
        }

        /// <summary>
        /// Leaves every field at its default: 0, false and '\0'.
        /// </summary>
        public UpdataPatternInfo() { }
        #endregion

        #region Implementation of IComparable

        /// <summary>
        /// Channel, Bit and Type are ignored, so two entries on the same line compare equal, and
        /// List.Sort may leave them in any order. A null other counts as smaller, so nulls sort
        /// first.
        /// </summary>
        public int CompareTo(UpdataPatternInfo other)
        {
            if (other == null)
            {
                return 1;
            }

            return this.NumberLine.CompareTo(other.NumberLine);
        }
        #endregion
    }
}
