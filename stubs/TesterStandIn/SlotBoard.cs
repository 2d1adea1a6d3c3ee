// Part of TesterStandIn, the stand-in for the tester hardware (see TesterStandIn.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.Relay;

namespace Ixvotor.Stubs.TesterStandIn
{
    /// <summary>
    /// One slot board of the stand-in: decodes each command (HardwareOpcodes and the Primitives' own
    /// frames), keeps the state it sets, and answers reads from that state through the DUT model.
    /// This file: framing, system, DPS, PPMU, relays, VT, levels, AC timing. Pattern engine and
    /// result memories: SlotBoard.Pattern.cs. Pattern RAM and trims: SlotBoard.Ram.cs.
    /// Mixed-signal card: SlotBoard.MixedSignal.cs.
    /// </summary>
    public sealed partial class SlotBoard
    {
        /// <summary>
        /// K7 pattern FPGAs on a board, and pin channels per K7.
        /// </summary>
        public const int K7_COUNT = 4;

        public const int CHANNELS_PER_K7 = 64;

        public const int PIN_CHANNELS = K7_COUNT * CHANNELS_PER_K7;

        /// <summary>
        /// Output compliance when no voltage clamp is set.
        /// </summary>
        private const double DPS_COMPLIANCE_V = 16;

        private const double PPMU_COMPLIANCE_V = 7.5;

        /// <summary>
        /// Sensors answered by a temperature read.
        /// </summary>
        private const int TEMPERATURE_SENSORS = 4;

        private static readonly byte[] Empty = new byte[0];

        private static readonly double[] DpsFullScale = { 5e-6, 20e-6, 200e-6, 2e-3, 60e-3, 1 };

        private static readonly double[] PpmuFullScale = { 5e-6, 20e-6, 200e-6, 2e-3, 60e-3 };

        /// <summary>
        /// Sense resistor of each current range up to 60 mA, DPS and PPMU alike.
        /// </summary>
        private static readonly double[] SenseOhms = { 200000, 50000, 5000, 500, 10 };

        private readonly object _lock = new object();

        private readonly StandInOptions _options;

        /// <summary>
        /// The VRange values of the high-precision (5 V span) voltage reads, looked up by the names
        /// the project converts with (DPSService: V3Voltage; PPMUServiceBase: VRANGE_15V).
        /// </summary>
        private readonly int? _dpsHighPrecision = EnumValue<VRange>("V3Voltage");

        private readonly int? _ppmuHighPrecision = EnumValue<VRange>("VRANGE_15V");

        internal SlotBoard(int slotNo, StandInOptions options)
        {
            SlotNo = slotNo;
            _options = options;
            Dps = Enumerable.Range(0, options.DpsChannels + 1).Select(t => t == 0 ? null : new DpsChannelState { Channel = t }).ToArray();
            Ppmu = Enumerable.Range(0, options.PpmuChannels + 1).Select(t => t == 0 ? null : new PpmuChannelState { Channel = t }).ToArray();
            Pins = Enumerable.Range(0, PIN_CHANNELS + 1).Select(t => t == 0 ? null : new PinState { Channel = t }).ToArray();
            for (int k7 = 0; k7 < K7_COUNT; k7++)
            {
                Flash[k7] = new SortedDictionary<long, byte[]>();
                ErrorLog[k7] = new List<(uint, ulong)>();
                CaptureLog[k7] = new List<(uint, ulong)>();
            }
        }

        #region state

        public int SlotNo { get; }

        public DutModel Dut { get; } = new DutModel();

        /// <summary>
        /// DPS channels, index = channel (index 0 unused).
        /// </summary>
        public DpsChannelState[] Dps { get; }

        /// <summary>
        /// PPMU channels, index = channel (index 0 unused).
        /// </summary>
        public PpmuChannelState[] Ppmu { get; }

        /// <summary>
        /// IO pin channels 1..256, index = channel (index 0 unused).
        /// </summary>
        public PinState[] Pins { get; }

        /// <summary>
        /// The 4 bytes of the last 0x25 (channel c at byte 3-(c-1)/8, bit 7-(c-1)%8; set = enabled).
        /// </summary>
        public byte[] LoadBoardRelays { get; private set; } = new byte[4];

        public bool HighVoltageMode { get; private set; }

        public int LevelShiftRange { get; private set; }

        public double LevelShiftBorder { get; private set; }

        /// <summary>
        /// Sum of the device-side waits asked for (0x01); the stand-in does not wait.
        /// </summary>
        public long FlowDelayTotalUs { get; private set; }

        /// <summary>
        /// Pattern clock period of 0x80 (ns); 0 = not sent.
        /// </summary>
        public double DdsPeriodNs { get; private set; }

        /// <summary>
        /// Preset level tables (0x72, 0x73) and the level slots (0x7C).
        /// </summary>
        public List<double> VihTable { get; } = new List<double>();

        public List<double> VilTable { get; } = new List<double>();

        public List<(double Voh, double Vol)> VohVolTable { get; } = new List<(double, double)>();

        public Dictionary<int, (double Vih, double Vil, double Voh, double Vol, int[] Channels)> LevelSlots { get; } =
            new Dictionary<int, (double, double, double, double, int[])>();

        /// <summary>
        /// Channels left out of the next setting measure (0x54) and the OS/leakage marks (0x63).
        /// </summary>
        public HashSet<int> SettingMarked { get; } = new HashSet<int>();

        public HashSet<int> OsMarked { get; } = new HashSet<int>();

