/*
 * Evaluates enable-word conditions by recursive descent. ParseOr combines ParseAnd results,
 * ParseAnd combines ParseNot results, and ParseNot handles "!", parentheses (back into ParseOr)
 * and single words looked up in the map. With A true, B false and C true, "A|B&!C" parses as
 * A|(B&(!C)) and gives true.
 */
using System.Collections.Generic;

namespace Ixvotor.Core.Common.Expressions
{
    /// <summary>
    /// Logic on enable words: "&amp;" or "&amp;&amp;" (and), "|" or "||" (or), "!" (not) and
    /// parentheses; "!" binds tightest, then and, then or. Each word is read from the map.
    /// </summary>
    internal sealed class LogicEvaluator : IEvaluator<bool>
    {
        private readonly Dictionary<string, bool> _variableMap;

        public LogicEvaluator(Dictionary<string, bool> variableMap)
        {
            _variableMap = variableMap;
        }

        public bool Eval(string expression)
        {
            var cursor = new TokenCursor(expression);
            bool value = ParseOr(cursor);
            // Comma lists such as "A,B" stop here with "Unexpected ','".
            cursor.ExpectEnd();
            return value;
        }

        public List<string> Tokenize(string expression)
        {
            return ExpressionTokenizer.Tokenize(expression);
        }

        private bool ParseOr(TokenCursor cursor)
        {
            bool value = ParseAnd(cursor);
            // Both spellings are accepted in one loop, so "A|B||C" mixes them freely.
            while (cursor.Accept("|", "||"))
            {
                // Both sides are always parsed, so a malformed right side throws.
                bool right = ParseAnd(cursor);
                // Because the right side was parsed first, an undefined word there throws even
                // when the left is already true.
                value = value || right;
            }
            return value;
        }

        private bool ParseAnd(TokenCursor cursor)
        {
            bool value = ParseNot(cursor);
            while (cursor.Accept("&", "&&"))
            {
                bool right = ParseNot(cursor);
                // "A&B&C" folds left to right, one word at a time.
                value = value && right;
            }
            return value;
        }

        private bool ParseNot(TokenCursor cursor)
        {
            if (cursor.Accept("!"))
            {
                // Recursion lets "!" stack: "!!A" gives A.
                return !ParseNot(cursor);
            }
            if (cursor.Accept("("))
            {
                bool value = ParseOr(cursor);
                cursor.Expect(")");
                return value;
            }

            string token = cursor.Next();
            // Numbers, "$" variables and misplaced operators end here.
            if (!ExpressionTokenizer.IsWord(token))
            {
                throw cursor.Error($"Unexpected '{token}'");
            }
            // The word is looked up exactly as written, so case matters unless the map's comparer
            // ignores it.
            if (!_variableMap.TryGetValue(token, out bool wordValue))
            {
                throw new KeyNotFoundException($"Undefined enable word: {token}");
            }
            return wordValue;
        }
    }
}
