using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace Ixvotor.Core.Communicate
{
    /// <summary>
    /// Request/response channel to one slot of the tester. Every command sent gets exactly one
    /// reply; writes answer with an empty reply.
    /// </summary>
    public interface ICommunicate : IDisposable
    {
        /// <summary>
        /// Slot this channel talks to (1-based).
        /// </summary>
        int SlotNo { get; }

        /// <summary>
        /// True when no device is behind the channel; callers then skip the device checks.
        /// </summary>
        bool IsMock { get; }

        bool IsConnected { get; }

        /// <summary>
        /// Address of the slot board.
        /// </summary>
        IPAddress ServerIP { get; }

        void Connect();

        void Disconnect();

        /// <summary>
        /// Sends one command and returns its reply.
        /// </summary>
        byte[] Send(byte[] command);

        /// <summary>
        /// Sends one command and returns its reply.
        /// </summary>
        byte[] Send(List<byte> command);

        /// <summary>
        /// Sends one command and waits at most <paramref name="timeout"/> for its reply.
        /// </summary>
        byte[] Send(byte[] command, TimeSpan timeout);

        /// <summary>
        /// Sends the commands in order, one reply per command; the replies come back in the same
        /// order.
        /// </summary>
        List<byte[]> Send(List<List<byte>> commands);

        /// <summary>
        /// Sends the commands in order, one reply per command. The token is checked before each
        /// command.
        /// </summary>
        List<byte[]> Send(List<byte[]> commands, CancellationToken token = default);
    }
}