        /// <summary>
        /// K7/FPGA register writes of 0x0E 0xE6 0x18, key "reg/k7/address" in hex, value u16.
        /// </summary>
        public Dictionary<string, int> Registers { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Configuration writes kept as sent (their fields are not used by the DUT model), by
        /// name, e.g. "PRESETTING", "K7_MAP", "AC_CLK".
        /// </summary>
        public Dictionary<string, byte[]> Settings { get; } = new Dictionary<string, byte[]>();

        /// <summary>
        /// The last 0x0E 0xE6 command of each sub-code, whole, as the FPGA read-back (0x0F/0x12)
        /// answers it.
        /// </summary>
        public Dictionary<int, byte[]> ConfigWrites { get; } = new Dictionary<int, byte[]>();

        /// <summary>
        /// Every command received, in order; a bag is listed, then each command in it.
        /// </summary>
        public List<ReceivedCommand> Commands { get; } = new List<ReceivedCommand>();

        /// <summary>
        /// Unknown or malformed commands and other faults (also written to stderr).
        /// </summary>
        public List<string> Errors { get; } = new List<string>();

        #endregion

        /// <summary>
        /// Runs one command and returns its reply (empty for a write or an unknown command).
        /// </summary>
        public byte[] Handle(byte[] command)
        {
            lock (_lock)
            {
                var received = new ReceivedCommand(SlotNo, command);
                Commands.Add(received);
                byte[] reply;
                try
                {
                    reply = Decode(command, received);
                }
                catch (Exception e) when (e is InvalidDataException || e is IndexOutOfRangeException || e is ArgumentException)
                {
                    Error(received, "malformed: " + e.Message);
                    reply = Empty;
                }
                received.Reply = reply;
                return reply;
            }
        }

        /// <summary>
        /// Back to the power-up state of the tester side (0x02). The DUT model, the pin loads,
        /// the pattern flash and the loaded patterns stay.
        /// </summary>
        public void PowerUp()
        {
            lock (_lock)
            {
                foreach (var dps in Dps.Skip(1))
                {
                    dps.Mode = DpsMode.FZMV;
                    dps.IRange = DpsIRange._60mA;
                    dps.VRange = VRange.Normal;
                    dps.Force = 0;
                    dps.IClampHigh = dps.IClampLow = dps.VClampHigh = dps.VClampLow = double.NaN;
                    dps.Relay = DpsRelayState.INT;
                    dps.GangFirst = dps.GangCount = 0;
                }
                foreach (var ppmu in Ppmu.Skip(1))
                {
                    ppmu.Mode = PpmuMode.FZMV;
                    ppmu.IRange = PpmuIRange._2mA;
                    ppmu.VRange = VRange.Normal;
                    ppmu.Force = 0;
                    ppmu.IClampHigh = ppmu.IClampLow = ppmu.VClampHigh = ppmu.VClampLow = double.NaN;
                    ppmu.GeneratorOn = false;
                }
                foreach (var pin in Pins.Skip(1))
                {
                    pin.Relay = RelayState.FPGA;
                    pin.Vih = pin.Vil = pin.Voh = pin.Vol = 0;
                    pin.OtherLevels.Clear();
                    pin.VtVolts = pin.VtOhms = 0;
                    pin.VtTmuxRelay = pin.VtResistanceMode = 0;
                    pin.PeriodNs = 0;
                }
                LoadBoardRelays = new byte[4];
                DdsPeriodNs = 0;
                SettingMarked.Clear();
                OsMarked.Clear();
            }
        }

        #region readings

        /// <summary>
        /// Volts and amps at a DPS output. Ganged channels share the load of the gang's first
        /// channel, each giving its share of the current. An open relay leaves the output unloaded.
        /// A CVME channel (the slave of a gain pair) reads as its master, the channel before it.
        /// </summary>
        public (double Volts, double Amps) DpsReading(int channel)
        {
            var own = Dps[channel];
            if (own.Mode == DpsMode.CVME && channel > 1)
            {
                return DpsReading(channel - 1);
            }
            var first = own.GangFirst > 0 ? Dps[own.GangFirst] : own;
            int count = own.GangFirst > 0 ? Math.Max(1, own.GangCount) : 1;
            int range = (int)first.IRange;
            double full = (range < DpsFullScale.Length ? DpsFullScale[range] : 1) * count;
            double ohms = first.IsConnected ? first.LoadOhms : double.PositiveInfinity;
            var result = Electrics.Solve(DpsForcesVoltage(first.Mode), first.Force, ohms,
                Math.Min(full, Electrics.Or(first.IClampHigh * count, full)), Math.Max(-full, Electrics.Or(first.IClampLow * count, -full)),
                Electrics.Or(first.VClampHigh, DPS_COMPLIANCE_V), Electrics.Or(first.VClampLow, -DPS_COMPLIANCE_V));
            return (result.Volts, result.Amps / count);
        }

        /// <summary>
        /// Volts and amps at a PPMU output: into the pin's resistor when the PPMU reaches the pin
        /// (pin relay PPMU, or <paramref name="connected"/> during a setting measure), else unloaded.
        /// </summary>
        public (double Volts, double Amps) PpmuReading(int channel, bool connected = false)
        {
            var ppmu = Ppmu[channel];
            var pin = channel <= PIN_CHANNELS ? Pins[channel] : null;
            double ohms = connected || pin?.Relay == RelayState.PPMU ? pin?.PinOhms ?? 100000 : double.PositiveInfinity;
            int range = (int)ppmu.IRange;
            double full = range < PpmuFullScale.Length ? PpmuFullScale[range] : 60e-3;
            return Electrics.Solve(PpmuForcesVoltage(ppmu.Mode), ppmu.Force, ohms,
                Math.Min(full, Electrics.Or(ppmu.IClampHigh, full)), Math.Max(-full, Electrics.Or(ppmu.IClampLow, -full)),
                Electrics.Or(ppmu.VClampHigh, PPMU_COMPLIANCE_V), Electrics.Or(ppmu.VClampLow, -PPMU_COMPLIANCE_V));
        }

        /// <summary>
        /// The ADC code of a DPS channel: volts unless the mode measures current (FVMI).
        /// </summary>
        public int DpsCode(int channel)
        {
            var own = Dps[channel];
            var state = own.GangFirst > 0 ? Dps[own.GangFirst] : own;
            var reading = DpsReading(channel);
            if (state.Mode == DpsMode.FVMI || state.Mode == DpsMode.FVMI_All)
            {
                int range = (int)state.IRange;
                double sense = range < SenseOhms.Length ? SenseOhms[range] : _options.Dps1AResistance;
                return Electrics.AmpsCode(reading.Amps, _options.AdcZeroCode, sense);
            }
            return Electrics.VoltsCode(reading.Volts, _options.AdcZeroCode, (int)state.VRange == _dpsHighPrecision);
        }

        /// <summary>
        /// The ADC code of a PPMU channel: current or voltage as <paramref name="measureCurrent"/>
        /// says (null: as the mode says, FVMI measures current).
        /// </summary>
        public int PpmuCode(int channel, bool connected = false, bool? measureCurrent = null, bool highPrecision = false)
        {
            var ppmu = Ppmu[channel];
            var reading = PpmuReading(channel, connected);
            if (measureCurrent ?? (ppmu.Mode == PpmuMode.FVMI || ppmu.Mode == PpmuMode.FVMI_all))
            {
                int range = (int)ppmu.IRange;
                return Electrics.AmpsCode(reading.Amps, _options.AdcZeroCode, range < SenseOhms.Length ? SenseOhms[range] : 10);
            }
            return Electrics.VoltsCode(reading.Volts, _options.AdcZeroCode, highPrecision);
        }

        private static bool? DpsForcesVoltage(DpsMode mode)
        {
            if (mode == DpsMode.FZMV)
            {
                return null;
            }
            return !(mode == DpsMode.FIMV || mode == DpsMode.FIMV_All);
        }

        private static bool? PpmuForcesVoltage(PpmuMode mode)
        {
            if (mode == PpmuMode.FZMV)
            {
                return null;
            }
            return !(mode == PpmuMode.FIMV || mode == PpmuMode.FIMV_all);
        }

        private byte[] DpsCodes()
        {
            return Codes(Enumerable.Range(1, _options.DpsChannels).Select(DpsCode));
        }

        private byte[] PpmuCodes(Func<int, int> code)
        {
            return Codes(Enumerable.Range(1, _options.PpmuChannels).Select(code));
        }

        private static byte[] Codes(IEnumerable<int> codes)
        {
            var bytes = new List<byte>();
            foreach (var code in codes)
            {
                bytes.Add((byte)(code >> 8));
                bytes.Add((byte)code);
            }
            return bytes.ToArray();
        }

        #endregion

        #region decoding

        private byte[] Decode(byte[] c, ReceivedCommand r)
        {
            if (c.Length >= 2 && c[0] == 0xFF && c[1] == 0xEE)
            {
                return Bag(c, r);
            }
            // Between the file-mode and command-mode commands of the Origin download, a frame that
            // does not start with 0x0E is raw page data.
            if (_fileMode && c.Length > 0 && c[0] != HardwareOpcodes.HEAD)
            {
                r.Name = "PAGE_DATA (file mode)";
                WritePages(c, 0, r);
                return Empty;
            }
            if (c.Length < 2 || c[0] != HardwareOpcodes.HEAD)
            {
                return Unknown(r);
            }
            if (c[1] != TRIM_REGISTER)
            {
                ApplyTrimRegister();
            }
            var f = new FieldReader(c, 2);
            byte[] reply = DecodeSystem(c[1], f, r) ?? DecodeInstruments(c[1], f, r) ?? DecodePattern(c[1], f, r) ?? DecodeMixedSignal(c[1], f, r);
            if (c[1] == HardwareOpcodes.CONFIG_WRITE && c.Length > 2)
            {
                ConfigWrites[c[2]] = c;
            }
            if (reply == null)
            {
                return Unknown(r);
            }
            if (f.Remaining != 0)
            {
                Error(r, $"layout: {f.Remaining} bytes after the last field of {r.Name}");
            }
            return reply;
        }

        /// <summary>
        /// 0xFF 0xEE u16 count, then frames of u16 (length+2), u16 sequence, command. Each command
        /// runs in order (and is listed in Commands); the bag's reply is empty.
        /// </summary>
        private byte[] Bag(byte[] c, ReceivedCommand r)
        {
            r.Name = "BAG";
            var f = new FieldReader(c, 2);
            int count = f.U16();
            int first = -1;
            for (int i = 0; i < count; i++)
            {
                int length = f.U16();
                int sequence = f.U16();
                // Sequences run on from one bag to the next (frame 501 starts the second bag).
                first = first < 0 ? sequence : first;
                if (sequence != first + i)
                {
                    Error(r, $"bag frame {i + 1} has sequence {sequence}, expected {first + i}");
                }
                Handle(f.Bytes(length - 2));
            }
            if (f.Remaining != 0)
            {
                Error(r, $"layout: {f.Remaining} bytes after the {count} frames of the bag");
            }
            return Empty;
        }

        private byte[] DecodeSystem(byte op, FieldReader f, ReceivedCommand r)
        {
            switch (op)
            {
                case HardwareOpcodes.FLOW_DELAY:
                    r.Name = nameof(HardwareOpcodes.FLOW_DELAY);
                    FlowDelayTotalUs += f.U32();
                    return Empty;
                case HardwareOpcodes.SYSTEM_RESET:
                    r.Name = nameof(HardwareOpcodes.SYSTEM_RESET);
                    PowerUp();
                    return Empty;
                case HardwareOpcodes.K7_RESET:
                    r.Name = nameof(HardwareOpcodes.K7_RESET);
                    f.U8();
                    _runPending = false;
                    return Empty;
                case HardwareOpcodes.READ_VERSION:
                    r.Name = nameof(HardwareOpcodes.READ_VERSION);
                    return Encoding.ASCII.GetBytes($"TesterStandIn {new[] { "ARM", "DPS", "PPMU", "MOLEX" }.ElementAtOrDefault(f.U8()) ?? "?"} 1.0 slot {SlotNo}");
                case HardwareOpcodes.READ_TEMPERATURE:
                    r.Name = nameof(HardwareOpcodes.READ_TEMPERATURE);
                    return Temperature(f.U8());
                case HardwareOpcodes.DAC_CODE_OFFSET:
                    r.Name = nameof(HardwareOpcodes.DAC_CODE_OFFSET);
                    Settings["DAC_CODE_OFFSET/" + f.U8()] = Empty;
                    return Empty;
                case HardwareOpcodes.DPS_VOLTAGE_MODE:
                    r.Name = nameof(HardwareOpcodes.DPS_VOLTAGE_MODE);
                    HighVoltageMode = f.Bool();
                    return Empty;
                case HardwareOpcodes.LEVEL_SHIFT:
                    r.Name = nameof(HardwareOpcodes.LEVEL_SHIFT);
                    LevelShiftRange = f.U8();
                    return Empty;
                case HardwareOpcodes.VT_INIT:
                    r.Name = nameof(HardwareOpcodes.VT_INIT);
                    foreach (var pin in Pins.Skip(1))
                    {
                        pin.VtVolts = 0;
                        pin.VtTmuxRelay = 0;
                    }
                    return Empty;
                case HardwareOpcodes.IO_LEAKAGE_READ:
                    r.Name = nameof(HardwareOpcodes.IO_LEAKAGE_READ);
                    return PpmuCodes(t => PpmuCode(t, false, true));
                case HardwareOpcodes.CHECK_BUSY:
                    r.Name = nameof(HardwareOpcodes.CHECK_BUSY);
                    return CheckBusy(f.U32());
                case HardwareOpcodes.LOAD_BOARD_RELAY:
                    r.Name = nameof(HardwareOpcodes.LOAD_BOARD_RELAY);
                    LoadBoardRelays = f.Bytes(4);
                    return Empty;
                case HardwareOpcodes.TRIM:
                    return CompareTrim(f, r);
                case TRIM_REGISTER:
                    r.Name = "TRIM_REGISTER (0x0E 0xEF)";
                    return TrimRegister(f);
                case HardwareOpcodes.K7_MAP:
                case HardwareOpcodes.READY_FOR_START_TRIM:
                case HardwareOpcodes.PMU_INIT:
                case HardwareOpcodes.DPS_INIT:
                    // Kept as sent: channel maps, the ready-for-trim mark and the init blocks.
                    r.Name = OpcodeName(op);
                    Settings[r.Name] = f.Rest();
                    return Empty;
                case HardwareOpcodes.DPS_GANG:
                    r.Name = nameof(HardwareOpcodes.DPS_GANG);
                    Gang(f);
                    return Empty;
                case HardwareOpcodes.CONFIG_WRITE:
                    return ConfigWrite(f, r);
                case HardwareOpcodes.FPGA_READ_U9:
                case HardwareOpcodes.FPGA_READ_U10:
                {
                    r.Name = OpcodeName(op);
                    int sub = f.U8();
                    f.Rest();
                    return ConfigWrites.TryGetValue(sub, out var written) ? written : Empty;
                }
                default:
                    return null;
            }
        }

        private byte[] DecodeInstruments(byte op, FieldReader f, ReceivedCommand r)
        {
            switch (op)
            {
                case HardwareOpcodes.DPS_FORCE:
                {
                    r.Name = nameof(HardwareOpcodes.DPS_FORCE);
                    var mode = (DpsMode)f.U8();
                    var range = (DpsIRange)f.U8();
                    var vRange = (VRange)f.U8();
                    double force = LastStep(f, f.F64());
                    foreach (var dps in DpsChannels(f.Channels(_options.DpsChannels), r))
                    {
                        dps.Mode = mode;
                        dps.IRange = range;
                        dps.VRange = vRange;
                        dps.Force = force;
                    }
                    return Empty;
                }
                case HardwareOpcodes.DPS_CLAMP:
                {
                    r.Name = nameof(HardwareOpcodes.DPS_CLAMP);
                    var mode = (DpsMode)f.U8();
                    f.U8();
                    f.U8();
                    bool isHigh = f.Bool();
                    double value = f.F64();
                    bool current = DpsForcesVoltage(mode) != false;
                    foreach (var dps in DpsChannels(f.Channels(_options.DpsChannels), r))
                    {
                        dps.SetClamp(current, isHigh, value);
                    }
                    return Empty;
                }
                case HardwareOpcodes.DPS_CLAMP_VALUE:
                {
                    r.Name = nameof(HardwareOpcodes.DPS_CLAMP_VALUE);
                    int mode = f.U8();
                    double value = f.F64();
                    foreach (var dps in Dps.Skip(1))
                    {
                        if (mode == 0xFF || mode == (int)DpsClampMode.DpsClampHighCurrent) dps.IClampHigh = mode == 0xFF ? Math.Abs(value) : value;
                        if (mode == 0xFF || mode == (int)DpsClampMode.DpsClampLowCurrent) dps.IClampLow = mode == 0xFF ? -Math.Abs(value) : value;
                        if (mode == 0xFF || mode == (int)DpsClampMode.DpsClampHighVoltage) dps.VClampHigh = mode == 0xFF ? Math.Abs(value) : value;
                        if (mode == 0xFF || mode == (int)DpsClampMode.DpsClampLowVoltage) dps.VClampLow = mode == 0xFF ? -Math.Abs(value) : value;
                    }
                    return Empty;
                }
                case HardwareOpcodes.DPS_RELAY:
                {
                    r.Name = nameof(HardwareOpcodes.DPS_RELAY);
                    var state = (DpsRelayState)f.U8();
                    foreach (var dps in DpsChannels(f.Channels(_options.DpsChannels), r))
                    {
                        dps.Relay = state;
                    }
                    return Empty;
                }
                case HardwareOpcodes.DPS_READ_AVERAGE:
                    r.Name = nameof(HardwareOpcodes.DPS_READ_AVERAGE);
                    f.U8();
                    f.U16();
                    return DpsCodes();
                case HardwareOpcodes.DPS_READ_ANALOG:
                {
                    r.Name = nameof(HardwareOpcodes.DPS_READ_ANALOG);
                    var type = (MeasureType)f.U8();
                    f.U16();
                    f.U16();
                    f.Channels(_options.DpsChannels);
                    return AnalogBlocks(type, DpsCodes());
                }
                case HardwareOpcodes.DPS_CONTINUOUS_READBACK:
                    r.Name = nameof(HardwareOpcodes.DPS_CONTINUOUS_READBACK);
                    return ContinuousReadBack(f, r);
                case HardwareOpcodes.DPS_CURRENT_MONITOR:
                {
                    r.Name = nameof(HardwareOpcodes.DPS_CURRENT_MONITOR);
                    int channel = f.U16();
                    byte[] config = f.Rest();
                    DpsChannels(new[] { channel }, r).ToList().ForEach(t => t.CurrentMonitorConfig = config);
                    return Empty;
                }
                case HardwareOpcodes.PPMU_FORCE:
                {
                    r.Name = nameof(HardwareOpcodes.PPMU_FORCE);
                    var mode = (PpmuMode)f.U8();
                    var range = (PpmuIRange)f.U8();
                    var vRange = (VRange)f.U8();
                    double force = f.F64();
                    double clampHigh = f.F64();
                    double clampLow = f.F64();
                    int regFlag = f.U8();
                    double last = LastStep(f, force);
                    bool current = PpmuForcesVoltage(mode) != false;
                    foreach (var ppmu in PpmuChannels(f.Channels(_options.PpmuChannels), r))
                    {
                        ppmu.Mode = mode;
                        ppmu.IRange = range;
                        ppmu.VRange = vRange;
                        ppmu.Force = last;
                        ppmu.RegFlag = regFlag;
                        // Clamps ride along only when given as a real window (the factories send 0, 0).
                        if (clampHigh > clampLow)
                        {
                            ppmu.SetClamp(current, true, clampHigh);
                            ppmu.SetClamp(current, false, clampLow);
                        }
                    }
                    return Empty;
                }
                case HardwareOpcodes.PPMU_CLAMP:
                {
                    r.Name = nameof(HardwareOpcodes.PPMU_CLAMP);
                    var mode = (PpmuMode)f.U8();
                    f.U8();
                    f.U8();
                    bool isHigh = f.Bool();
                    f.Bool();
                    double value = f.F64();
                    bool current = PpmuForcesVoltage(mode) != false;
                    foreach (var ppmu in PpmuChannels(f.Channels(_options.PpmuChannels), r))
                    {
                        ppmu.SetClamp(current, isHigh, value);
                    }
                    return Empty;
                }
                case HardwareOpcodes.PPMU_CLAMP_VALUE:
                {
                    r.Name = nameof(HardwareOpcodes.PPMU_CLAMP_VALUE);
                    var mode = (PpmuClampMode)f.U8();
                    double value = f.F64();
                    foreach (var ppmu in Ppmu.Skip(1))
                    {
                        if (mode == PpmuClampMode.PpmuClampHighVoltage) ppmu.VClampHigh = value;
                        if (mode == PpmuClampMode.PpmuClampLowVoltage) ppmu.VClampLow = value;
                        if (mode == PpmuClampMode.PpmuClampHighCurrent) ppmu.IClampHigh = value;
                        if (mode == PpmuClampMode.PpmuClampLowCurrent) ppmu.IClampLow = value;
                        if (mode == PpmuClampMode.NotClamp) ppmu.IClampHigh = ppmu.IClampLow = ppmu.VClampHigh = ppmu.VClampLow = double.NaN;
                    }
                    return Empty;
                }
                case HardwareOpcodes.PPMU_READ:
                    r.Name = nameof(HardwareOpcodes.PPMU_READ);
                    return PpmuCodes(PpmuReadCode);
                case HardwareOpcodes.PPMU_READ_AVERAGE:
                {
                    r.Name = nameof(HardwareOpcodes.PPMU_READ_AVERAGE);
                    int times = f.U8();
                    f.U16();
                    if (f.Remaining > 0)
                    {
                        f.Bool();
                    }
                    var bytes = new List<byte>();
                    for (int channel = 1; channel <= _options.PpmuChannels; channel++)
                    {
                        int code = PpmuReadCode(channel);
                        long sum = (long)code * Math.Max(1, times);
                        bytes.AddRange(new[] { (byte)(code >> 8), (byte)code, (byte)(sum >> 24), (byte)(sum >> 16), (byte)(sum >> 8), (byte)sum });
                    }
                    return bytes.ToArray();
                }
                case HardwareOpcodes.PPMU_SETTING_MARK:
                    r.Name = nameof(HardwareOpcodes.PPMU_SETTING_MARK);
                    f.Bool();
                    SettingMarked.Clear();
                    SettingMarked.UnionWith(f.Channels(_options.PpmuChannels));
                    return Empty;
                case HardwareOpcodes.PPMU_SETTING_MEASURE:
                    r.Name = nameof(HardwareOpcodes.PPMU_SETTING_MEASURE);
                    return SettingMeasure(f, r);
                case HardwareOpcodes.PPMU_PIN_TO_PIN_MEASURE:
                {
                    r.Name = nameof(HardwareOpcodes.PPMU_PIN_TO_PIN_MEASURE);
                    var mode = (PpmuMode)f.U8();
                    var range = (PpmuIRange)f.U8();
                    double value = f.F64();
                    f.F64();
                    var channels = f.Channels(_options.PpmuChannels);
                    foreach (var ppmu in PpmuChannels(channels, r))
                    {
                        ppmu.Mode = mode;
                        ppmu.IRange = range;
                        ppmu.Force = value;
                    }
                    // Converted by the project as OS pin to pin: voltage.
                    return new byte[] { HardwareOpcodes.HEAD, HardwareOpcodes.PPMU_PIN_TO_PIN_MEASURE }
                        .Concat(PpmuCodes(t => PpmuCode(t, channels.Contains(t), false))).ToArray();
                }
                case HardwareOpcodes.PPMU_TRIGGER_SETTING:
                    r.Name = nameof(HardwareOpcodes.PPMU_TRIGGER_SETTING);
                    f.U16();
                    f.U32();
                    TriggerChannels = f.Channels(_options.PpmuChannels).Where(t => t >= 1 && t <= _options.PpmuChannels).OrderBy(t => t).ToArray();
                    TriggerGroups.Clear();
                    return Empty;
                case HardwareOpcodes.PPMU_TRIGGER_READ:
                    r.Name = nameof(HardwareOpcodes.PPMU_TRIGGER_READ);
                    return TriggerGroups.SelectMany(t => t).ToArray();
                case HardwareOpcodes.PPMU_READ_ANALOG:
                {
                    r.Name = nameof(HardwareOpcodes.PPMU_READ_ANALOG);
                    var type = (MeasureType)f.U8();
                    f.U16();
                    f.U16();
                    f.U16();
                    f.Channels(_options.PpmuChannels);
                    return AnalogBlocks(type, PpmuCodes(PpmuReadCode));
                }
                case HardwareOpcodes.PPMU_FORCE_OFFSET_CONFIG:
                case HardwareOpcodes.PPMU_FORCE_OFFSET_READ_CONFIG:
                    r.Name = OpcodeName(op);
                    Settings[r.Name] = f.Rest();
                    return Empty;
                case HardwareOpcodes.ANALOG_SIGNAL_START:
                case HardwareOpcodes.ANALOG_SIGNAL_STOP:
                case HardwareOpcodes.ANALOG_COLLECT_START:
                case HardwareOpcodes.ANALOG_COLLECT_STATISTIC:
                case HardwareOpcodes.ANALOG_COLLECT_VALUE:
                    r.Name = OpcodeName(op);
                    return Analog(op, f, r);
                case HardwareOpcodes.RELAY_SET:
                {
                    r.Name = nameof(HardwareOpcodes.RELAY_SET);
                    f.Bool();
                    int count = f.U16();
                    for (int i = 0; i < count; i++)
                    {
                        int channel = f.U16();
                        var state = (RelayState)f.U8();
                        PinChannels(new[] { channel }, r).ToList().ForEach(t => t.Relay = state);
                    }
                    return Empty;
                }
                case HardwareOpcodes.RELAY_STOP_ON_FAIL:
                    r.Name = nameof(HardwareOpcodes.RELAY_STOP_ON_FAIL);
                    PinChannels(f.Channels(PIN_CHANNELS), r).ToList().ForEach(t => t.Relay = RelayState.OPEN);
                    DpsChannels(f.Channels(_options.DpsChannels), r).ToList().ForEach(t => t.Relay = DpsRelayState.OPEN);
                    return Empty;
                case HardwareOpcodes.RELAY_OS_LEAKAGE_MARK:
                    r.Name = nameof(HardwareOpcodes.RELAY_OS_LEAKAGE_MARK);
                    f.Bool();
                    OsMarked.Clear();
                    OsMarked.UnionWith(f.Channels(PIN_CHANNELS));
                    return Empty;
                case HardwareOpcodes.RELAY_PER_PIN:
                {
                    r.Name = nameof(HardwareOpcodes.RELAY_PER_PIN);
                    var mode = (RelayMode)f.U8();
                    var state = mode == RelayMode.ToIO ? RelayState.FPGA : mode == RelayMode.ToPPMU ? RelayState.PPMU : RelayState.OPEN;
                    PinChannels(f.Channels(PIN_CHANNELS), r).ToList().ForEach(t => t.Relay = state);
                    return Empty;
                }
                case HardwareOpcodes.VT_TMUX:
                {
                    r.Name = nameof(HardwareOpcodes.VT_TMUX);
                    f.U8();
                    int relay = f.U8();
                    PinChannels(f.Channels(PIN_CHANNELS), r).ToList().ForEach(t => t.VtTmuxRelay = relay);
                    return Empty;
                }
                case HardwareOpcodes.VT_RESISTANCE:
                {
                    r.Name = nameof(HardwareOpcodes.VT_RESISTANCE);
                    int mode = f.U8();
                    double ohms = f.F64();
                    PinChannels(f.Channels(PIN_CHANNELS), r).ToList().ForEach(t => { t.VtResistanceMode = mode; t.VtOhms = ohms; });
                    return Empty;
                }
                case HardwareOpcodes.VT_VOLTAGE:
                {
                    r.Name = nameof(HardwareOpcodes.VT_VOLTAGE);
                    double volts = f.F64();
                    PinChannels(f.Channels(PIN_CHANNELS), r).ToList().ForEach(t => t.VtVolts = volts);
                    return Empty;
                }
                default:
                    return DecodeLevelsAndTiming(op, f, r);
            }
        }

        private byte[] DecodeLevelsAndTiming(byte op, FieldReader f, ReceivedCommand r)
        {
            switch (op)
            {
                case HardwareOpcodes.DCL_PRESET_VIHVIL:
                {
                    r.Name = nameof(HardwareOpcodes.DCL_PRESET_VIHVIL);
                    var table = f.Bool() ? VihTable : VilTable;
                    int count = f.U16();
                    table.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        table.Add(f.F64());
                    }
                    return Empty;
                }
                case HardwareOpcodes.DCL_PRESET_VOHVOL:
                {
                    r.Name = nameof(HardwareOpcodes.DCL_PRESET_VOHVOL);
                    int count = f.U16();
                    VohVolTable.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        VohVolTable.Add((f.F64(), f.F64()));
                    }
                    return Empty;
                }
                case 0x74:
                {
                    // The multi-K7 page write of the K7Sync and K7V2 downloads (0x0E 0x74,
                    // then per K7 address, data, CRC16).
                    r.Name = "PAGE_WRITE (0x0E 0x74)";
                    WritePages(f.Rest(), 0, r);
                    return Empty;
                }
                case HardwareOpcodes.DCL_FLOW_VIHVIL:
                {
                    r.Name = nameof(HardwareOpcodes.DCL_FLOW_VIHVIL);
                    bool isVih = f.Bool();
                    int address = f.U16();
                    f.U8();
                    f.U32();
                    // The address factory spaces the VIH/VIL presets 2 apart.
                    ApplyPreset(isVih ? DCLevelParaTypeVih : DCLevelParaTypeVil, address / 2, r);
                    return Empty;
                }
                case HardwareOpcodes.DCL_FLOW_VOHVOL:
                {
                    r.Name = nameof(HardwareOpcodes.DCL_FLOW_VOHVOL);
                    var which = (VOHVOL)f.U8();
                    int address = f.U16();
                    f.U8();
                    f.U32();
                    // The address factory spaces the VOH/VOL pairs 8 apart.
                    if (which != VOHVOL.VOL)
                    {
                        ApplyPreset(DCLevelParaTypeVoh, address / 8, r);
                    }
                    if (which != VOHVOL.VOH)
                    {
                        ApplyPreset(DCLevelParaTypeVol, address / 8, r);
                    }
                    return Empty;
                }
                case HardwareOpcodes.DCL_SET:
                {
                    r.Name = nameof(HardwareOpcodes.DCL_SET);
                    int type = f.U8();
                    double value = f.F64();
                    PinChannels(f.Channels(PIN_CHANNELS), r).ToList().ForEach(t => SetLevel(t, type, value));
                    return Empty;
                }
                case HardwareOpcodes.DCL_TMUX:
                case HardwareOpcodes.DCL_COMPARE_SOURCE:
                case HardwareOpcodes.DCL_DEFAULT:
                    r.Name = OpcodeName(op);
                    Settings[r.Name] = new[] { (byte)f.U8() };
                    return Empty;
                case HardwareOpcodes.DCL_START_GROUP:
                    r.Name = nameof(HardwareOpcodes.DCL_START_GROUP);
                    // Groups are numbered from 1 (DCLevelCommandFactoryV1).
                    ApplyPreset(f.U8(), f.U16() - 1, r);
                    return Empty;
                case HardwareOpcodes.DCL_LEVEL_SHIFT_BORDER:
                    r.Name = nameof(HardwareOpcodes.DCL_LEVEL_SHIFT_BORDER);
                    LevelShiftBorder = f.F64();
                    return Empty;
                case HardwareOpcodes.DCL_TTR_PRELOAD:
                {
                    r.Name = nameof(HardwareOpcodes.DCL_TTR_PRELOAD);
                    int slot = f.U16();
                    double vih = f.F64(), vil = f.F64(), voh = f.F64(), vol = f.F64();
                    int count = f.U16();
                    var channels = Enumerable.Range(0, count).Select(t => f.U16()).ToArray();
                    LevelSlots[slot] = (vih, vil, voh, vol, channels);
                    return Empty;
                }
                case HardwareOpcodes.DCL_TTR_START:
                {
                    r.Name = nameof(HardwareOpcodes.DCL_TTR_START);
                    int slot = (int)f.U32();
                    if (!LevelSlots.TryGetValue(slot, out var set))
                    {
                        Error(r, $"level slot {slot} was never loaded (0x7C)");
                        return Empty;
                    }
                    var channels = set.Channels.Length == 0 ? Enumerable.Range(1, PIN_CHANNELS).ToArray() : set.Channels;
                    foreach (var pin in PinChannels(channels, r))
                    {
                        pin.Vih = set.Vih;
                        pin.Vil = set.Vil;
                        pin.Voh = set.Voh;
                        pin.Vol = set.Vol;
                    }
                    return Empty;
                }
                case HardwareOpcodes.AC_DDS:
                    r.Name = nameof(HardwareOpcodes.AC_DDS);
                    DdsPeriodNs = f.F64();
                    Settings[r.Name] = f.Rest();
                    return Empty;
                case HardwareOpcodes.AC_CHX:
                {
                    r.Name = nameof(HardwareOpcodes.AC_CHX);
                    var pins = PinChannels(new[] { f.U16() }, r).ToList();
                    double period = f.F64();
                    int fmt = f.U8(), compare = f.U8();
                    byte[] steps = f.Bytes(6);
                    bool keepAlive = f.Bool();
                    double on = f.F64(), data = f.F64(), ret = f.F64();
                    f.F64();
                    pins.ForEach(t =>
                    {
                        t.PeriodNs = period; t.Fmt = fmt; t.CompareMode = compare; t.KeepAlive = keepAlive; t.DriveOn = on; t.DriveData = data; t.DriveReturn = ret;
                        (t.DriveOnStep, t.DriveDataStep, t.DriveReturnStep, t.DriveOffStep, t.OpenStep, t.Taps) = (steps[0], steps[1], steps[2], steps[3], steps[4], steps[5]);
                    });
                    return Empty;
                }
                case HardwareOpcodes.AC_CPX:
                {
                    r.Name = nameof(HardwareOpcodes.AC_CPX);
                    var pins = PinChannels(new[] { f.U16() }, r).ToList();
                    double period = f.F64();
                    int compare = f.U8(), open = f.U8(), close = f.U8();
                    f.U8();
                    int cross = f.I32();
                    f.F64();
                    pins.ForEach(t => { t.PeriodNs = period; t.CompareMode = compare; t.CompareOpen = open; t.CompareClose = close; t.Cross = cross; });
                    return Empty;
                }
                case HardwareOpcodes.AC_CLK:
                    r.Name = nameof(HardwareOpcodes.AC_CLK);
                    Settings[r.Name] = f.Rest();
                    return Empty;
                default:
                    return null;
            }
        }

