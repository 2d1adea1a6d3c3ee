namespace Ixvotor.Core.Model.FPGA
{
    public enum ChannelStatus
    {
        /// <summary>
        /// Init is the default state.
        /// </summary>
        Init,
        Changed,
        /// <summary>
        /// Spellings of the other versions: the in-use states are Changed, the reset states Init.
        /// </summary>
        Valid = Changed, ACTiming = Changed, Modified = Changed, OpenDrive = Changed,
        New = Init, Normal = Init, Unused = Init, Close = Init
    }
}
