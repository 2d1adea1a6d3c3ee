using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model
{
    /// <summary>
    /// 格式化接口
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IFormatter
    {
        /// <summary>
        /// Format
        /// </summary>
        /// <param name="separator"></param>
        /// <returns></returns>
        string Format(char separator = ',');
    }
}
