/*
 * Tcp is 0 and Udp is 1 here, while CommunicateWorkMode gives them 1 and 2.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Enums
{
    /// <summary>
    /// 文档中没显示
    /// 文档显示位置：(defau
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public enum SocketProtocol
    {
        Tcp,
        Udp
    }
}
