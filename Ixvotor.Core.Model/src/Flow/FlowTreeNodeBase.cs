/*
 * Shared base of every flow tree node: identity, order, name, marking, condition, and parent and
 * child links, plus the tree walks built on them. Whether a node is enabled is derived, not
 * stored. Every node from the root down to this one must be unmarked, and its stored condition
 * result must be true. That result is written by EvalCondition or copied by
 * UpdatePayloadFieldsFrom. Copying takes the payload fields and deep-clones the children through
 * each subclass's Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Common.Expressions;

namespace Ixvotor.Core.Model.Flow
{
    public abstract class FlowTreeNodeBase : ICopiable<FlowTreeNodeBase>
    {
        public abstract bool IsRoot { get; }

        public abstract bool IsLeaf { get; }

        public abstract FlowTreeNodeBase Clone();

        /// <summary>
        /// 节点引用的GUID.
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// 执行顺序(序号).
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 名称.
        /// </summary>            
        public virtual string Name { get; set; }

        /// <summary>
        /// 是否标记(不执行).
        /// </summary>
        public bool IsMarked { get; set; }

        /// <summary>
        /// 标记词(多个词之间以逗号隔开).
        /// </summary>            
        public string Tag { get; set; }

        /// <summary>
        /// 执行条件(启用标记表达式).
        /// </summary>            
        public virtual string Condition { get; set; }

        /// <summary>
        /// 备注.
        /// </summary>   
        public string Comment { get; set; }

        /// <summary>
        /// 父节点.
        /// </summary>
        public FlowTreeNodeBase Parent { get; protected set; }

        /// <summary>
        /// 子节点.
        /// </summary>
        public List<FlowTreeNodeBase> Children { get; }

        /// <summary>
        /// 所有祖先节点(从根节点-->父节点).
        /// </summary>            
        public IEnumerable<FlowTreeNodeBase> Ancestors { get { return this.Parent?.Ancestors.Union(new[] { this.Parent }) ?? new List<FlowTreeNodeBase>(); } }

        /// <summary>
        /// 所有祖先节点及自身.
        /// </summary>
        public IEnumerable<FlowTreeNodeBase> AncestorsAndSelf { get { return this.Ancestors.Union(new[] { this }); } }

        /// <summary>
        /// 所有的后代节点.
        /// </summary>
        public IEnumerable<FlowTreeNodeBase> Descendants { get { return this.Children.Union(this.Children.SelectMany(t => t.Descendants)); } }

        /// <summary>
        /// 所有的后代节点及自身.
        /// </summary>
        public IEnumerable<FlowTreeNodeBase> SelfAndDescendants { get { return new[] { this }.Union(this.Descendants); } }

        /// <summary>
        /// 启用条件判定结果.
        /// </summary>
        /// <value><c>true</c> if this instance is condition satisfy; otherwise, <c>false</c>.</value>
        public bool IsConditionSatisfy { get; private set; }

        /// <summary>
        /// 是否被启用(如果自身或其祖先被标记为未启用或不满足条件则不被启用).
        /// </summary>
        public bool IsEnabled { get { return this.AncestorsAndSelf.All(t => !t.IsMarked && t.IsConditionSatisfy); } }

        /// <summary>
        /// Each node gets a fresh Guid, empty strings instead of nulls, and IsConditionSatisfy set
        /// to true, so it counts as satisfied until its condition is evaluated. The new node is not
        /// added to the parent's Children.
        /// </summary>
        public FlowTreeNodeBase(FlowTreeNodeBase parent)
        {
            this.Guid = Guid.NewGuid();
            this.Parent = parent;
            this.Children = new List<FlowTreeNodeBase>();
            this.Tag = "";
            this.Condition = "";
            this.IsConditionSatisfy = true;
            this.Comment = "";
        }

        /// <summary>
        /// Replaces the children, keeping the given order. With updateParent false, each child
        /// keeps its current Parent, so that child's Ancestors and IsEnabled do not include this
        /// node.
        /// </summary>
        public void RestChildren(IEnumerable<FlowTreeNodeBase> newChildren, bool updateParent = true)
        {
            this.Children.Clear();

            foreach (var item in newChildren)
            {
                if (updateParent)
                {
                    item.Parent = this;
                }

                this.Children.Add(item);
            }
        }

        public void SetParent(FlowTreeNodeBase parent)
        {
            this.Parent = parent;
        }

        /// <summary>
        /// 访问以该节点为根的所有节点.
        /// </summary>
        /// <param name="visitor">Visitor.</param>
        protected static void Traverse(FlowTreeNodeBase flowTreeNode, Action<FlowTreeNodeBase> visitor)
        {
            // Walks pre-order and depth first: the node itself, then each child's whole subtree
            // before the next child.
            visitor(flowTreeNode);

            foreach (var child in flowTreeNode.Children)
            {
                Traverse(child, visitor);
            }
        }

        /// <summary>
        /// 后代节点.
        /// </summary>
        /// <param name="visitor">Visitor.</param>
        public void Traverse(Action<FlowTreeNodeBase> visitor)
        {
            // Unlike the static overload, this does not visit this node, only its descendants.
            foreach (var child in this.Children)
            {
                Traverse(child, visitor);
            }
        }

        public void EvalCondition(Func<string, bool> evalFunc)
        {
            // A null, empty or blank condition is satisfied without calling evalFunc.
            if (string.IsNullOrWhiteSpace(this.Condition))
            {
                this.IsConditionSatisfy = true;
                return;
            }

            // Commas become '&' before evaluation, so "A,B" is passed as "A&B".
            var newExp = this.Condition.Replace(',', '&');
            this.IsConditionSatisfy = evalFunc(newExp);
        }

        public List<string> GetEnableWords()
        {
            // FlowInfo merges these variable names from all descendants into its defined enable
            // words.
            return ExpressionUtils.GeLogicVariables(this.Condition);
        }

        protected void UpdatePayloadFieldsFrom(FlowTreeNodeBase source)
        {
            // The Guid is copied too, so the copy shares the source's identity, and it takes the
            // source's Parent link.
            this.Guid = source.Guid;
            this.Index = source.Index;
            this.Name = source.Name;
            this.IsMarked = source.IsMarked;
            this.Tag = source.Tag;
            this.Condition = source.Condition;
            // The stored result is copied as it is, without evaluating the condition again.
            this.IsConditionSatisfy = source.IsConditionSatisfy;
            this.Comment = source.Comment;
            this.Parent = source.Parent;
            // Each child is cloned through its own Clone and reparented to this node, so the copy
            // does not share the source's child nodes.
            this.RestChildren(source.Children.Select(t => t.Clone()));
        }

        public void CopyFrom(FlowTreeNodeBase source)
        {
            this.UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(FlowTreeNodeBase source)
        {
            this.UpdatePayloadFieldsFrom(source);
        }
    }
}
