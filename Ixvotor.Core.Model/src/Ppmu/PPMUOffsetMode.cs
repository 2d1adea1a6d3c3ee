/*
 * Four PPMU offset kinds numbered zero to three, FI being default.
 */
namespace Ixvotor.Core.Model.Ppmu
{
    public enum PPMUOffsetMode
    {
        FI,
        FV,
        MI,
        MV,
    }

}
