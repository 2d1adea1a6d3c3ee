/*
 * Sends length-prefixed frames to one slot board over a single TCP socket and returns the reply
 * frame to each command. Every exchange runs under one lock, so a reply always belongs to the
 * command just written. Send connects on demand, sets the receive timeout, writes the frame, then
 * reads the 4-byte length and exactly that many bytes. A socket failure drops the connection, and
 * the next call opens a new one. The batch overloads call the single Send once per command, in
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ixvotor.Core.Globalization;
using NLog;

namespace Ixvotor.Core.Communicate.Tcp
{
    /// <summary>
    /// TCP connection to one slot board. Every frame, in both directions, is a 4-byte big-endian
    /// length followed by that many bytes. Each command sent is answered by exactly one reply frame
    /// (empty for writes).
    /// </summary>
    public class TCPClient : ICommunicate
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private const int LENGTH_BYTE_COUNT = 4;

        /// <summary>
        /// Guards _socket for connecting, disconnecting and whole send/receive exchanges. C# locks
        /// are reentrant, so Send can call Connect and Disconnect while it holds this lock.
        /// </summary>
        private readonly object _lock = new object();

        private readonly CommunicateConfig _config;

        /// <summary>
        /// Null until Connect succeeds and again after Disconnect.
        /// </summary>
        private Socket _socket;

        public TCPClient(CommunicateConfig config)
        {
            _config = config;
        }

        public int SlotNo => _config.SlotNo;

        /// <summary>
        /// A real connection, never a mock.
        /// </summary>
        public bool IsMock => false;

        public bool IsConnected => _socket != null && _socket.Connected;

        public IPAddress ServerIP
        {
            get
            {
                if (IPAddress.TryParse(_config.RemoteIp, out var address))
                {
                    return address;
                }
                return Dns.GetHostAddresses(_config.RemoteIp).First();
            }
        }

        public void Connect()
        {
            lock (_lock)
            {
                if (IsConnected)
                {
                    return;
                }
                // NoDelay turns off Nagle coalescing, so a small command frame goes out at once
                // instead of waiting for more data.
                var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                try
                {
                    // The socket is bound only when a local port is set; with port 0 LocalIp is
                    // ignored and the system picks the address and port.
                    if (_config.LocalPort != 0)
                    {
                        var localIp = string.IsNullOrEmpty(_config.LocalIp) ? IPAddress.Any : IPAddress.Parse(_config.LocalIp);
                        socket.Bind(new IPEndPoint(localIp, _config.LocalPort));
                    }
                    socket.Connect(ServerIP, _config.RemotePort);
                }
                catch (Exception e)
                {
                    // A failed attempt disposes only the new socket; _socket keeps its earlier
                    // value, because it is assigned only after Connect succeeds.
                    socket.Dispose();
                    throw new IxvotorException(Level.Error, Module.Hardware, "TcpConnectFailed", e, SlotNo, _config.RemoteIp, _config.RemotePort);
                }
                _socket = socket;
                logger.Debug("Slot {0} connected to {1}:{2}", SlotNo, _config.RemoteIp, _config.RemotePort);
            }
        }

        public void Disconnect()
        {
            lock (_lock)
            {
                if (_socket == null)
                {
                    return;
                }
                try
                {
                    if (_socket.Connected)
                    {
                        _socket.Shutdown(SocketShutdown.Both);
                    }
                }
                catch (SocketException)
                {
                    // The peer may already be gone; the socket is closed below either way.
                }
                _socket.Dispose();
                _socket = null;
            }
        }

        public void Dispose()
        {
            Disconnect();
        }

        public byte[] Send(byte[] command)
        {
            return Send(command, _config.ReceiveTimeout);
        }

        public byte[] Send(List<byte> command)
        {
            return Send(command.ToArray(), _config.ReceiveTimeout);
        }

        public byte[] Send(byte[] command, TimeSpan timeout)
        {
            lock (_lock)
            {
                // Does nothing when already connected. A connect failure surfaces as
                // TcpConnectFailed, because the catch below does not cover this call.
                Connect();
                try
                {
                    // A ReceiveTimeout of 0 means no limit. Positive spans are capped at
                    // int.MaxValue ms (2.5 s gives 2500). The limit applies to each Receive call
                    // inside ReadExactly, not to the whole reply, and an expiry raises a
                    // SocketException that is handled below.
                    _socket.ReceiveTimeout = timeout > TimeSpan.Zero ? (int)Math.Min(timeout.TotalMilliseconds, int.MaxValue) : 0;
                    WriteFrame(command);
                    var reply = ReadFrame();
                    // The check skips the hex formatting of both arrays when tracing is off.
                    if (logger.IsTraceEnabled)
                    {
                        logger.Trace("Slot {0} send {1} recv {2}", SlotNo, BitConverter.ToString(command), BitConverter.ToString(reply));
                    }
                    return reply;
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    // The stream is out of step after a failed exchange, so the next send starts on
                    // a new connection.
                    Disconnect();
                    throw new IxvotorException(Level.Error, Module.Hardware, "TcpSendFailed", e, SlotNo, _config.RemoteIp, _config.RemotePort, BitConverter.ToString(command));
                }
            }
        }

        public List<byte[]> Send(List<List<byte>> commands)
        {
            var replies = new List<byte[]>();
            foreach (var command in commands)
            {
                // Each command takes the lock separately, so another thread's send can run between
                // two commands of a batch. The first failure throws, and the replies already
                // collected are lost.
                replies.Add(Send(command.ToArray()));
            }
            return replies;
        }

        public List<byte[]> Send(List<byte[]> commands, CancellationToken token = default)
        {
            var replies = new List<byte[]>();
            foreach (var command in commands)
            {
                // Cancellation is checked only between commands; an exchange already started runs
                // to its reply or timeout.
                token.ThrowIfCancellationRequested();
                replies.Add(Send(command));
            }
            return replies;
        }

        private void WriteFrame(byte[] command)
        {
            var frame = new byte[LENGTH_BYTE_COUNT + command.Length];
            // The length is written big-endian: a 300-byte command gets the head 00 00 01 2C.
            frame[0] = (byte)(command.Length >> 24);
            frame[1] = (byte)(command.Length >> 16);
            frame[2] = (byte)(command.Length >> 8);
            frame[3] = (byte)command.Length;
            Array.Copy(command, 0, frame, LENGTH_BYTE_COUNT, command.Length);
            int sent = 0;
            // Socket.Send may accept fewer bytes than asked, so it is called again from the first
            // unsent byte until the whole frame is out.
            while (sent < frame.Length)
            {
                sent += _socket.Send(frame, sent, frame.Length - sent, SocketFlags.None);
            }
        }

        private byte[] ReadFrame()
        {
            var head = ReadExactly(LENGTH_BYTE_COUNT);
            // Rebuilds the big-endian length: the head 00 00 01 2C gives 300.
            int length = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
            // A zero length, the reply to a write, returns an empty array without calling Receive.
            return ReadExactly(length);
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = _socket.Receive(buffer, read, count - read, SocketFlags.None);
                // Receive returns 0 only when the peer has closed the connection. This is raised
                // as a SocketException so that Send's filter disconnects and reports it.
                if (n == 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
                read += n;
            }
            return buffer;
        }
    }
}
