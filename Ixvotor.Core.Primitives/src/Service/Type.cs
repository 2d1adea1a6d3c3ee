using System;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Primitives.Service
{
    /// <summary>
    /// 相关电平类型
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// VIH
        /// </summary>
        VIH,
        /// <summary>
        /// VIL
        /// </summary>
        VIL,
        /// <summary>
        /// VOH
        /// </summary>
        VOH,
        /// <summary>
        /// VOL
        /// </summary>
        VOL
    }
}