        /// <summary>
        /// 0xE6 sub-code: 0x01 level defaults, 0x03 presetting start table
        /// (K7U1), 0x04 start pattern, 0x06/0x07 presetting table, 0x15 debug pins, 0x18 register write.
        /// </summary>
        private byte[] ConfigWrite(FieldReader f, ReceivedCommand r)
        {
            int sub = f.U8();
            switch (sub)
            {
                case HardwareOpcodes.CONFIG_CHANNEL_LEVEL:
                    r.Name = nameof(HardwareOpcodes.CONFIG_CHANNEL_LEVEL);
                    Settings[r.Name] = f.Rest();
                    return Empty;
                case 0x03:
                    r.Name = "CONFIG_PRESETTING_START (0x0E 0xE6 0x03)";
                    Settings["PRESETTING_START"] = f.Rest();
                    return Empty;
                case HardwareOpcodes.CONFIG_START_PATTERN:
                    r.Name = nameof(HardwareOpcodes.CONFIG_START_PATTERN);
                    StartPattern(f.U16(), r);
                    return Empty;
                case HardwareOpcodes.CONFIG_PRESETTING:
                    r.Name = nameof(HardwareOpcodes.CONFIG_PRESETTING);
                    Settings["PRESETTING"] = f.Rest();
                    return Empty;
                case HardwareOpcodes.CONFIG_PRESETTING_PAGE:
                    r.Name = nameof(HardwareOpcodes.CONFIG_PRESETTING_PAGE);
                    Settings["PRESETTING/" + f.U16()] = f.Rest();
                    return Empty;
                case 0x15:
                    // The shmoo's debug-pin setting before each point: 0x15 0x00 reg, 9 x 0x00, value.
                    r.Name = "CONFIG_DEBUG (0x0E 0xE6 0x15)";
                    Settings[$"DEBUG/{f.U16():X4}"] = f.Rest();
                    return Empty;
                case HardwareOpcodes.CONFIG_REGISTER:
                {
                    r.Name = nameof(HardwareOpcodes.CONFIG_REGISTER);
                    // 10-byte form 0x18 0x00 reg k7 0x00 addr hi lo; PatternDirectionDomain sends a
                    // 9-byte form without the first 0x00.
                    if (f.Remaining == 7)
                    {
                        f.U8();
                    }
                    int register = f.U8(), k7 = f.U8();
                    f.U8();
                    int address = f.U8();
                    Registers[$"{register:X2}/{k7:X2}/{address:X2}"] = f.U16();
                    return Empty;
                }
                default:
                    r.Name = $"CONFIG_WRITE 0x{sub:X2}";
                    Error(r, $"unknown CONFIG_WRITE sub-code 0x{sub:X2}");
                    f.Rest();
                    return Empty;
            }
        }

