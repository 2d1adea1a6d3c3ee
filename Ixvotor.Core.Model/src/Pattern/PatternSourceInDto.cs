/*
 * Carries a pattern's name and its dynamic and select flags as input data; the type has no
 * behaviour beyond its properties.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// Pattern加载到ATE中的情况
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public class PatternSourceInDto : IPatternNameProperty
    {
        public PatternSourceInDto() { }
        /// <summary>
        /// Pattern名字
        /// </summary>
        public string PatternName { get; set; }

        public bool IsDynamic { get; set; }

        public bool HasSelect { get; set; }
    }
}
