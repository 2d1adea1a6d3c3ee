/*
 * Six DC level value kinds, numbered 0 to 5 in declaration order.
 */
namespace Ixvotor.Core.Model.DCLevel
{
    public enum DCLevelValueType
    {
        VIH = 0,
        VIL = 1,
        VOH = 2,
        VOL = 3,
        VTVoltage = 4,
        VTResistance = 5
    }
}
