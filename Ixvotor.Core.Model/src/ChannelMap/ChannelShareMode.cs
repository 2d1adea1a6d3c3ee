namespace Ixvotor.Core.Model.ChannelMap
{
    /// <summary>
    /// Channel与Site的共享模式
    /// </summary>
    public enum ChannelShareMode : ushort
    {
        /// <summary>
        /// 单Site使用独立的通道：Channel(0)=Site(0),Channel(2)=Site(1)
        /// </summary>
        Per_Site = 0,
        /// <summary>
        /// 多Site公用同一个通道：Channel(0)=Site(0),Channel(0)=Site(1)
        /// </summary>
        Multi_Sites = 1,
        /// <summary>
        /// 所有Site均使用同一个通道：Channel(0)=All Site
        /// </summary>
        All_Sites = 2
    }
}
