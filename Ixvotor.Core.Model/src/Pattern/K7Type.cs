/*
 * U1 to U4 are 0 to 3, explicit values 4 and 8 follow, Cmp_Number and VWindow become 9 and 10, and
 * four aliases equal U1.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum K7Type
    {
        U1 = 0,
        U2,
        U3,
        U4,
        START_TWO_PIECES_K7 = 4,
        START_FOUR_PIECES_K7 = 8,
        Cmp_Number,
        VWindow,
        K7_0 = U1, K7U1 = U1, K7_U0 = U1, K7_I1O1 = U1
    }
}
