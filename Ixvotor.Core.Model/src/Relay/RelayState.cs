/*
 * Relay states zero to six; Closed and Digital both equal FPGA, not SHORT.
 */
namespace Ixvotor.Core.Model.Relay
{
    public enum RelayState
    {
        OPEN,
        PPMU,
        FPGA,
        ISMARK,
        SHORT,
        StayOn,
        StayOff,
        Open = OPEN, Short = SHORT, Digital = FPGA, Closed = FPGA,
        MarkTest = ISMARK, S_Point_F_Channel_Mark = ISMARK
    }
}
