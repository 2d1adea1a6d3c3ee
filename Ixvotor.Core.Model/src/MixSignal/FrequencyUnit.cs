/*
 * Runs from Hz = 1 to GHz = 4; the value 0 matches no unit.
 */
namespace Ixvotor.Core.Model.MixSignal
{
    public enum FrequencyUnit
    {
        Hz=1,
        KHz,
        MHz,
        GHz
    }
}
