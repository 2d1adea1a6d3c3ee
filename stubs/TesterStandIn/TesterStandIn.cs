// TesterStandIn: the stand-in for the tester hardware (the slot boards and the mixed-signal card),
// a device these machines lack. It is not the product: it plays the device so that the project's
// real path (service -> command factory -> Hardware encoder -> TCPClient) can run and get answers.
//
// Protocol. One TCP listener per slot on 127.0.0.1 (slot n on port + n - 1; each slot on its own free
// port when started with port 0). Frames both ways: 4-byte big-endian length, then the bytes. Each
// command gets exactly one reply frame; writes and unknown commands get an empty one. Commands are
// those of Ixvotor.Core.Hardware.HardwareOpcodes (0x0E opcode fields) and the frames the Primitives build directly:
// 0xFF 0xEE bags (u16 count, frames of u16 length+2, u16 sequence, command), 0x0E 0xE6 config writes
// (0x01, 0x03, 0x04 start pattern, 0x06, 0x07, 0x15 debug pins, 0x18 register in its 10- and 9-byte forms),
// 0x0E 0x25 load-board relays, 0x0E 0xE4 DPS gang, 0x0E 0x1E check busy, 0x0E 0x71 / 0x0E 0x74 / file-mode
// page writes of the pattern downloads, 0x0E 0xEF trim register, 0x0E 0x3C compare trim, 0x0E 0x94, 0x0E 0xE0/0xE1, 0x0E 0x0F / 0x0E 0x12
// FPGA read-back (the last 0x0E 0xE6 command of the sub-code in byte 2). The
// mixed-signal card (0xD0-0xDD) answers on the same port as its slot. An unknown or malformed command
// is written to stderr, kept in SlotBoard.Errors, and answered empty.
//
// Device-under-test model (one DUT per slot; parameters in SlotBoard.Dut and on the channel states):
// - Each DPS channel drives a load resistor to ground (DpsChannelState.LoadOhms, 1 kOhm); each IO pin
//   has a resistor to ground seen by the PPMU (PinState.PinOhms, 100 kOhm).
// - Force V: I = V/R, limited to the current clamps and to the full scale of the current range; when
//   limited, V = I*R. Force I: V = I*R, limited to the voltage clamps (else +-16 V DPS, +-7.5 V PPMU);
//   when limited, I = V/R. FZ: 0 V, 0 A. An open output (DPS relay OPEN/ISMARK; PPMU while the pin
//   relay is not PPMU, except during a setting measure 0x55/0x56) has no load: FV gives V = force,
//   I = 0; FI gives the clamp voltage. Ganged DPS channels share the first channel's load, each
//   reporting its share of the current. A CVME channel (the slave of a DPS gain pair) follows its
//   master, the channel before it, and reads as it. Stepped forces end at force + (count-1)*step.
// - Power-up: DPS relays connected (INT), all sources FZMV, IO relays FPGA, levels and VT 0 V.
// - ADC codes, the exact inverse of ReadBackDataCalculator: volts: zero + V*65535/25 (65535/5 in the
//   high-precision range: VRange V3Voltage for DPS, VRANGE_15V for PPMU, when the Model has them);
//   amps: zero + I*2R*65535/5, R = sense resistor of the range (200k, 50k, 5k, 500, 10 Ohm; 1 A:
//   Dps1AResistance); zero = AdcZeroCode (22412: the DPS init value DPSService uses without init
//   data; no gain/offset error, i.e. identity calibration); clipped to 0..65535. FVMI measures
//   current, every other mode voltage; a setting measure with a leakage measure mode current, OS voltage.
// - The DUT's VDD is the voltage of DPS channel Dut.VddChannel (1) while its relay is connected.
// - Pattern run, per cycle: the DUT works when VDD >= Dut.VddMin (1.0 V), the period of every pattern
//   pin >= Dut.MinPeriodNs (20 ns), and every pin driven in the cycle ('0'/'1') is on the digital card
//   (relay FPGA) with VIH >= 0.7*VDD for '1' and VIL <= 0.3*VDD for '0'. A working DUT drives each
//   output to what the vector expects (H: VDD, or at most Dut.OutputHighVolts of a weak output; L: 0 V);
//   pins in Dut.StuckAt stay at VDD or 0 V; a DUT that does not work leaves its outputs floating at
//   the pin's VT voltage. The comparator sees that
//   voltage (VT when the pin relay is not FPGA): H passes when it is >= VOH, L when it is <= VOL; X is
//   not compared. Period of a pin: its 0x81/0x82 period, else the 0x80 clock, else 100 ns.
// - Results of a run (each start clears the previous ones): per K7 block, the count of failing cycles
//   and the OR of their fail bitmaps (0xC0), the error log of (cycle, bitmap) per failing cycle
//   (0xC1 code 0), the capture log of C vectors (code 1), and per pin the rising edges seen
//   (frequency counter, codes 2/3). Bit i of a bitmap (0 = MSB) is channel block*64 - i. Check busy
//   (0x1E) times out when cycles * longest period exceeds the timeout. Starting a pattern that is not
//   loaded runs nothing and sets an error count without fail bits on every K7 (all sites fail).
// - Board temperature: 25 C + 2 C per watt delivered by its DPS (or PPMU) channels. PPMU digitiser:
//   the channel's signal generator waveform, else its DC pin voltage. Mixed-signal card: ADC channel
//   n sees DAC channel n (loopback); codes are TestDataParser's 24-bit format; test-data and raw ADC
//   reads come 1024 samples a packet, one packet per repeated command, until the packets-to-come
//   field is 0 (a test-data header counts the whole read in 16 bits).
//
// Pattern format (the plainest form a K7 binary {pat}_K7{K7Type}_{slot}.bin can carry, written into
// the stand-in's pattern flash by the download commands; page p of the flash = the data written at
// address p * PageBytes). ASCII text; NUL and 0xFF padding and '#' comments are ignored:
//   PATTERN <index> <name>
//   PINS <channel> <channel> ...     slot channels 1..256, one column each
//   V <chars> [repeat]               one char per pin: 0/1 drive low/high, H/L compare high/low, X (Z, -) neither
//                                    (no chars in a part without pins)
//   C <chars> [repeat]               as V, and the pins' states go to the capture memory
//   T <chars> [repeat]               as V, and the PPMU takes a trigger measurement (0x57/0x58)
//   END
// The error and capture logs number the cycles from 0 (the first vector's), as the project's cycle
// index does. The K7 files of one pattern may each hold some of its pins (same index and
// vector lines): their columns are joined. 0x0E 0xE6 0x04 <index> runs pattern <index>; 0x96 + 0x97
// run the first pattern found in the selected pages. Flash reads: 0xA3/0xA4 answer StandInOptions.FlashId; 0xA6 reads sectors
// (SectorBytes) back into the CRC engine that 0xA7 answers: with sector bytes 0 (the erase check) both
// CRC16s are of the region as read, 0xFF where erased, else (the download check) of flash chips 0 and
// 1 over its pages, the bytes dealt over OnorCount chips; busy polls read ready. Presetting, direction and map data are kept as sent (SlotBoard
// .Settings / .Directions).
//
// Pattern RAM (the dynamic patterns, SlotBoard.PatRam; SlotBoard.Ram.cs): per K7 a 32-byte word per
// address, written by 0xA0 with memory type PATRAM (a write, or any access carrying bytes after its
// fields: RAMCommand's lines and the line form TrimCommand sends, its order head then the line; 0x99
// carries a line form and runs it). A word: 8-byte head (PatternHeadCmd; repeat_num = the line's
// cycles, 0 as 1), then compare X, compare and driver, 8 bytes each: K7 node channel n (slot channel
// k7*64+n) at bit (n-1)%8 of byte 7-(n-1)/8; the three bits 000 '0', 001 '1', 010 'L', 011 'H', else
// 'X'. The table rows (words from 16377 down in K7 0: u16 index, u16 start, u16 depth) name the RAM
// patterns: 0x0E 0xE6 0x04 <index> with no flash pattern of that index runs words start..start+depth-1
// of every K7 as its vectors (channels X on every line left out), read at each start. Trims change
// the words: 0x0E 0xEF u32 start address, u8 depth, u16 slot channel, u32 value sets the channel's
// driver bits (bit i = line start+i; the 32-line blocks of a longer request share its start, the
// first holding its last lines: gathered and applied at the next other command); 0x0E 0x3C 0x01
// u32 start, u16 channel, u8 depth, a nibble per line (high nibble first; bits compare X, compare,
// driver) sets all three bits, applied at 0x0E 0x3C 0x02.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ixvotor.Stubs.TesterStandIn
{
    /// <summary>
    /// The stand-in tester: one TCP listener and one <see cref="SlotBoard"/> per slot. Start it with
    /// <see cref="Start"/>, point each slot's TcpInfo at 127.0.0.1 and <see cref="PortOf"/>, inspect
    /// the boards, and dispose it.
    /// </summary>
    public sealed class TesterStandIn : IDisposable
    {
        private const int LENGTH_BYTES = 4;

        private readonly List<TcpListener> _listeners = new List<TcpListener>();

        private readonly List<TcpClient> _clients = new List<TcpClient>();

        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        private TesterStandIn(StandInOptions options)
        {
            Options = options;
            Boards = Enumerable.Range(1, options.Slots).Select(t => new SlotBoard(t, options)).ToList();
        }

        public StandInOptions Options { get; }

        /// <summary>
        /// The slot boards, slot 1 first.
        /// </summary>
        public IReadOnlyList<SlotBoard> Boards { get; }

        /// <summary>
        /// Every board's errors (unknown or malformed commands and other faults).
        /// </summary>
        public List<string> Errors => Boards.SelectMany(t => t.Errors).ToList();

        /// <summary>
        /// Starts listening on 127.0.0.1: slot n on <paramref name="port"/> + n - 1, or on free ports
        /// when <paramref name="port"/> is 0.
        /// </summary>
        public static TesterStandIn Start(int port, StandInOptions options = null)
        {
            var standIn = new TesterStandIn(options ?? new StandInOptions());
            try
            {
                foreach (var board in standIn.Boards)
                {
                    var listener = new TcpListener(IPAddress.Loopback, port == 0 ? 0 : port + board.SlotNo - 1);
                    listener.Start();
                    standIn._listeners.Add(listener);
                    Task.Run(() => standIn.AcceptLoop(listener, board));
                }
            }
            catch
            {
                standIn.Dispose();
                throw;
            }
            return standIn;
        }

        public int PortOf(int slotNo)
        {
            return ((IPEndPoint)_listeners[slotNo - 1].LocalEndpoint).Port;
        }

        public SlotBoard Slot(int slotNo)
        {
            return Boards[slotNo - 1];
        }

        public void Stop()
        {
            if (_stop.IsCancellationRequested)
            {
                return;
            }
            _stop.Cancel();
            foreach (var listener in _listeners)
            {
                listener.Stop();
            }
            lock (_clients)
            {
                foreach (var client in _clients)
                {
                    client.Dispose();
                }
                _clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task AcceptLoop(TcpListener listener, SlotBoard board)
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync(_stop.Token);
                }
                catch (Exception e) when (e is OperationCanceledException || e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                lock (_clients)
                {
                    _clients.Add(client);
                }
                _ = Task.Factory.StartNew(() => Serve(client, board), TaskCreationOptions.LongRunning);
            }
        }

        /// <summary>
        /// Reads frames until the peer closes, answering each with the board's reply.
        /// </summary>
        private void Serve(TcpClient client, SlotBoard board)
        {
            try
            {
                client.NoDelay = true;
                var stream = client.GetStream();
                while (true)
                {
                    var head = ReadExactly(stream, LENGTH_BYTES);
                    if (head == null)
                    {
                        return;
                    }
                    int length = head[0] << 24 | head[1] << 16 | head[2] << 8 | head[3];
                    var command = ReadExactly(stream, length) ?? throw new EndOfStreamException();
                    var reply = board.Handle(command);
                    var frame = new byte[LENGTH_BYTES + reply.Length];
                    frame[0] = (byte)(reply.Length >> 24);
                    frame[1] = (byte)(reply.Length >> 16);
                    frame[2] = (byte)(reply.Length >> 8);
                    frame[3] = (byte)reply.Length;
                    Array.Copy(reply, 0, frame, LENGTH_BYTES, reply.Length);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // The peer went away or the stand-in is stopping.
            }
            finally
            {
                lock (_clients)
                {
                    _clients.Remove(client);
                }
                client.Dispose();
            }
        }

        /// <summary>
        /// Exactly <paramref name="count"/> bytes, or null when the stream ends before the first one.
        /// </summary>
        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    if (read == 0)
                    {
                        return null;
                    }
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return buffer;
        }
    }
}