        #endregion

        #region instrument helpers

        /// <summary>
        /// The value a stepped force ends at, from the fields after the force (b offset, u16
        /// repeatCount, u32 delayNs, f64 repeatOffset): force + (repeatCount - 1) x repeatOffset.
        /// </summary>
        private static double LastStep(FieldReader f, double force)
        {
            f.Bool();
            int repeat = f.U16();
            f.U32();
            return force + Math.Max(0, repeat - 1) * f.F64();
        }

        /// <summary>
        /// A PPMU read through the pin relay, voltage in the high-precision span when the
        /// channel's VRange is the project's VRANGE_15V.
        /// </summary>
        private int PpmuReadCode(int channel)
        {
            return PpmuCode(channel, false, null, (int)Ppmu[channel].VRange == _ppmuHighPrecision);
        }

        /// <summary>
        /// 0x55: forces the grouped channels (the marked ones are left out), connects the PPMU to
        /// them for the measure, and answers 0x0E 0x55 and a code per PPMU channel.
        /// </summary>
        private byte[] SettingMeasure(FieldReader f, ReceivedCommand r)
        {
            var mode = (PpmuMode)f.U8();
            var range = (PpmuIRange)f.U8();
            int vRange = f.U8();
            double force = f.F64();
            int measureMode = f.U8();
            f.F64();
            int testMode = f.U8();
            double otherVolts = f.F64();
            int groups = f.U16();
            var channels = new HashSet<int>();
            for (int i = 0; i < groups; i++)
            {
                channels.UnionWith(f.Channels(_options.PpmuChannels));
            }
            channels.ExceptWith(SettingMarked);
            Settings["PPMU_SETTING_MEASURE/testMode,otherVolts"] = Encoding.ASCII.GetBytes($"{testMode},{otherVolts}");
            foreach (var ppmu in PpmuChannels(channels.ToArray(), r))
            {
                ppmu.Mode = mode;
                ppmu.IRange = range;
                ppmu.VRange = vRange == 0xFF ? VRange.Normal : (VRange)vRange;
                ppmu.Force = force;
            }
            // With a measure mode the project converts OS as voltage and leakage as current.
            bool? current = measureMode == 0xFF ? (bool?)null
                : !((PpmuSettingMeasureMode)measureMode == PpmuSettingMeasureMode.OS || (PpmuSettingMeasureMode)measureMode == PpmuSettingMeasureMode.OS_PinToPin);
            return new byte[] { HardwareOpcodes.HEAD, HardwareOpcodes.PPMU_SETTING_MEASURE }
                .Concat(PpmuCodes(t => PpmuCode(t, channels.Contains(t), current))).ToArray();
        }

