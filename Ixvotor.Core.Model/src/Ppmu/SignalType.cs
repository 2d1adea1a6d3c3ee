/*
 * Waveform shapes numbered from one, so default zero has no name.
 */
namespace Ixvotor.Core.Model.Ppmu
{
    public enum SignalType
    {
        Sine = 1,
        Square = 2,
        Triangular = 3,
        Triangle = Triangular
    }
}
