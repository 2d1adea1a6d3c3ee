namespace Ixvotor.Core.Common.Attributes
{
    /// <summary>
    /// Whether a type or member shows in the generated user documentation.
    /// </summary>
    public enum DocBrowsableState
    {
        /// <summary>
        /// Never documented.
        /// </summary>
        Never = 0,

        /// <summary>
        /// Hidden from the documentation index.
        /// </summary>
        Hide = 1,
        Hidden = Hide
    }
}
