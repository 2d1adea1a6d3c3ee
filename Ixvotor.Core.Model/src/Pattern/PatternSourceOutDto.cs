/*
 * Describes an already loaded pattern by name, load order number, load time text and dynamic flag;
 * the type holds data only, with a parameterless constructor.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// 已经加载过的Pattern
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public class PatternSourceOutDto : IPatternNameProperty
    {
        public PatternSourceOutDto() { }

        /// <summary>
        /// Pattern加载的进度编号
        /// </summary>
        public int PatternIndex { get; set; }

        /// <summary>
        /// 加载时间点
        /// </summary>
        public string LoadTime { get; set; }

        /// <summary>
        /// Pattern名字
        /// </summary>
        public string PatternName { get; set; }

        public bool IsDynamic { get; set; }
    }
}
