/*
 * Splits a pin expression such as "pinA+pinB-pinC" into added and subtracted signal names. Each
 * name takes the sign written just before it, and the first name is always added.
 */
namespace Ixvotor.Core.Model.ChannelMap
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Ixvotor.Core.Common.Attributes;

    [DocBrowsable(DocBrowsableState.Never)]
    public class PinExpressionParser
    {
        /// <summary>
        /// Execute explain to pin expression.
        /// </summary>
        /// <param name="expression">Such like "pinA+pinB-pinC"</param>
        public static PinExpression Exec(string expression)
        {
            if(string.IsNullOrWhiteSpace(expression))
            {
                // Empty and all-whitespace input is rejected here as well as null.
                throw new ArgumentNullException(nameof(expression));
            }
            PinExpression result = new PinExpression();
            // Outer '+' and '-' are removed first, so "-pinA+pinB" is read with pinA added, not
            // subtracted.
            string format = expression.Trim('+', '-');
            var segments = format.Split(new[] {'+', '-'}).Select(t => t.Trim()).ToList();
            var matches = Regex.Matches(format, @"[+-]");
            // An empty segment, as in "a++b" or "a+ +b", makes the expression invalid.
            if (matches.Count != segments.Count - 1 || segments.Any(string.IsNullOrEmpty))
            {
                throw new InvalidOperationException("Invalid format of pin expression: " + expression);
            }
            // Tracing "pinA+pinB-pinC": the segments are pinA, pinB and pinC, and the signs are +
            // and -. PlusItems ends as pinA and pinB, and MinusItems as pinC.
            result.PlusItems.Add(segments[0]);
            for (int i = 0; i < matches.Count; i++)
            {
                var signal = segments[i + 1];

                if (matches[i].Value == "-")
                {
                    result.MinusItems.Add(signal);
                    continue;
                }
                result.PlusItems.Add(signal);
            }
            return result;
        }

    }
}
