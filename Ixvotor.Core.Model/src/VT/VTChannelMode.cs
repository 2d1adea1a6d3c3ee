/*
 * Two channel scopes; All, VTAll and Channel alias zero, Single and MOLEX one.
 */
namespace Ixvotor.Core.Model.VT
{
    public enum VTChannelMode
    {
        ALL_Channel,
        Part_Channel,
        All = ALL_Channel, VTAll = ALL_Channel, Channel = ALL_Channel,
        Single = Part_Channel, MOLEX = Part_Channel
    }
}
