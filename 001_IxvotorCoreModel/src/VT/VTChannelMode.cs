namespace Ixvotor.Core.Model.VT
{
    public enum VTChannelMode
    {
        /// <summary>
        /// Implicit values 0 and 1 follow declaration order.
        /// </summary>
        ALL_Channel,
        Part_Channel,
    }
}