        /// <summary>
        /// One copy of the codes for each MeasureType bit set (Average, Max, Min): the stand-in's
        /// readings do not vary between samples.
        /// </summary>
        private static byte[] AnalogBlocks(MeasureType type, byte[] codes)
        {
            int blocks = new[] { MeasureType.Average, MeasureType.Max, MeasureType.Min }.Count(t => type.HasFlag(t));
            return Enumerable.Repeat(codes, blocks).SelectMany(t => t).ToArray();
        }

        /// <summary>
        /// 0x45: steps the listed channels from startV to endV (60 mA range) and answers u8 groups,
        /// per step and run of consecutive channels: u8 first channel, u8 n, n x (u16 voltage
        /// code, u16 current code). The voltage comes first because ReadBackDataCalculator
        /// .CalcDPSContinuousReadBackValues takes the current from bytes 2..3 of each entry.
        /// </summary>
        private byte[] ContinuousReadBack(FieldReader f, ReceivedCommand r)
        {
            double start = f.F64(), end = f.F64(), step = f.F64();
            f.F64();
            f.F64();
            f.U8();
            var channels = DpsChannels(f.Channels(_options.DpsChannels), r).Select(t => t.Channel).Distinct().OrderBy(t => t).ToList();
            var runs = new List<List<int>>();
            foreach (int channel in channels)
            {
                if (runs.Count > 0 && runs[runs.Count - 1].Last() == channel - 1 && runs[runs.Count - 1].Count < 255)
                {
                    runs[runs.Count - 1].Add(channel);
                }
                else
                {
                    runs.Add(new List<int> { channel });
                }
            }
            var groups = new List<byte>();
            int groupCount = 0;
            int steps = step == 0 ? 1 : (int)Math.Floor((end - start) / step + 1e-9) + 1;
            for (int i = 0; i < Math.Max(1, steps) && groupCount + runs.Count <= 255; i++)
            {
                foreach (var run in runs)
                {
                    groups.Add((byte)run[0]);
                    groups.Add((byte)run.Count);
                    foreach (int channel in run)
                    {
                        var dps = Dps[channel];
                        dps.Mode = DpsMode.FVMI;
                        dps.IRange = DpsIRange._60mA;
                        dps.Force = start + i * step;
                        var reading = DpsReading(channel);
                        int volts = Electrics.VoltsCode(reading.Volts, _options.AdcZeroCode, false);
                        int amps = Electrics.AmpsCode(reading.Amps, _options.AdcZeroCode, SenseOhms[(int)DpsIRange._60mA]);
                        groups.AddRange(new[] { (byte)(volts >> 8), (byte)volts, (byte)(amps >> 8), (byte)amps });
                    }
                    groupCount++;
                }
            }
            return new[] { (byte)groupCount }.Concat(groups).ToArray();
        }

