using NLog;
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// Pattern序列
    /// </summary>
    [DocBrowsable(DocBrowsableState.Hide)]
    public class PatternOrderInfo : IPatternNameProperty
    {
        #region 成员

        protected static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        #endregion 成员

        #region 属性

        /// <summary>
        /// 设置/获取 PatternName
        /// </summary>
        private string patternName;

        /// <summary>
        ///  设置/获取 PatternName
        /// </summary>
        public string PatternName
        {
            set { patternName = value; }
            get { return patternName; }
        }

        /// <summary>
        /// 设置/获取 PatternType
        /// </summary>
        private PatternType patternType;

        /// <summary>
        /// 设置/获取 PatternType
        /// </summary>
        public PatternType PatternType
        {
            set { patternType = value; }
            get { return patternType; }
        }

        /// <summary>
        /// 设置/获取 DirFlag
        /// </summary>
        private bool dirFlag;

        /// <summary>
        /// 设置/获取 DirFlag
        /// </summary>
        public bool DirFlag
        {
            set { dirFlag = value; }
            get { return dirFlag; }
        }

        /// <summary>
        /// 设置/获取 DicDirection
        /// </summary>
        private Dictionary<string, int> dicDirection;

        /// <summary>
        /// 设置/获取 DicDirection
        /// </summary>
        public Dictionary<string, int> DicDirection
        {
            set { dicDirection = value; }
            get { return dicDirection; }
        }

        /// <summary>
        /// 设置/获取 PreSetting
        /// </summary>
        private byte[] preSetting;

        /// <summary>
        /// 设置/获取 PreSetting
        /// </summary>
        public byte[] PreSetting
        {
            set { preSetting = value; }
            get { return preSetting; }
        }

        /// <summary>
        /// 设置/获取 PreSettingDir
        /// </summary>
        private byte[] preSettingDir;

        /// <summary>
        /// 设置/获取 PreSettingDir
        /// </summary>
        public byte[] PreSettingDir
        {
            set { preSettingDir = value; }
            get { return preSettingDir; }
        }

        /// <summary>
        /// 设置/获取 PreSettingDriverValue
        /// </summary>
        private byte[] preSettingDriverValue;

        /// <summary>
        /// 设置/获取 PreSettingDriverValue
        /// </summary>
        public byte[] PreSettingDriverValue
        {
            set { preSettingDriverValue = value; }
            get { return preSettingDriverValue; }
        }

        /// <summary>
        /// 设置/获取 PreSettingCPLD
        /// </summary>
        private byte[] preSettingCPLD;

        /// <summary>
        /// 设置/获取 PreSettingCPLD
        /// </summary>
        public byte[] PreSettingCPLD
        {
            set { preSettingCPLD = value; }
            get { return preSettingCPLD; }
        }

        /// <summary>
        /// 设置/获取 PatDriver
        /// </summary>
        private byte[] patDriver;

        /// <summary>
        /// 设置/获取 PatDriver
        /// </summary>
        public byte[] PatDriver
        {
            set { patDriver = value; }
            get { return patDriver; }
        }

        /// <summary>
        /// 设置/获取 StartPatternPage
        /// </summary>
        private byte[] startPatternPage;

        /// <summary>
        /// 设置/获取 StartPatternPage
        /// </summary>
        public byte[] StartPatternPage
        {
            set { startPatternPage = value; }
            get { return startPatternPage; }
        }

        /// <summary>
        /// 设置/获取 StartPattern
        /// </summary>
        private byte[] startPattern;

        /// <summary>
        /// 设置/获取 StartPattern
        /// </summary>
        public byte[] StartPattern
        {
            set { startPattern = value; }
            get { return startPattern; }
        }

        /// <summary>
        /// 设置/获取 Start
        /// </summary>
        private byte[] start;

        /// <summary>
        /// 设置/获取 Start
        /// </summary>
        public byte[] Start
        {
            set { start = value; }
            get { return start; }
        }

        /// <summary>
        /// 设置/获取 开启CMP的指令集
        /// </summary>
        private System.Collections.Generic.LinkedList<byte[]> listPatternValidInstruction = new System.Collections.Generic.LinkedList<byte[]>();

        /// <summary>
        /// 设置/获取 开启CMP的指令集
        /// </summary>
        public System.Collections.Generic.LinkedList<byte[]> ListPatternValidInstruction
        {
            set { listPatternValidInstruction = value; }
            get { return listPatternValidInstruction; }
        }

        /// <summary>
        /// 设置/获取 Pattern处理指令
        /// </summary>
        private System.Collections.Generic.LinkedList<byte[]> listPatternStartInstruction = new System.Collections.Generic.LinkedList<byte[]>();

        /// <summary>
        /// 设置/获取 Pattern处理指令
        /// </summary>
        public System.Collections.Generic.LinkedList<byte[]> ListPatternStartInstruction
        {
            set { listPatternStartInstruction = value; }
            get { return listPatternStartInstruction; }
        }

        #endregion 属性

        #region 函数

        public PatternOrderInfo()
        {
        }

        #endregion 函数
    }
}
