namespace Ixvotor.Core.Communicate
{
    /// <summary>
    /// What is written when socket traffic is recorded.
    /// </summary>
    public enum SocketDumpData
    {
        /// <summary>
        /// The raw frame bytes.
        /// </summary>
        RAW
    }
}
