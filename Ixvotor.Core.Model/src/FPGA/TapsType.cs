/*
 * Taps0 to Taps3 hold the values 0 to 3, matching their suffixes.
 */
namespace Ixvotor.Core.Model.FPGA
{
    public enum TapsType
    {
        Taps0 = 0,
        Taps1 = 1,
        Taps2 = 2,
        Taps3 = 3
    }
}
