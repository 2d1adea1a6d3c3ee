/*
 * Evaluates formula text to a decimal, optionally resolving variables from a dictionary or from a
 * FlowCatalog's variable map. CanEval decides whether text is evaluable, ExtractExpression strips
 * a "$[...]" wrapper, and the remaining text goes to an evaluator built by EvaluatorFactory.
 * String overloads fall back to the input text when it isn't evaluable, and TryEval converts the
 * decimal to a requested type. Detect lists "$name" references with their positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using System.Text.RegularExpressions;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Common.Expressions;
using System.Runtime.CompilerServices;

namespace Ixvotor.Core.Model
{
    [DocBrowsable(DocBrowsableState.Never)]
    public class ExpressionEvaluator
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        internal const string VARIABLE_PATTERN = @"\$[A-Za-z_][A-Za-z0-9_]*";
        /// <summary>
        /// Brackets are excluded inside the block, so nested "$[...]" wrappers never match.
        /// </summary>
        internal const string EXPRESSION_PATTERN = @"\$\[[^\[\]]*\]";

        public static decimal Eval(string formula)
        {
            string expression = ExtractExpression(formula);
            return EvaluatorFactory.Create().Eval(expression);
        }

        public static decimal Eval(string expression, Dictionary<string, decimal> variableMap)
        {
            string exp = ExtractExpression(expression);
            return EvaluatorFactory.Create(variableMap).Eval(exp);
        }

        public static decimal Eval(string expression, FlowCatalog catalog)
        {
            string exp = ExtractExpression(expression);
            var variableMap = catalog.GetVariableMap(false);
            // The overload called here extracts again; with the wrapper already removed no block
            // matches, so the text is only trimmed.
            return Eval(exp, variableMap);
        }

        public static bool TryEval<T>(string expression, FlowCatalog catalog, out T result)
        {
            try
            {
                if (CanEval(expression))
                {
                    var dResult = Eval(expression, catalog);
                    // A conversion failure is swallowed by the catch below, giving default(T) and
                    // false.
                    result = (T)Convert.ChangeType(dResult, typeof(T));
                    return true;
                }
            } catch { }

            result = default(T);
            return false;
        }

        public static string Eval(string expression,
            Dictionary<string, decimal> variableMap, bool throwException)
        {
            try
            {
                if (CanEval(expression))
                {
                    decimal result = Eval(expression, variableMap);
                    return result.ToString();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Eval error");
                if (throwException) throw ex;
            }
            // Text that is not a lone variable or block comes back unchanged, as does any failing
            // text when throwException is false.
            return expression;
        }

        public static string Eval(string expression,
            FlowCatalog catalog, bool throwException)
        {
            try
            {
                if (CanEval(expression))
                {
                    decimal result = Eval(expression, catalog);
                    return result.ToString();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Eval error");
                if (throwException) throw ex;
            }
            return expression;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CanEval(string text)
        {
            // The whole text must be one variable or one block: "$[1+2]" passes, but "x $[1+2]"
            // does not.
            return !string.IsNullOrWhiteSpace(text) 
                && (
                    Regex.IsMatch(text, $"^{VARIABLE_PATTERN}$")
                    || Regex.IsMatch(text, $"^{EXPRESSION_PATTERN}$")
                );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static string ExtractExpression(string text)
        {
            // Only the first block is used. For "a $[ 1 + 2 ] b" the match "$[ 1 + 2 ]" loses its
            // two-character prefix and closing bracket, leaving "1 + 2".
            Match expressionMatch = Regex.Match(text, EXPRESSION_PATTERN);
            if (expressionMatch.Success)
            {
                string expression = expressionMatch.Value;
                return expression.Substring(2, expression.Length - 3).Trim();
            }
            return text.Trim();
        }

        public static List<VarSegment> Detect(string expression)
        {
            Regex regex = new Regex($"({VARIABLE_PATTERN})+");

            IEnumerable<Match> matches = regex
                .Matches(expression)
                .OfType<Match>();

            List<VarSegment> varSegments = new List<VarSegment>();
            foreach (Match match in matches)
            {
                // Leading '$' characters are removed from the name; Index is the match's offset in
                // the expression.
                varSegments.Add(new VarSegment(
                    match.Value.TrimStart(new char[] { '$' }),
                    match.Index));
            }

            return varSegments;
        }
    }
}
