/*
 * Describes one node of a test flow: its number, the node numbers to branch to on pass and on
 * fail, a name, a NodeType, a pass flag, and the action to run with a runner context and two
 * integer lists. Three constructors fill these fields for fork, isolated and unforked nodes. The
 * parameterless constructor leaves every property at its default, so TestCase stays null until it
 * is set.
 */
using System;
using System.Collections.Generic;

namespace Ixvotor.Core.Primitives.IxvotorSystem
{
    /// <summary>
    /// 工位上节点信息.
    /// </summary>
    public class ItemNode
    {
        /// <summary>
        /// 节点序号.
        /// </summary>
        public int NodeNo { get; set; }
        /// <summary>
        /// Fork Pass工位.
        /// </summary>
        public int PassSiteNo { get; set; }
        /// <summary>
        /// Fork Fail工位.
        /// </summary>
        public int FailSiteNo { get; set; }
        /// <summary>
        /// 节点名称.
        /// </summary>
        public string NodeName { get; set; }
        /// <summary>
        /// 该工位上节点类型.
        /// </summary>
        public NodeType NodeType { get; set; }
        /// <summary>
        /// 该工位上对应的Action.
        /// </summary>
        public Action<IFlowRunnerContext, List<int>, List<int>> TestCase { get; set; }
        /// <summary>
        /// 判断本工位测试是否Pass.
        /// </summary>
        public bool IsPass { get; set; }

        /// <summary>
        /// 实例化ItemNode.
        /// </summary>
        public ItemNode()
        {
        }

        /// <summary>
        /// 分叉节点使用.
        /// </summary>
        public ItemNode(int nowNodeNo, int passSiteNo, int failSiteNo, string nodeName, Action<IFlowRunnerContext, List<int>, List<int>> testCase, NodeType nodeType = NodeType.ForkPoint)
        {
            // Only this constructor takes the name from the caller, and it leaves IsPass at false.
            NodeNo = nowNodeNo;
            PassSiteNo = passSiteNo;
            FailSiteNo = failSiteNo;
            NodeName = nodeName;
            NodeType = nodeType;
            TestCase = testCase;
        }

        /// <summary>
        /// 孤立节点使用.
        /// </summary>
        public ItemNode(int nowNodeNo, bool isPass, Action<IFlowRunnerContext, List<int>, List<int>> testCase, NodeType nodeType = NodeType.IsolatedPoint)
        {
            NodeNo = nowNodeNo;
            // An isolated node sets both branch targets to its own number, so PassSiteNo,
            // FailSiteNo and NodeNo are all equal.
            PassSiteNo = nowNodeNo;
            FailSiteNo = nowNodeNo;
            NodeType = nodeType;
            IsPass = isPass;
            TestCase = testCase;
            // The generated name joins the enum name and the number; for example, IsolatedPoint
            // with number 7 gives "IsolatedPoint_7".
            NodeName = $"{nodeType}_{nowNodeNo}";
        }

        /// <summary>
        /// 非分叉节点使用.
        /// </summary>
        public ItemNode(int nowNodeNo, bool isPass, int passSiteNo, int failSiteNo, Action<IFlowRunnerContext, List<int>, List<int>> testCase, NodeType nodeType = NodeType.UnForkPoint)
        {
            NodeNo = nowNodeNo;
            PassSiteNo = passSiteNo;
            FailSiteNo = failSiteNo;
            NodeType = nodeType;
            TestCase = testCase;
            IsPass = isPass;
            // The name follows the same pattern as for isolated nodes; for example, UnForkPoint
            // with number 3 gives "UnForkPoint_3".
            NodeName = $"{nodeType}_{nowNodeNo}";
        }
    }
}
