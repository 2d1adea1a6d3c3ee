namespace Ixvotor.Core.Primitives.IxvotorSystem
{
    /// <summary>
    /// 供TestLoop、RetryTesting在测试时对某个节点进行测试时使用，存储节点编号和工位测试状态.
    /// </summary>
    public class NodeSiteInfo
    {
        /// <summary>
        /// 节点编号.
        /// </summary>
        public int SiteNodeStatusNo { get; set; }
        /// <summary>
        /// 工位编号.
        /// </summary>
        public int SiteNo { get; set; }
        /// <summary>
        /// 工位当前状态.
        /// </summary>
        public bool SiteStatus { get; set; }
    }
}