        private void Gang(FieldReader f)
        {
            foreach (var dps in Dps.Skip(1))
            {
                dps.GangFirst = dps.GangCount = 0;
            }
            int count = f.U8();
            for (int i = 0; i < count; i++)
            {
                int first = f.U8(), size = f.U8();
                for (int channel = first; channel < first + size && channel <= _options.DpsChannels; channel++)
                {
                    if (channel >= 1)
                    {
                        Dps[channel].GangFirst = first;
                        Dps[channel].GangCount = size;
                    }
                }
            }
        }

        private byte[] Temperature(int target)
        {
            double watts = target == HardwareOpcodes.TARGET_PPMU
                ? Enumerable.Range(1, _options.PpmuChannels).Sum(t => { var p = PpmuReading(t); return Math.Abs(p.Volts * p.Amps); })
                : Enumerable.Range(1, _options.DpsChannels).Sum(t => { var p = DpsReading(t); return Dps[t].IsConnected ? Math.Abs(p.Volts * p.Amps) : 0; });
            int code = (int)Math.Round((Dut.AmbientCelsius + Dut.CelsiusPerWatt * watts) / 0.0625);
            return Codes(Enumerable.Repeat(code, TEMPERATURE_SENSORS));
        }

        #endregion

        #region levels

        private const int DCLevelParaTypeVih = 0;

