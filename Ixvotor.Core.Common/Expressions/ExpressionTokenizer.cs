/*
 * Scans the text once from left to right. At each position, the first character decides the token
 * kind, the longest run of that kind is taken, and its substring is added. Whitespace only
 * separates tokens; a character outside the known set throws FormatException with its position.
 * IsNumber, IsVariable and IsWord classify a finished token by its first character alone. That
 * works because every token Tokenize makes has a first character that fixes its kind.
 */
using System;
using System.Collections.Generic;

namespace Ixvotor.Core.Common.Expressions
{
    /// <summary>
    /// Splits expression text into tokens: numbers ("1.5", "2e-3"), variables ("$Vdd"), words
    /// ("A"), the operators "&amp;&amp;", "||", "&amp;", "|", "!", "+", "-", "*", "/", and "(", ")", ",".
    /// </summary>
    internal static class ExpressionTokenizer
    {
        public static List<string> Tokenize(string expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // Empty or blank text yields an empty list, which TokenCursor rejects as "Empty
            // expression."
            var tokens = new List<string>();
            int i = 0;
            while (i < expression.Length)
            {
                char c = expression[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }

                if (char.IsDigit(c) || c == '.')
                {
                    // Digits and dots mix freely, so ".5" starts a number and "1.2.3" becomes one
                    // token that the parser later rejects.
                    while (i < expression.Length && (char.IsDigit(expression[i]) || expression[i] == '.'))
                    {
                        i++;
                    }
                    // Exponent part, taken only when digits follow: "2e-3".
                    if (i < expression.Length && (expression[i] == 'e' || expression[i] == 'E'))
                    {
                        // j looks ahead without moving i: in "2e" or "2e+" the exponent is not
                        // taken, so the tokens are "2", "e" and "2", "e", "+".
                        int j = i + 1;
                        if (j < expression.Length && (expression[j] == '+' || expression[j] == '-'))
                        {
                            j++;
                        }
                        if (j < expression.Length && char.IsDigit(expression[j]))
                        {
                            i = j;
                            while (i < expression.Length && char.IsDigit(expression[i]))
                            {
                                i++;
                            }
                        }
                    }
                }
                else if (c == '$' || IsWordStart(c))
                {
                    i++;
                    // "$" must be followed by a letter or underscore, so "$1" and a trailing "$"
                    // throw.
                    if (c == '$' && (i >= expression.Length || !IsWordStart(expression[i])))
                    {
                        throw new FormatException($"Invalid variable at {start} in expression: {expression}");
                    }
                    // Words and variables continue over letters, digits and underscores, so
                    // "Vdd_2" is one token.
                    while (i < expression.Length && (char.IsLetterOrDigit(expression[i]) || expression[i] == '_'))
                    {
                        i++;
                    }
                }
                else if ((c == '&' || c == '|') && i + 1 < expression.Length && expression[i + 1] == c)
                {
                    // A doubled "&&" or "||" is one token; "&&&" becomes "&&" then "&".
                    i += 2;
                }
                else if ("&|!+-*/(),".IndexOf(c) >= 0)
                {
                    // The comma is a token so that word lists such as "A,B" can be split by
                    // GeLogicVariables.
                    i++;
                }
                else
                {
                    throw new FormatException($"Invalid character '{c}' at {start} in expression: {expression}");
                }

                // Every branch that reaches this line has moved i past start, so no token is
                // empty.
                tokens.Add(expression.Substring(start, i - start));
            }

            return tokens;
        }

        public static bool IsNumber(string token)
        {
            // Indexing token[0] needs a non-empty token, which every token from Tokenize is.
            return char.IsDigit(token[0]) || token[0] == '.';
        }

        public static bool IsVariable(string token)
        {
            return token[0] == '$';
        }

        public static bool IsWord(string token)
        {
            return IsWordStart(token[0]);
        }

        private static bool IsWordStart(char c)
        {
            return char.IsLetter(c) || c == '_';
        }
    }
}
