/*
 * Four clamp selectors with the explicit codes 0xD4, 0xD5, 0xDC and 0xDD.
 */
namespace Ixvotor.Core.Model.Dps
{
    public enum DpsClampMode
    {
        DpsClampLowCurrent = 0xD4,
        DpsClampLowVoltage = 0xD5,
        DpsClampHighCurrent = 0xDC,
        DpsClampHighVoltage = 0xDD
    }
}