        private const int DCLevelParaTypeVil = 1;

        private const int DCLevelParaTypeVoh = 2;

        private const int DCLevelParaTypeVol = 3;

        /// <summary>
        /// One level by its DCLevelParaType number (VIH, VIL, VOH, VOL; others kept aside).
        /// </summary>
        private static void SetLevel(PinState pin, int type, double value)
        {
            switch (type)
            {
                case DCLevelParaTypeVih: pin.Vih = value; break;
                case DCLevelParaTypeVil: pin.Vil = value; break;
                case DCLevelParaTypeVoh: pin.Voh = value; break;
                case DCLevelParaTypeVol: pin.Vol = value; break;
                default: pin.OtherLevels[type] = value; break;
            }
        }

        /// <summary>
        /// Every pin takes the preset level at <paramref name="index"/> (VIH/VIL tables of 0x72,
        /// VOH/VOL pairs of 0x73).
        /// </summary>
        private void ApplyPreset(int type, int index, ReceivedCommand r)
        {
            double? value = null;
            if (type == DCLevelParaTypeVih && index < VihTable.Count) value = VihTable[index];
            if (type == DCLevelParaTypeVil && index < VilTable.Count) value = VilTable[index];
            if (type == DCLevelParaTypeVoh && index < VohVolTable.Count) value = VohVolTable[index].Voh;
            if (type == DCLevelParaTypeVol && index < VohVolTable.Count) value = VohVolTable[index].Vol;
            if (value == null)
            {
                Error(r, $"no preset level {type} at index {index}");
                return;
            }
            foreach (var pin in Pins.Skip(1))
            {
                SetLevel(pin, type, value.Value);
            }
        }

