using System.Collections.Generic;

namespace Ixvotor.Core.Common.Expressions
{
    /// <summary>
    /// Creates the evaluators for arithmetic expressions and enable-word conditions.
    /// </summary>
    public static class EvaluatorFactory
    {
        /// <summary>
        /// An arithmetic evaluator without variables; any "$Name" in the text throws.
        /// </summary>
        public static IEvaluator<decimal> Create()
        {
            return new DecimalEvaluator(new Dictionary<string, decimal>());
        }

        /// <summary>
        /// An arithmetic evaluator whose "$Name" references are read from the map under "Name"
        /// (with the map's own comparer).
        /// </summary>
        public static IEvaluator<decimal> Create(Dictionary<string, decimal> variableMap)
        {
            return new DecimalEvaluator(variableMap);
        }

        /// <summary>
        /// A logic evaluator whose words are read from the map (with the map's own comparer).
        /// </summary>
        public static IEvaluator<bool> Create(Dictionary<string, bool> variableMap)
        {
            return new LogicEvaluator(variableMap);
        }
    }
}
