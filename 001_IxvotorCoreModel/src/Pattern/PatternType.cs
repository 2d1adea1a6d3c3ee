using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum PatternType
    {
        /// <summary>
        /// Onor is 0 and is the default.
        /// </summary>
        Onor = 0,
        Ram = 1
    }
}
