using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model
{
    /// <summary>
    /// 文档中没显示
    /// 文档显示位置：(defau
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public enum IxvotorCodeLifetime
    {
        /// <summary>
        /// 单例模式
        /// </summary>
        Singleton,
        /// <summary>
        /// 瞬时模式
        /// </summary>
        Transient,
        Simple = Singleton
    }
}
