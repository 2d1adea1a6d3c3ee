/*
 * Evaluates arithmetic by recursive descent over TokenCursor tokens. Eval starts at ParseSum,
 * which calls ParseProduct for each term, which calls ParseUnary for each factor, so * and / bind
 * tighter than + and -. ParseUnary handles signs, parentheses (recursing back into ParseSum),
 * numbers and "$" variables. After the top-level sum, ExpectEnd rejects any leftover tokens.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Ixvotor.Core.Common.Expressions
{
    /// <summary>
    /// Arithmetic on decimals: numbers ("1.5", "2e-3"), variables ("$Vdd"), + - * /, unary + and -,
    /// and parentheses, with the usual precedence.
    /// </summary>
    internal sealed class DecimalEvaluator : IEvaluator<decimal>
    {
        private readonly Dictionary<string, decimal> _variableMap;

        public DecimalEvaluator(Dictionary<string, decimal> variableMap)
        {
            // The caller's map is stored without copying, so entries changed later are seen by the
            // next Eval.
            _variableMap = variableMap;
        }

        public decimal Eval(string expression)
        {
            var cursor = new TokenCursor(expression);
            decimal value = ParseSum(cursor);
            // For "1+2)", ParseSum stops at ")" and this throws "Unexpected ')'".
            cursor.ExpectEnd();
            return value;
        }

        public List<string> Tokenize(string expression)
        {
            return ExpressionTokenizer.Tokenize(expression);
        }

        private decimal ParseSum(TokenCursor cursor)
        {
            decimal value = ParseProduct(cursor);
            // Terms fold left to right: "10-4-3" is (10-4)-3 = 3, not 10-(4-3) = 9.
            while (true)
            {
                if (cursor.Accept("+"))
                {
                    value += ParseProduct(cursor);
                }
                else if (cursor.Accept("-"))
                {
                    value -= ParseProduct(cursor);
                }
                else
                {
                    return value;
                }
            }
        }

        private decimal ParseProduct(TokenCursor cursor)
        {
            decimal value = ParseUnary(cursor);
            while (true)
            {
                if (cursor.Accept("*"))
                {
                    // A decimal product that exceeds the type's range throws OverflowException.
                    value *= ParseUnary(cursor);
                }
                else if (cursor.Accept("/"))
                {
                    // A zero divisor throws DivideByZeroException.
                    value /= ParseUnary(cursor);
                }
                else
                {
                    return value;
                }
            }
        }

        private decimal ParseUnary(TokenCursor cursor)
        {
            if (cursor.Accept("-"))
            {
                // Signs stack through recursion: "--2" gives 2, and "2*-3" gives -6 because
                // ParseProduct hands "-3" to ParseUnary.
                return -ParseUnary(cursor);
            }
            if (cursor.Accept("+"))
            {
                return ParseUnary(cursor);
            }
            if (cursor.Accept("("))
            {
                decimal value = ParseSum(cursor);
                cursor.Expect(")");
                return value;
            }

            // When the text stops after an operator, as in "1+", Next throws "Unexpected end".
            string token = cursor.Next();
            if (ExpressionTokenizer.IsNumber(token))
            {
                // The tokenizer lets "1.2.3" or "." through as one number token, so such text is
                // rejected here.
                if (!decimal.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal number))
                {
                    throw cursor.Error($"Invalid number '{token}'");
                }
                return number;
            }
            if (ExpressionTokenizer.IsVariable(token))
            {
                // The "$" is dropped, so "$Vdd" is looked up as "Vdd" with the map's own comparer.
                string name = token.Substring(1);
                if (!_variableMap.TryGetValue(name, out decimal value))
                {
                    throw new KeyNotFoundException($"Undefined variable: {name}");
                }
                return value;
            }
            // Bare words such as "A" and out-of-place tokens such as ")" or "," end here.
            throw cursor.Error($"Unexpected '{token}'");
        }
    }
}
