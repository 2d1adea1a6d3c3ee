/*
 * Models a leaf function node of a flow tree. Every assignment to Name re-parses it into a
 * function name and a raw parameter list. Typed parameters live separately in a
 * FlowFunctionParameters object reached through SetParameter and GetParameter. CopyFrom and
 * UpdateFrom share one private routine that copies the payload fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Flow
{
    public sealed class FlowFunctionNodeInfo : FlowTreeNodeBase, ICopiable<FlowFunctionNodeInfo>
    {
        public string Type { get; set; }

        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // Setting Name overwrites Func and RawParameters, so values assigned to them
                // directly are lost on the next Name change. For example, "Foo[a,b]" gives Func
                // "Foo" and RawParameters ["a", "b"].
                base.Name = value;

                (string funcName, List<string> parameters) = ExtractName(value);

                Func = funcName;

                RawParameters = parameters;
            }
        }

        public string Func { get; set; }

        public List<string> RawParameters { get; set; }

        public override bool IsRoot
        {
            get { return false; }
        }

        public override bool IsLeaf
        {
            get { return true; }
        }

        public FlowItemNodeInfo ParentFlowItem
        {
            get { return this.Parent as FlowItemNodeInfo ; }
        }

        public FlowFunctionParameters Parameters { get; set; }


        
        //BreakPoint为true时说明当前flow为最后一个flow需要执行并且执行出来pattern,
        //否则就是不需要运行pattern
        [Obsolete]
        public bool BreakPoint { get; set; }

        [Obsolete]
        public int PatternFlag { get; set; }


        public FlowFunctionNodeInfo(FlowTreeNodeBase parent) : base(parent)
        {
            RawParameters=new List<string>();
            // Parameters starts under the name "Unknow" and with an empty raw list, so neither is
            // null after construction.
            Parameters=new FlowFunctionParameters("Unknow");
        }
        

        public override FlowTreeNodeBase Clone()
        {
            // The clone is built with the same Parent as this node.
            return DataHelper.Copy(this, t => new FlowFunctionNodeInfo(t.Parent));
        }

        /// <summary>
        /// Parameters is not copied. RawParameters gets a new list, so the two nodes do not share
        /// it.
        /// </summary>
        private void UpdatePayloadFieldsFrom(FlowFunctionNodeInfo source)
        {
            base.UpdatePayloadFieldsFrom(source);

            Type = source.Type;
            Func = source.Func;
            RawParameters = source.RawParameters.ToList();
            BreakPoint = source.BreakPoint;
            PatternFlag = source.PatternFlag;
        }

        public void CopyFrom(FlowFunctionNodeInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(FlowFunctionNodeInfo source)
        {
           UpdatePayloadFieldsFrom(source);
        }

        /// <summary>
        /// The greedy pattern spans from the first '[' to the last ']', and anything after that ']'
        /// is dropped. Items are split on commas without trimming, so "F[a, b]" yields "a" and "
        /// b". A null fullName makes Regex.Match throw.
        /// </summary>
        public static (string funcName, List<string> parameters) ExtractName(string fullName)
        {
            Match match = Regex.Match(fullName, @"\[(.*)\]");

            if (!match.Success)
            {
                return (fullName, new List<string>());
            }

            string rawValue = match.Value.Trim();
            string newFuncName = fullName.Substring(0, match.Index);
            // rawValue still includes both brackets, so a length of 2 means "[]" and gives an
            // empty list.
            if ((rawValue.Length <= 2))
            {
                return (newFuncName, new List<string>());
            }

            List<string> parameters1 = rawValue.Substring(1, rawValue.Length - 2).Split(',').ToList();

            return (newFuncName, parameters1);
        }

        public void SetParameter<T>(string name, T value)
        {
            Parameters.Set(name, value);
        }

        public T GetParameter<T>(string name)
        {
            return Parameters.Get<T>(name);
        }

        public override string ToString()
        {
            return $"Flow Func: {Name}, Type: {Type}, Parameters: {string.Join(", ", RawParameters)}";
        }
    }
}
