/*
 * Runs a test flow over several sites. An ordered list of nodes is executed one by one, and each
 * site is routed to the node it must visit next. Start seeds every site at the first node and
 * invokes each node's test case. From the pass and fail lists it moves the sites that were waiting
 * at that node to the node's pass or fail target. Only the sites now waiting at the next node in
 * the list are enabled; the rest are marked. When the run ends, the sites enabled before the run
 * are restored. GetFailSites and GetSiteNodeSiteNoMsg read the results of the last Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using NLog;

using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives.IxvotorSystem
{
    public class FlowNode
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One entry per site, holding the NodeNo the site waits at and its pass/fail status;
        /// rebuilt on every Start.
        /// </summary>
        private List<NodeSiteInfo> _nodeSiteInfos;
        private List<ItemNode> _itemNodes = new List<ItemNode>();
        private List<SiteInfo> _siteInfos;
        private IFlowRunnerContext _context;
        /// <summary>
        /// Routing log written across Start's loop and read by GetSiteNodeSiteNoMsg. The separate
        /// local log in Start is the one Start returns.
        /// </summary>
        private readonly StringBuilder _sb = new StringBuilder();

        public FlowNode(IFlowRunnerContext context, List<ItemNode> nodeInfos, List<SiteInfo> siteInfos)
        {
            _context = context;
            _itemNodes = nodeInfos;
            _siteInfos = siteInfos;
        }

        private void InitNodeSiteInfos()
        {
            int nodeCount = _itemNodes.Count;
            // This check must come first, because every site is seeded with the first node's
            // number.
            if (nodeCount < 1)
            {
                throw new FlowNodeException(string.Format("结点个数不能小于1,nodeCount={0}", nodeCount));
            }
            // Used only as a set to detect duplicate NodeNo values; the stored value is never
            // read.
            Dictionary<int, int> dicNodeNo = new Dictionary<int, int>();
            _nodeSiteInfos = new List<NodeSiteInfo>();
            foreach (SiteInfo item in _siteInfos)
            {
                var nodeSiteInfo = new NodeSiteInfo();
                nodeSiteInfo.SiteNo = item.No;
                nodeSiteInfo.SiteNodeStatusNo = _itemNodes[0].NodeNo;
                _nodeSiteInfos.Add(nodeSiteInfo);
            }
            for (int i = 0; i < nodeCount; i++)
            {
                if (dicNodeNo.ContainsKey(_itemNodes[i].NodeNo))
                {
                    throw new FlowNodeException(string.Format("节点编号重复，NodeName={0} NodeNo={1}", _itemNodes[i].NodeName, _itemNodes[i].NodeNo));
                }
                else
                {
                    dicNodeNo.Add(_itemNodes[i].NodeNo, int.MinValue);
                }
                if (i == nodeCount - 1) //最后一个节点必须为孤点节点
                {
                    if (_itemNodes[i].NodeType != NodeType.IsolatedPoint)
                    {
                        throw new FlowNodeException(string.Format("最后一个节点不是孤点，NodeName={0} NodeNo={1} NodeType={2}", _itemNodes[i].NodeName, _itemNodes[i].NodeNo, _itemNodes[i].NodeType));
                    }
                }
            }
        }

        /// <summary>
        /// Enables exactly the listed sites and marks every other site. Both LastSiteState and
        /// CurrentSiteState are set, and each channel's result is reset to 0 either way. A null
        /// list means there is no next node, so no site state changes.
        /// </summary>
        private void SiteStateNegation(int[] passSites, StringBuilder sb)
        {
            if (passSites == null)
            {
                return;
            }
            foreach (var siteInfo in _siteInfos)
            {
                int siteNo = siteInfo.No;
                bool? siteState = siteInfo.LastSiteState;
                if (passSites.Contains(siteNo))//enable
                {
                    string message = string.Format("Enable Site={0}", siteNo);

                    sb.AppendLine(message);
                    siteInfo.LastSiteState = true;
                    siteInfo.CurrentSiteState = true;
                    foreach (var channleInfo in siteInfo.Channels)
                    {
                        channleInfo.ResetResult(0);
                    }
                }
                else//mark
                {
                    string message = string.Format("Mark Site={0}", siteNo);
                    sb.AppendLine(message);
                    siteInfo.LastSiteState = false;
                    siteInfo.CurrentSiteState = false;
                    foreach (var channleInfo in siteInfo.Channels)
                    {
                        channleInfo.ResetResult(0);
                    }
                }
            }
        }

        private void UpdateNodeSiteNo(List<int> passSites, List<int> failSites, ItemNode itemNode)
        {
            // Snapshot of the sites waiting at this node, taken before any site moves. Only those
            // sites can be routed by this node; sites waiting elsewhere keep their place.
            List<int> thisNodeBeforeSites = _nodeSiteInfos.FindAll(t => t.SiteNodeStatusNo == itemNode.NodeNo).ToList().Select(t => t.SiteNo).ToList();
            foreach (var nodeSiteInfo in _nodeSiteInfos)
            {
                switch (itemNode.NodeType)
                {
                    case NodeType.IsolatedPoint://独立节点
                        // With a test case, a site reported in both lists goes the pass way
                        // because pass is checked first. A site at this node that is in neither
                        // list stays here, is marked for later nodes, and keeps its status.
                        if (itemNode.TestCase != null)
                        {
                            if (passSites.Contains(nodeSiteInfo.SiteNo) && thisNodeBeforeSites.Contains(nodeSiteInfo.SiteNo))
                            {
                                nodeSiteInfo.SiteNodeStatusNo = itemNode.PassSiteNo;
                                nodeSiteInfo.SiteStatus = itemNode.IsPass;
                            }
                            else if (failSites.Contains(nodeSiteInfo.SiteNo) && thisNodeBeforeSites.Contains(nodeSiteInfo.SiteNo))
                            {
                                nodeSiteInfo.SiteNodeStatusNo = itemNode.FailSiteNo;
                                nodeSiteInfo.SiteStatus = false;
                            }
                        }
                        else//测试项目为null
                        {
                            // Without a test case, every site at this node goes to PassSiteNo with
                            // status IsPass.
                            if (thisNodeBeforeSites.Contains(nodeSiteInfo.SiteNo))
                            {
                                nodeSiteInfo.SiteNodeStatusNo = itemNode.PassSiteNo;
                                nodeSiteInfo.SiteStatus = itemNode.IsPass;
                            }
                            else if (thisNodeBeforeSites.Contains(nodeSiteInfo.SiteNo))
                            {
                                nodeSiteInfo.SiteNodeStatusNo = itemNode.FailSiteNo;
                                nodeSiteInfo.SiteStatus = false;
                            }
                        }
                        break;
                    case NodeType.ForkPoint://分叉节点
                        // A fork only routes sites: pass sites go to PassSiteNo and fail sites to
                        // FailSiteNo, and SiteStatus is left unchanged.
                        if (passSites.Contains(nodeSiteInfo.SiteNo) && thisNodeBeforeSites.Contains(nodeSiteInfo.SiteNo))
                        {
                            nodeSiteInfo.SiteNodeStatusNo = itemNode.PassSiteNo;
                        }
                        else if (failSites.Contains(nodeSiteInfo.SiteNo) && thisNodeBeforeSites.Contains(nodeSiteInfo.SiteNo))
                        {
                            nodeSiteInfo.SiteNodeStatusNo = itemNode.FailSiteNo;
                        }
                        break;
                    case NodeType.UnForkPoint://无状态节点
                        // An unforked node sends every site waiting here to PassSiteNo whatever
                        // the outcome, but still records IsPass or false in SiteStatus.
                        if (thisNodeBeforeSites.Contains(nodeSiteInfo.SiteNo))
                        {
                            nodeSiteInfo.SiteNodeStatusNo = itemNode.PassSiteNo;
                        }
                        else if (thisNodeBeforeSites.Contains(nodeSiteInfo.SiteNo))
                        {
                            nodeSiteInfo.SiteNodeStatusNo = itemNode.FailSiteNo;
                        }
                        if (passSites.Contains(nodeSiteInfo.SiteNo) && thisNodeBeforeSites.Contains(nodeSiteInfo.SiteNo))
                        {
                            nodeSiteInfo.SiteStatus = itemNode.IsPass;
                        }
                        else if (failSites.Contains(nodeSiteInfo.SiteNo) && thisNodeBeforeSites.Contains(nodeSiteInfo.SiteNo))
                        {
                            nodeSiteInfo.SiteStatus = false;
                        }
                        else
                        {
                            if (logger.IsDebugEnabled)
                            {
                                logger.Debug(string.Format("Site={0}  SiteStatus={1}  NodeType={2}", nodeSiteInfo.SiteNo, nodeSiteInfo.SiteStatus, NodeType.UnForkPoint));
                            }
                        }
                        break;
                    default:
                        break;
                }
                string message = string.Format("Site={0}  SiteNodedNo={1}  SiteStatus={2}  NowExecuteNodeNo={3}", nodeSiteInfo.SiteNo, nodeSiteInfo.SiteNodeStatusNo, nodeSiteInfo.SiteStatus, itemNode.NodeNo);
                _sb.AppendLine(message);
            }
        }

        private int[] GetSitesByNodeNo(int nodeIndex)
        {
            // Returns null past the last node, which SiteStateNegation treats as "change nothing".
            if (nodeIndex >= _itemNodes.Count)
            {
                return null;
            }
            int nodeNo = _itemNodes[nodeIndex].NodeNo;
            return _nodeSiteInfos.FindAll(t => t.SiteNodeStatusNo == nodeNo).ToList().Select(t => t.SiteNo).ToArray();
        }

        private void RecoverySiteStatus(int[] beforPassSites, StringBuilder sb)
        {
            sb.AppendLine("RecoverySiteStatus:");
            this.SiteStateNegation(beforPassSites, sb);
        }
        private int[] GetStartBeforPassSites()
        {
            // Only sites whose LastSiteState is exactly true count. Null states are treated as not
            // enabled and end up marked after recovery.
            return _siteInfos.Where(t => t.LastSiteState == true).Select(t => t.No).ToArray();
        }

        /// <summary>
        /// Nodes run strictly in list order; routing only decides which sites are enabled when each
        /// node runs. Example: nodes A(1), B(2), C(3), with sites 1 and 2 starting at node 1. A
        /// fork A sends site 1 to node 2 and site 2 to node 3. B then runs with only site 1
        /// enabled, and once B sends site 1 to node 3, C runs with both sites.
        /// </summary>
        public string Start()
        {
            _sb.Clear();
            StringBuilder sb = new StringBuilder();
            this.InitNodeSiteInfos();
            int[] beforPassSites = this.GetStartBeforPassSites();
            for (int i = 0; i < _itemNodes.Count; i++)
            {
                string message = "execute nodeName=" + _itemNodes[i].NodeName;
                sb.AppendLine(message);
                List<int> passSites = new List<int>();
                List<int> failSites = new List<int>();

                // The test case fills passSites and failSites; a node without a test case leaves
                // both empty.
                _itemNodes[i].TestCase?.Invoke(_context, passSites, failSites);
                this.UpdateNodeSiteNo(passSites, failSites, _itemNodes[i]);
                int[] nextNodeSites = this.GetSitesByNodeNo(i + 1);
                this.SiteStateNegation(nextNodeSites, sb);
                _sb.AppendLine();
                sb.AppendLine();
                // The relay state recorder is re-initialized after every node, including the last.
                _context.RelayStateRecorder.Initialize();
            }

            this.RecoverySiteStatus(beforPassSites, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Requires Start to have run, because the per-site list is built there.
        /// </summary>
        public int[] GetFailSites()
        {
            return _nodeSiteInfos.FindAll(t => t.SiteStatus == false).ToList().Select(t => t.SiteNo).ToArray();
        }

        public string GetSiteNodeSiteNoMsg()
        {
            return _sb.ToString();
        }
    }

    public class FlowNodeException : Exception
    {
        public FlowNodeException(string message)
            : base(message)
        {

        }
    }
}
