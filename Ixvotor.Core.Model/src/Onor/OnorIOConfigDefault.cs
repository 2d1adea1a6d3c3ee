/*
 * Both BitsLipTaps members are 0 and both OsrShiftTaps members are 2, so same-valued members
 * cannot be told apart once converted to a number.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Onor
{
    public enum OnorIOConfigDefault
    {
        BitsLipTapsForOnor02468ace = 0x0,
        OsrShiftTapsForOnor02468ace = 0x2,
        BitsLipTapsForOnor13579bdf = 0x0,
        OsrShiftTapsForOnor13579bdf = 0x2
    }
}
