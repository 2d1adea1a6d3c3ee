using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Primitives.Service.DcLevel
{
    /// <summary>
    /// DcLevel数据类型
    /// </summary>
    public enum DcLevelDataType
    {
        /// <summary>
        /// VIH数据
        /// </summary>
        VIH,
        /// <summary>
        /// VIL数据
        /// </summary>
        VIL,
        /// <summary>
        /// VOHVOL数据
        /// </summary>
        VOHVOL
    }
}
