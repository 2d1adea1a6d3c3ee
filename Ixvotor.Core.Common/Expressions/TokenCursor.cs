using System;
using System.Collections.Generic;

namespace Ixvotor.Core.Common.Expressions
{
    /// <summary>
    /// Reads the tokens of one expression from left to right for the recursive-descent parsers.
    /// </summary>
    internal sealed class TokenCursor
    {
        private readonly string _expression;
        private readonly List<string> _tokens;
        private int _index;

        public TokenCursor(string expression)
        {
            _expression = expression;
            _tokens = ExpressionTokenizer.Tokenize(expression);
            if (_tokens.Count == 0)
            {
                throw new FormatException("Empty expression.");
            }
        }

        /// <summary>
        /// The current token, or null at the end.
        /// </summary>
        public string Current => _index < _tokens.Count ? _tokens[_index] : null;

        /// <summary>
        /// Moves past the current token when it is one of the given operators.
        /// </summary>
        public bool Accept(params string[] operators)
        {
            if (Current != null && Array.IndexOf(operators, Current) >= 0)
            {
                _index++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the current token and moves past it; throws at the end.
        /// </summary>
        public string Next()
        {
            if (Current == null)
            {
                throw Error("Unexpected end");
            }
            return _tokens[_index++];
        }

        public void Expect(string token)
        {
            if (!Accept(token))
            {
                throw Error($"'{token}' expected");
            }
        }

        /// <summary>
        /// Throws when tokens are left over after a complete expression.
        /// </summary>
        public void ExpectEnd()
        {
            if (Current != null)
            {
                throw Error($"Unexpected '{Current}'");
            }
        }

        public FormatException Error(string message)
        {
            return new FormatException($"{message} in expression: {_expression}");
        }
    }
}