        #endregion

        #region common

        private IEnumerable<DpsChannelState> DpsChannels(int[] channels, ReceivedCommand r)
        {
            return Valid(channels, _options.DpsChannels, r).Select(t => Dps[t]);
        }

        private IEnumerable<PpmuChannelState> PpmuChannels(int[] channels, ReceivedCommand r)
        {
            return Valid(channels, _options.PpmuChannels, r).Select(t => Ppmu[t]);
        }

        private IEnumerable<PinState> PinChannels(int[] channels, ReceivedCommand r)
        {
            return Valid(channels, PIN_CHANNELS, r).Select(t => Pins[t]);
        }

        private IEnumerable<int> Valid(int[] channels, int max, ReceivedCommand r)
        {
            var bad = channels.Where(t => t < 1 || t > max).ToList();
            if (bad.Count > 0)
            {
                Error(r, $"channels out of 1..{max}: {string.Join(",", bad)}");
            }
            return channels.Where(t => t >= 1 && t <= max).ToList();
        }

        private byte[] Unknown(ReceivedCommand r)
        {
            Error(r, "unknown command " + BitConverter.ToString(r.Bytes, 0, Math.Min(r.Bytes.Length, 16)));
            return Empty;
        }

        private void Error(ReceivedCommand r, string message)
        {
            string text = $"slot {SlotNo} {r?.Name ?? "?"}: {message}";
            Errors.Add(text);
            Console.Error.WriteLine("[TesterStandIn] " + text);
        }

        private static string OpcodeName(byte op)
        {
            return typeof(HardwareOpcodes).GetFields()
                .Where(t => t.IsLiteral && t.FieldType == typeof(byte) && (byte)t.GetRawConstantValue() == op)
                .Select(t => t.Name)
                .FirstOrDefault(t => t == "REG_WRITE" || t == "REG_READ"
                    || !new[] { "TARGET_", "CONFIG_", "MODE_", "ADDR_", "REG_" }.Any(t.StartsWith) && t != "HEAD" && t != "ALL_K7")
                ?? $"0x{op:X2}";
        }

        private static int? EnumValue<T>(string name) where T : struct, Enum
        {
            return Enum.TryParse<T>(name, out var value) ? Convert.ToInt32(value) : (int?)null;
        }

        #endregion
    }
}
