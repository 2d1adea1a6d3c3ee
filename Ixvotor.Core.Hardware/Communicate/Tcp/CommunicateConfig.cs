using System;

namespace Ixvotor.Core.Communicate.Tcp
{
    /// <summary>
    /// Settings of one slot connection.
    /// </summary>
    public class CommunicateConfig
    {
        public string Name { get; set; }

        public int SlotNo { get; set; }

        public string RemoteIp { get; set; }

        public int RemotePort { get; set; }

        /// <summary>
        /// Longest wait for a reply; zero or less waits without limit.
        /// </summary>
        public TimeSpan ReceiveTimeout { get; set; }

        public int CrcErrorResendCount { get; set; }

        public int TimeoutRetransmissionRetry { get; set; }

        public bool TimeoutReconnect { get; set; }

        public int TimeoutReconnectDelay { get; set; }

        public bool ResendNextPkt { get; set; }

        /// <summary>
        /// Local address to bind; empty or null binds any address.
        /// </summary>
        public string LocalIp { get; set; }

        /// <summary>
        /// Local port to bind; 0 lets the system choose.
        /// </summary>
        public int LocalPort { get; set; }

        public bool UDPCrcCheck { get; set; }

        /// <summary>
        /// Local port of a slot: the base port plus the slot number, or 0 (system chooses) when the
        /// base port is 0.
        /// </summary>
        public static int CalcLocalPort(int localPort, int slotNo)
        {
            return localPort == 0 ? 0 : localPort + slotNo;
        }
    }
}
