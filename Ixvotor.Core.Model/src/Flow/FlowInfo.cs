/*
 * Root of a flow tree: its children are flow items, and it manages the enable words that gate node
 * conditions. The defined words are gathered from every descendant's Condition, and
 * ResetEnableWords sets the enabled subset. EvalAllCondition turns both into a true/false map and
 * stores each descendant's result, which IsEnabled later reads. After conditions or enabled words
 * change, EvalAllCondition must run again before IsEnabled reflects them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Common.Expressions;

namespace Ixvotor.Core.Model.Flow
{
    [Storable]
    public sealed class FlowInfo : FlowTreeNodeBase, ICopiable<FlowInfo>
    {
        public override bool IsRoot { get { return true; } }

        public override bool IsLeaf { get { return false; } }

        /// <summary>
        /// Builds a new list on each call and keeps only the FlowItemNodeInfo children.
        /// </summary>
        public List<FlowItemNodeInfo> Items { get { return this.Children.OfType<FlowItemNodeInfo>().ToList(); } }

        /// <summary>
        /// 该流程里已定义的允许启用的标记词
        /// </summary>
        /// <value>The enable words list.</value>
        public List<string /* word */> DefinedEnableWords
        {
            get
            {
                var wordSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Traverse visits descendants only, so the root's own Condition, which reads this
                // property, is never consulted and cannot recurse. Words that differ only by case
                // count once.
                Traverse(node => node.GetEnableWords().ForEach(x => wordSet.Add(x)));
                return wordSet.ToList();
            }
        }

        public override string Condition { get { return string.Join(",", this.DefinedEnableWords); } set { base.Condition = value; } }

        public List<string /* word */> EnabledEnableWords { get; }

        public FlowInfo() : base(null)
        {
            this.EnabledEnableWords = new List<string>();
        }


        public FlowInfo(string name) : this()
        {
            this.Name = name;
        }

        public void TraverseAllLeaf(Action<FlowFunctionNodeInfo> visitor)
        {
            this.Traverse(node =>
            {
                if (node.IsLeaf && node is FlowFunctionNodeInfo funcNode)
                {
                    visitor(funcNode);
                }
            });
        }

        public Dictionary<string /* enable word */,bool> GetEnableWordMap()
        {
            // With defined words A and B and enabled word "a", the map is A=true, B=false, because
            // keys ignore case.
            var map = this.DefinedEnableWords.ToDictionary(t => t, t => false, StringComparer.OrdinalIgnoreCase);
            foreach (var word in this.EnabledEnableWords)
            {
                map[word] = true;
            }

            return map;
        }

        public void ResetEnableWords(List<string /* enabled words list.*/> words)
        {
            // Clearing comes before validation, so a null, empty or rejected argument leaves no
            // words enabled.
            this.EnabledEnableWords.Clear();

            if (words == null || words.Count <= 0)
            {
                return;
            }

            var definedWords = this.DefinedEnableWords.ToHashSet(StringComparer.OrdinalIgnoreCase);
            var unknownWords = words.Where(t => !definedWords.Contains(t));
            if (unknownWords.Any())
            {
                throw new InvalidOperationException("Undefined enable words: " + string.Join(",", unknownWords));
            }

            this.EnabledEnableWords.AddRange(words);
        }

        public void EvalAllCondition()
        {
            var map = this.GetEnableWordMap();
            var evaluator = EvaluatorFactory.Create(map);

            // Traverse skips the root, so the root's IsConditionSatisfy keeps its current value.
            this.Traverse(node => node.EvalCondition(exp => evaluator.Eval(exp)));
        }

        private void UpdatePayloadFieldsFrom(FlowInfo source)
        {
            base.UpdatePayloadFieldsFrom(source);
            // The words are copied to a separate list before Clear, so passing this flow as its
            // own source does not empty it.
            var enabledWords = source.EnabledEnableWords.ToList();
            this.EnabledEnableWords.Clear();
            this.EnabledEnableWords.AddRange(enabledWords);
        }

        /// <summary>
        /// This hides the base method. Called through a FlowTreeNodeBase reference, the base
        /// version runs and the enabled words are not copied.
        /// </summary>
        public new void CopyFrom(FlowInfo source)
        {
            this.UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(FlowInfo source)
        {
            this.UpdatePayloadFieldsFrom(source);
        }

        public override string ToString()
        {
            return "Flow: " + this.Name;
        }

        public override FlowTreeNodeBase Clone()
        {
            // The clone shares this flow's Guid and gets cloned children reparented to it.
            var item = new FlowInfo();
            item.UpdateFrom(this);
            return item;
        }
    }
}
