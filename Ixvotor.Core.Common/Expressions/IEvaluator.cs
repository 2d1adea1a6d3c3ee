using System.Collections.Generic;

namespace Ixvotor.Core.Common.Expressions
{
    /// <summary>
    /// Evaluates an expression text to a value of type T.
    /// </summary>
    /// <typeparam name="T">decimal for arithmetic expressions, bool for enable-word conditions.</typeparam>
    public interface IEvaluator<T>
    {
        /// <summary>
        /// Evaluates the expression. Throws FormatException on malformed text and
        /// KeyNotFoundException on a variable that is not in the evaluator's map.
        /// </summary>
        T Eval(string expression);

        /// <summary>
        /// Splits the expression into its tokens: numbers, variables with their '$' ("$Vdd"),
        /// words, operators and parentheses. Whitespace is dropped.
        /// </summary>
        List<string> Tokenize(string expression);
    }
}
