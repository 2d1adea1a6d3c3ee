using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Enums
{
    /// <summary>
    /// 通信工作模式
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public enum CommunicateWorkMode
    {
        /// <summary>
        /// 离线模式
        /// </summary>
        Offline = 0x0,
        /// <summary>
        /// Tcp模式
        /// </summary>
        Tcp = 0x1,
        /// <summary>
        /// Udp模式
        /// </summary>
        Udp = 0x2
    }
}
