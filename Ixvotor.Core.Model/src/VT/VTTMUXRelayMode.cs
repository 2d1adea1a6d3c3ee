/*
 * TMUX relay states; Measure, VT and ON all equal SHORT.
 */
namespace Ixvotor.Core.Model.VT
{
    public enum VTTMUXRelayMode
    {
        OPEN,
        SHORT,
        ToIO,
        Clear = OPEN, Normal = OPEN,
        Measure = SHORT, VT = SHORT, ON = SHORT
    }
}
