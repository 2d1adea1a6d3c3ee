/*
 * VT relay target; To_VT, zero, is the default value.
 */
namespace Ixvotor.Core.Model.VT
{
    public enum VTRelayStatus
    {
        To_VT,
        TO_OPEN
    }
}
