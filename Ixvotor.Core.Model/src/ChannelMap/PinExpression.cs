/*
 * Holds the names from a pin expression, split into added and subtracted names in the order they
 * appear.
 */
namespace Ixvotor.Core.Model.ChannelMap
{
    using System.Collections.Generic;
    using Ixvotor.Core.Common.Attributes;

    [DocBrowsable(DocBrowsableState.Never)]
    public class PinExpression
    {
        public List<string> PlusItems { get; } = new List<string>();

        public List<string> MinusItems { get; } = new List<string>();
    }
}
