using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvotor.Core.Common.Expressions
{
    /// <summary>
    /// Helpers on expression texts.
    /// </summary>
    public static class ExpressionUtils
    {
        /// <summary>
        /// Gets the words of a logic expression such as "A,B" or "(A|B)&amp;!C", in order of first
        /// appearance and without repeats (ignoring case). A blank text has no words.
        /// </summary>
        public static List<string> GeLogicVariables(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return new List<string>();
            }

            return ExpressionTokenizer.Tokenize(expression)
                .Where(ExpressionTokenizer.IsWord)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
