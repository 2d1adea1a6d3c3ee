/*
 * Compares ComPareStrobeOffset objects on all four fields, so they can key dictionaries or be
 * removed as duplicates. The constructor is private, so Default is the only instance.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Hide)]
    public class ComPareStropeOffsetComparer : IEqualityComparer<ComPareStrobeOffset>
    {
        public static readonly ComPareStropeOffsetComparer Default = new ComPareStropeOffsetComparer();

        private ComPareStropeOffsetComparer()
        {
        }

        public bool Equals(ComPareStrobeOffset x, ComPareStrobeOffset y)
        {
            // Strings compare by value through ==. A null x or y throws.
            return x.Channel == y.Channel && x.Period == y.Period && x.Phase == y.Phase && x.ComPareStrobe == y.ComPareStrobe;
        }

        public int GetHashCode(ComPareStrobeOffset obj)
        {
            unchecked
            {
                // Folds the four field hashes with the 17/23 multiply-add scheme. It runs inside
                // unchecked, so overflow wraps instead of throwing. A null Period, Phase or
                // ComPareStrobe throws here.
                var hasCode = 17;
                hasCode = (hasCode * 23) + obj.Channel.GetHashCode();
                hasCode = (hasCode * 23) + obj.Period.GetHashCode();
                hasCode = (hasCode * 23) + obj.Phase.GetHashCode();
                hasCode = (hasCode * 23) + obj.ComPareStrobe.GetHashCode();
                return hasCode;
            }
        }
    }
}
