/*
 * Middle level of a flow tree: a node that is neither root nor leaf, with function nodes as
 * children. Beyond the shared node fields it carries two port/tag/action triples and a breakpoint
 * flag. UpdatePayloadFieldsFrom copies these after the base fields, so CopyFrom and UpdateFrom
 * carry them over.
 */
using System.Linq;
using System.Collections.Generic;

namespace Ixvotor.Core.Model.Flow
{
    public sealed class FlowItemNodeInfo : FlowTreeNodeBase, ICopiable<FlowItemNodeInfo>
    {
        public override bool IsRoot { get { return false; } }

        public override bool IsLeaf { get { return false; } }

        public string PortExec1 { get; set; }

        public string PortTag1 { get; set; }

        public string Action1 { get; set; }

        public string PortExec2 { get; set; }

        public string PortTag2 { get; set; }

        public string Action2 { get; set; }

        public bool BreakPoint { get; set; }

        /// <summary>
        /// Null when there is no parent or the parent is not a FlowInfo.
        /// </summary>
        public FlowInfo ParentFlow { get { return this.Parent as FlowInfo; } }

        /// <summary>
        /// Builds a new list on each call and keeps only the FlowFunctionNodeInfo children.
        /// </summary>
        public List<FlowFunctionNodeInfo> Functions { get { return this.Children.OfType<FlowFunctionNodeInfo>().ToList(); } }

        public FlowItemNodeInfo(FlowTreeNodeBase parent) : base(parent)
        {
        }

        public override FlowTreeNodeBase Clone()
        {
            // The factory builds the copy under the same parent as the source.
            return DataHelper.Copy(this, t => new FlowItemNodeInfo(t.Parent));
        }

        private void UpdatePayloadFieldsFrom(FlowItemNodeInfo source)
        {
            base.UpdatePayloadFieldsFrom(source);
            this.PortExec1 = source.PortExec1;
            this.PortTag1 = source.PortTag1;
            this.Action1 = source.Action1;
            this.PortExec2 = source.PortExec2;
            this.PortTag2 = source.PortTag2;
            this.Action2 = source.Action2;
            this.BreakPoint = source.BreakPoint;
        }

        /// <summary>
        /// This hides the base CopyFrom, so the port, action and breakpoint fields are copied only
        /// when the call is made through a FlowItemNodeInfo reference.
        /// </summary>
        public new void CopyFrom(FlowItemNodeInfo source)
        {
            this.UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(FlowItemNodeInfo source)
        {
            this.UpdatePayloadFieldsFrom(source);
        }

        public override string ToString()
        {
            return "Flow Item: " + this.Name;
        }
    }
}
