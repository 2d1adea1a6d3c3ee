namespace Ixvotor.Core.Model.FPGA
{
    public enum ChannelStatus
    {
        /// <summary>
        /// Init is the default state.
        /// </summary>
        Init,
        Changed
    }
}
