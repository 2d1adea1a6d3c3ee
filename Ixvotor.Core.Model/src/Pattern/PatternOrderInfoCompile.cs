using NLog;
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// 编译需要的PatternOrderInfo
    /// </summary>
    [DocBrowsable(DocBrowsableState.Hide)]
    public class PatternOrderInfoCompile : IPatternNameProperty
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

        #endregion 属性

        #region 函数

        public PatternOrderInfoCompile()
        {
        }

        #endregion 函数
    }
}
