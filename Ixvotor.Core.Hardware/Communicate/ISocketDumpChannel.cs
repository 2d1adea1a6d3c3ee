namespace Ixvotor.Core.Communicate
{
    /// <summary>
    /// Channel a socket connection can dump its traffic to (see <see cref="SocketDumpMode"/> and
    /// <see cref="SocketDumpData"/>).
    /// </summary>
    public interface ISocketDumpChannel
    {
    }
}
