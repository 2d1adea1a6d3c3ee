/*
 * None is 0, N is 1 and P is 2 by implicit numbering.
 */
namespace Ixvotor.Core.Model.ChannelMap
{
    /// <summary>
    /// 只有正常二进制二分法参与此枚举
    /// </summary>
    public enum PinNPType
    {
        None = 0,
        N,
        P
    }
}
