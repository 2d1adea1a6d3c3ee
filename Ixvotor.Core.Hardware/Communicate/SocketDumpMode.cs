namespace Ixvotor.Core.Communicate
{
    /// <summary>
    /// How socket traffic is recorded.
    /// </summary>
    public enum SocketDumpMode
    {
        /// <summary>
        /// Recorded per request/reply pair.
        /// </summary>
        RDP
    }
}
