using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// Pattern规则定义
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public class PatternRules
    {
        /// <summary>
        /// 用于Pattern文件搜索的正则表达式
        /// </summary>
        public const string PatternJsonFileRule = ".*_K7U[0-9]_[0-9][0-9]*.json";

        /// <summary>
        /// 用于Pattern加载时用于替换得到Pattern模板名
        /// </summary>
        public const string PatternReplaceEnd = "_K7U[0-9]_[0-9][0-9]*";
    }
}
