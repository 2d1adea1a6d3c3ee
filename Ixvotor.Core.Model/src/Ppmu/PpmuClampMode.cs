/*
 * PPMU clamp selections numbered zero to four plus alternate names; default(PpmuClampMode) is
 * PpmuClampHighVoltage, not NotClamp.
 */
namespace Ixvotor.Core.Model.Ppmu
{
    public enum PpmuClampMode
    {
        PpmuClampHighVoltage,
        PpmuClampHighCurrent,
        PpmuClampLowVoltage,
        PpmuClampLowCurrent,
        NotClamp,
        ClampIH = PpmuClampHighCurrent, ClampIL = PpmuClampLowCurrent,
        PositiveClamp = PpmuClampHighVoltage, NegativeClamp = PpmuClampLowVoltage
    }

}
