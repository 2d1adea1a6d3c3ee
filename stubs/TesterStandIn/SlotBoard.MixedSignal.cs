// Part of TesterStandIn, the stand-in for the tester hardware (see TesterStandIn.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Model.MixSignal;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Stubs.TesterStandIn
{
    /// <summary>
    /// The PPMU signal generator and digitiser (0x5C-0x60) and the mixed-signal card (0xD0-0xDD)
    /// of a slot board. The card's DUT is a loopback: ADC channel n sees DAC channel n.
    /// </summary>
    public sealed partial class SlotBoard
    {
        /// <summary>
        /// Digitiser points per 0x60 group.
        /// </summary>
        private const int DIGITISER_GROUP = 500;

        /// <summary>
        /// Digitiser interval unit (us) of 0x5E.
        /// </summary>
        private const double DIGITISER_UNIT_US = 4;

        /// <summary>
        /// Samples per packet of a 0xD5 or raw 0xDA read, and the samples analysed for the dynamic
        /// parameters.
        /// </summary>
        private const int PACKET_SAMPLES = 1024;

        private const int MAX_ANALYSED_SAMPLES = 4096;

        private const double DEFAULT_SAMPLE_HZ = 1e6;

        /// <summary>
        /// One DAC channel of the card: its HP DAC configuration (0xD7) and the wave it runs (0xD9).
        /// </summary>
        public sealed class DacState
        {
            public int WaveformType { get; set; }

            public double SampleHz { get; set; } = DEFAULT_SAMPLE_HZ;

            public double CommonVolts { get; set; }

            /// <summary>
            /// Sine amplitude (peak) or static voltage.
            /// </summary>
            public double AmplitudeVolts { get; set; }

            public double RomHz { get; set; }

            /// <summary>
            /// Index of the loaded wave it runs (0xD9 start), -1 when stopped.
            /// </summary>
            public int WaveIndex { get; set; } = -1;
        }

        /// <summary>
        /// One loaded wave (0xDB, 0xDC): WaveformLoadType (0 sine, 1 square, 2 ramp), peak
        /// amplitude, frequency, phase in degrees.
        /// </summary>
        public sealed class WaveState
        {
            public int LoadType { get; set; }

            public double AmplitudeVolts { get; set; }

            public double Hz { get; set; }

            public double PhaseDegrees { get; set; }
        }

        #region state

        public bool MsTestMode { get; private set; }

        /// <summary>
        /// Samples of a test-data read (0xD3 depth; Unit2 counts in 1024s).
        /// </summary>
        public int MsDepth { get; private set; } = 1024;

        public Dictionary<int, DacState> MsDacs { get; } = new Dictionary<int, DacState>();

        /// <summary>
        /// ADC channels: samples per read (depth, else count) and sample rate of their HP ADC
        /// configuration (0xD8).
        /// </summary>
        public Dictionary<int, (int Samples, double SampleHz)> MsAdcs { get; } = new Dictionary<int, (int, double)>();

        public Dictionary<int, WaveState> MsWaves { get; } = new Dictionary<int, WaveState>();

        /// <summary>
        /// Connection mode (ConnectionMode) of each card channel (0xD6).
        /// </summary>
        public Dictionary<int, int> MsConnections { get; } = new Dictionary<int, int>();

        /// <summary>
        /// Next packet of each read (opcode, channel) under way.
        /// </summary>
        private readonly Dictionary<(byte, int), int> _MsNextPacket = new Dictionary<(byte, int), int>();

        #endregion

        #region PPMU generator and digitiser

        private byte[] Analog(byte op, FieldReader f, ReceivedCommand r)
        {
            switch (op)
            {
                case HardwareOpcodes.ANALOG_SIGNAL_START:
                {
                    var type = (SignalType)f.U8();
                    double hz = f.F64(), amplitude = f.F64(), offset = f.F64(), duty = f.F64();
                    foreach (var ppmu in PpmuChannels(new[] { f.U16() }, r))
                    {
                        ppmu.GeneratorOn = true;
                        ppmu.GeneratorType = type;
                        ppmu.GeneratorHz = hz;
                        ppmu.GeneratorAmplitude = amplitude;
                        ppmu.GeneratorOffset = offset;
                        ppmu.GeneratorDuty = duty;
                    }
                    return Empty;
                }
                case HardwareOpcodes.ANALOG_SIGNAL_STOP:
                    PpmuChannels(new[] { f.U16() }, r).ToList().ForEach(t => t.GeneratorOn = false);
                    return Empty;
                case HardwareOpcodes.ANALOG_COLLECT_START:
                {
                    int channel = f.U16();
                    long samples = f.U32();
                    int interval = f.U16();
                    PpmuChannels(new[] { channel }, r).ToList().ForEach(t => { t.DigitiserSamples = (int)samples; t.DigitiserIntervalUs = interval * DIGITISER_UNIT_US; });
                    return Empty;
                }
                case HardwareOpcodes.ANALOG_COLLECT_STATISTIC:
                {
                    var ppmu = PpmuChannels(new[] { f.U16() }, r).FirstOrDefault();
                    long samples = ppmu?.DigitiserSamples ?? 0;
                    return new[] { (byte)(samples >> 24), (byte)(samples >> 16), (byte)(samples >> 8), (byte)samples };
                }
                default:
                {
                    // ANALOG_COLLECT_VALUE: u8 0, u8 last, u16 n, n x i16 millivolts; point i
                    // (from 1) is the pin at i x interval.
                    var ppmu = PpmuChannels(new[] { f.U16() }, r).FirstOrDefault();
                    int group = f.U16();
                    int total = ppmu?.DigitiserSamples ?? 0;
                    int first = group * DIGITISER_GROUP;
                    int count = Math.Max(0, Math.Min(DIGITISER_GROUP, total - first));
                    var reply = new List<byte> { 0, (byte)(first + count >= total ? 1 : 0), (byte)(count >> 8), (byte)count };
                    for (int i = first + 1; i <= first + count; i++)
                    {
                        double volts = PinWave(ppmu, i * ppmu.DigitiserIntervalUs / 1e6);
                        short mv = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(volts * 1000)));
                        reply.Add((byte)(mv >> 8));
                        reply.Add((byte)mv);
                    }
                    return reply.ToArray();
                }
            }
        }

        /// <summary>
        /// The pin of a PPMU channel at time t: its generator (amplitude peak to peak, as
        /// AnalogWaveGenerator draws it), else the PPMU's DC reading.
        /// </summary>
        private double PinWave(PpmuChannelState ppmu, double t)
        {
            if (!ppmu.GeneratorOn || ppmu.GeneratorHz <= 0)
            {
                return PpmuReading(ppmu.Channel).Volts;
            }
            double half = ppmu.GeneratorAmplitude / 2;
            double phase = t * ppmu.GeneratorHz % 1;
            switch (ppmu.GeneratorType)
            {
                case SignalType.Square:
                    return ppmu.GeneratorOffset + (phase < ppmu.GeneratorDuty ? half : -half);
                case SignalType.Triangular:
                    return ppmu.GeneratorOffset + (phase < 0.5 ? 4 * half * phase - half : -4 * half * phase + 3 * half);
                default:
                    return ppmu.GeneratorOffset + half * Math.Sin(2 * Math.PI * ppmu.GeneratorHz * t);
            }
        }

        #endregion

        #region mixed-signal card

        private byte[] DecodeMixedSignal(byte op, FieldReader f, ReceivedCommand r)
        {
            switch (op)
            {
                case HardwareOpcodes.MS_RESET:
                    r.Name = nameof(HardwareOpcodes.MS_RESET);
                    MsDacs.Clear();
                    MsAdcs.Clear();
                    MsWaves.Clear();
                    MsConnections.Clear();
                    _MsNextPacket.Clear();
                    MsTestMode = false;
                    return Empty;
                case HardwareOpcodes.MS_ENTER_TEST_MODE:
                case HardwareOpcodes.MS_EXIT_TEST_MODE:
                    r.Name = OpcodeName(op);
                    MsTestMode = op == HardwareOpcodes.MS_ENTER_TEST_MODE;
                    return Empty;
                case HardwareOpcodes.MS_SIMULATION_PARA:
                {
                    r.Name = nameof(HardwareOpcodes.MS_SIMULATION_PARA);
                    var unit = (DeepUnit)f.U8();
                    long deep = f.U32();
                    MsDepth = (int)Math.Min(int.MaxValue, deep * (unit == DeepUnit.Unit2 ? 1024 : 1));
                    return Empty;
                }
                case HardwareOpcodes.MS_START:
                case HardwareOpcodes.MS_DUT_TRIGGER:
                    r.Name = OpcodeName(op);
                    Settings[r.Name] = new[] { (byte)f.U8() };
                    return Empty;
                case HardwareOpcodes.MS_READ_TEST_DATA:
                {
                    // u8 mode (1 = DC), u8 channel, u16 packets still to come (0: last), u16 n =
                    // samples of the whole read (MsDepth, low 16 bits), then this packet's 24-bit codes.
                    r.Name = nameof(HardwareOpcodes.MS_READ_TEST_DATA);
                    f.U8();
                    int channel = f.U16();
                    MsDacs.TryGetValue(channel, out var dac);
                    var (first, count, left) = NextPacket(op, channel, MsDepth);
                    double hz = dac?.SampleHz > 0 ? dac.SampleHz : DEFAULT_SAMPLE_HZ;
                    bool dc = dac == null || (dac.WaveIndex < 0 && dac.WaveformType == (int)WaveformType.StaticVoltage);
                    var reply = new List<byte> { (byte)(dc ? 1 : 0), (byte)channel, (byte)(left >> 8), (byte)left, (byte)(MsDepth >> 8), (byte)MsDepth };
                    reply.AddRange(Enumerable.Range(first, count).SelectMany(t => Code24(DacVolts(channel, t / hz))));
                    return reply.ToArray();
                }
                case HardwareOpcodes.MS_CONNECT:
                {
                    r.Name = nameof(HardwareOpcodes.MS_CONNECT);
                    f.U8();
                    int mode = f.U8();
                    foreach (int channel in f.Channels(PIN_CHANNELS))
                    {
                        MsConnections[channel] = mode;
                    }
                    return Empty;
                }
                case HardwareOpcodes.MS_HPDAC_CONFIG:
                {
                    r.Name = nameof(HardwareOpcodes.MS_HPDAC_CONFIG);
                    double sampleHz = FrequencyFactor(f.U8());
                    sampleHz *= f.U32();
                    double common = VoltageFactor(f.U8());
                    common *= f.I32();
                    int waveform = f.U8();
                    f.Bytes(3);
                    double amplitude = VoltageFactor(f.U8());
                    amplitude *= f.I32();
                    double romHz = f.U8() == (int)RomWaveFrequencyUnit.KHZ ? 1e3 : 1;
                    romHz *= f.I32();
                    foreach (int channel in f.Channels(PIN_CHANNELS))
                    {
                        int waveIndex = MsDacs.TryGetValue(channel, out var old) ? old.WaveIndex : -1;
                        MsDacs[channel] = new DacState { SampleHz = sampleHz, CommonVolts = common, WaveformType = waveform, AmplitudeVolts = amplitude, RomHz = romHz, WaveIndex = waveIndex };
                    }
                    return Empty;
                }
                case HardwareOpcodes.MS_HPADC_CONFIG:
                {
                    r.Name = nameof(HardwareOpcodes.MS_HPADC_CONFIG);
                    int count = f.I32();
                    double sampleHz = FrequencyFactor(f.U8());
                    sampleHz *= f.U32();
                    f.U8();
                    f.U32();
                    long depth = f.U8() == (int)SampleDepthUnit._1M ? 1 << 20 : 1 << 10;
                    depth *= f.U32();
                    f.Bytes(4);
                    // Samples of a read: the sample depth, else the sample count.
                    int samples = (int)Math.Min(int.MaxValue, depth > 0 ? depth : count);
                    foreach (int channel in f.Channels(PIN_CHANNELS))
                    {
                        MsAdcs[channel] = (samples, sampleHz);
                    }
                    return Empty;
                }
                case HardwareOpcodes.MS_START_DAC_ADC:
                {
                    r.Name = nameof(HardwareOpcodes.MS_START_DAC_ADC);
                    f.U8();
                    int waveIndex = f.U16();
                    var which = (DACOrADCSel)f.U8();
                    var run = (RunState)f.U8();
                    foreach (int channel in f.Channels(PIN_CHANNELS))
                    {
                        if (which != DACOrADCSel.ADC)
                        {
                            if (!MsDacs.TryGetValue(channel, out var dac))
                            {
                                MsDacs[channel] = dac = new DacState();
                            }
                            dac.WaveIndex = run == RunState.Start ? waveIndex : -1;
                        }
                    }
                    return Empty;
                }
                case HardwareOpcodes.MS_ADC_READ:
                    r.Name = nameof(HardwareOpcodes.MS_ADC_READ);
                    return AdcRead(f.U16(), f.U8(), f.U8());
                case HardwareOpcodes.MS_WAVE_SPACE:
                {
                    r.Name = nameof(HardwareOpcodes.MS_WAVE_SPACE);
                    f.U8();
                    f.U8();
                    int count = f.U16();
                    for (int i = 0; i < count; i++)
                    {
                        Wave(f);
                    }
                    return Empty;
                }
                case HardwareOpcodes.MS_WAVE_LOAD:
                    r.Name = nameof(HardwareOpcodes.MS_WAVE_LOAD);
                    Wave(f);
                    return Empty;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The samples [first, first + count) that the next packet of a read of total samples
        /// carries, and the packets still to come after it (at most 0xFFFF); after the last
        /// packet the read starts again.
        /// </summary>
        private (int First, int Count, int Left) NextPacket(byte op, int channel, int total)
        {
            _MsNextPacket.TryGetValue((op, channel), out int packet);
            int left = Math.Max(1, (total + PACKET_SAMPLES - 1) / PACKET_SAMPLES) - packet - 1;
            if (left > 0)
            {
                _MsNextPacket[(op, channel)] = packet + 1;
            }
            else
            {
                _MsNextPacket.Remove((op, channel));
            }
            int first = packet * PACKET_SAMPLES;
            return (first, Math.Max(0, Math.Min(PACKET_SAMPLES, total - first)), Math.Min(left, 0xFFFF));
        }

        private void Wave(FieldReader f)
        {
            int index = f.U16();
            f.U8();
            int loadType = f.U8();
            double amplitude = VoltageFactor(f.U8());
            amplitude *= f.I32();
            double hz = FrequencyFactor(f.U8());
            hz *= f.I32();
            MsWaves[index] = new WaveState { LoadType = loadType, AmplitudeVolts = amplitude, Hz = hz, PhaseDegrees = f.I32() };
        }

        /// <summary>
        /// The output of DAC channel n at time t: its running wave, else its configuration
        /// (RomSin: common + amplitude·sin; StaticVoltage: the amplitude field; RomRamp: a ramp).
        /// </summary>
        private double DacVolts(int channel, double t)
        {
            if (!MsDacs.TryGetValue(channel, out var dac))
            {
                return 0;
            }
            if (dac.WaveIndex >= 0 && MsWaves.TryGetValue(dac.WaveIndex, out var wave))
            {
                double phase = (t * wave.Hz + wave.PhaseDegrees / 360) % 1;
                switch (wave.LoadType)
                {
                    case (int)WaveformLoadType.Square:
                        return dac.CommonVolts + (phase < 0.5 ? wave.AmplitudeVolts : -wave.AmplitudeVolts);
                    case (int)WaveformLoadType.Ramp:
                        return dac.CommonVolts + wave.AmplitudeVolts * (2 * phase - 1);
                    default:
                        return dac.CommonVolts + wave.AmplitudeVolts * Math.Sin(2 * Math.PI * phase);
                }
            }
            switch (dac.WaveformType)
            {
                case (int)WaveformType.RomSin:
                    return dac.CommonVolts + dac.AmplitudeVolts * Math.Sin(2 * Math.PI * dac.RomHz * t);
                case (int)WaveformType.StaticVoltage:
                    return dac.AmplitudeVolts;
                case (int)WaveformType.RomRamp:
                    return dac.CommonVolts + dac.AmplitudeVolts * (2 * (t * dac.RomHz % 1) - 1);
                default:
                    return dac.CommonVolts;
            }
        }

        /// <summary>
        /// 0xDA. Raw data (0): u8 mode, u8 type, u8 channel, u16 packets still to come (0: last),
        /// u16 n, n x 24-bit code; the read (depth, else count samples) comes in packets.
        /// Dynamic parameters (1): u8 mode, u8 type, u8 channel, then SNR, SINAD, ENOB, |THD|,
        /// SFDR (all x100, dB or bits) and the signal frequency in Hz, 3 bytes each. Spectrum (2):
        /// one packet as raw data with the amplitude of each bin.
        /// </summary>
        private byte[] AdcRead(int channel, int mode, int type)
        {
            MsAdcs.TryGetValue(channel, out var adc);
            double hz = adc.SampleHz > 0 ? adc.SampleHz : DEFAULT_SAMPLE_HZ;
            int total = adc.Samples > 0 ? adc.Samples : MsDepth;
            var (first, count, left) = type == 0 ? NextPacket(HardwareOpcodes.MS_ADC_READ, channel, total) : (0, Math.Min(total, MAX_ANALYSED_SAMPLES), 0);
            var samples = Enumerable.Range(first, count).Select(t => Volts24(Code24(DacVolts(channel, t / hz)))).ToArray();
            if (type == 1)
            {
                var metrics = Dynamics(samples, hz);
                var reply = new List<byte> { (byte)mode, (byte)type, (byte)channel };
                foreach (double value in metrics)
                {
                    int v = (int)Math.Max(0, Math.Min(0xFFFFFF, Math.Round(value)));
                    reply.AddRange(new[] { (byte)(v >> 16), (byte)(v >> 8), (byte)v });
                }
                return reply.ToArray();
            }
            if (type == 2)
            {
                samples = Spectrum(samples).Select(t => Math.Sqrt(t) * 2).ToArray();
            }
            var packet = new List<byte> { (byte)mode, (byte)type, (byte)channel, (byte)(left >> 8), (byte)left, (byte)(samples.Length >> 8), (byte)samples.Length };
            packet.AddRange(samples.SelectMany(Code24));
            return packet.ToArray();
        }

        /// <summary>
        /// SNR, SINAD, ENOB, |THD|, SFDR (x100) and the signal frequency (Hz) of a Hann-windowed
        /// DFT: the signal is the largest bin (from bin 2) ±2, harmonics 2..6 the same around
        /// their bins, noise every other bin but DC.
        /// </summary>
        private static double[] Dynamics(double[] samples, double sampleHz)
        {
            var power = Spectrum(samples);
            if (power.Length < 16)
            {
                return new double[6];
            }
            int fundamental = Enumerable.Range(2, power.Length - 2).OrderByDescending(t => power[t]).First();
            Func<int, IEnumerable<int>> around = center => Enumerable.Range(center - 2, 5).Where(t => t >= 1 && t < power.Length);
            var signalBins = new HashSet<int>(around(fundamental));
            var harmonicBins = new HashSet<int>(Enumerable.Range(2, 5).Select(h => Fold(h * fundamental, samples.Length)).SelectMany(around).Where(t => !signalBins.Contains(t)));
            double signal = signalBins.Sum(t => power[t]);
            double harmonics = harmonicBins.Sum(t => power[t]);
            var others = Enumerable.Range(1, power.Length - 1).Where(t => !signalBins.Contains(t)).ToList();
            double noise = others.Where(t => !harmonicBins.Contains(t)).Sum(t => power[t]);
            double spur = others.Select(t => power[t]).DefaultIfEmpty(0).Max();
            Func<double, double> db = ratio => Math.Min(200, 10 * Math.Log10(Math.Max(ratio, 1e-20)));
            double snr = db(signal / Math.Max(noise, 1e-30));
            double sinad = db(signal / Math.Max(noise + harmonics, 1e-30));
            return new[] { snr * 100, sinad * 100, (sinad - 1.76) / 6.02 * 100, Math.Abs(db(harmonics / signal)) * 100, db(power[fundamental] / Math.Max(spur, 1e-30)) * 100, fundamental * sampleHz / samples.Length };
        }

        private static int Fold(int bin, int n)
        {
            bin %= n;
            return bin > n / 2 ? n - bin : bin;
        }

        /// <summary>
        /// Power of each bin 0..n/2 of the Hann-windowed samples.
        /// </summary>
        private static double[] Spectrum(double[] samples)
        {
            int n = samples.Length;
            var power = new double[n / 2 + 1];
            var windowed = samples.Select((v, i) => v * (0.5 - 0.5 * Math.Cos(2 * Math.PI * i / Math.Max(1, n - 1)))).ToArray();
            for (int k = 0; k < power.Length; k++)
            {
                double re = 0, im = 0;
                for (int i = 0; i < n; i++)
                {
                    double angle = 2 * Math.PI * k * i / n;
                    re += windowed[i] * Math.Cos(angle);
                    im -= windowed[i] * Math.Sin(angle);
                }
                power[k] = (re * re + im * im) / ((double)n * n);
            }
            return power;
        }

        /// <summary>
        /// 4 bytes, big-endian, of the 24-bit code TestDataParser.Calc turns into volts:
        /// V = 5·code/2^23, negative codes offset by 16777215.
        /// </summary>
        private static byte[] Code24(double volts)
        {
            double scaled = Math.Max(-8388608, Math.Min(8388607, Math.Round(volts * 8388608 / 5)));
            int code = scaled < 0 ? (int)(scaled + 16777215) : (int)scaled;
            return new[] { (byte)(code >> 24), (byte)(code >> 16), (byte)(code >> 8), (byte)code };
        }

        private static double Volts24(byte[] code)
        {
            int value = code[0] << 24 | code[1] << 16 | code[2] << 8 | code[3];
            return value >= 8388608 ? 5 * ((double)value - 16777215) / 8388608 : 5 * (double)value / 8388608;
        }

        private static double VoltageFactor(int unit)
        {
            return unit == (int)VoltageUnit.uV ? 1e-6 : unit == (int)VoltageUnit.mV ? 1e-3 : 1;
        }

        private static double FrequencyFactor(int unit)
        {
            return unit == (int)FrequencyUnit.KHz ? 1e3 : unit == (int)FrequencyUnit.MHz ? 1e6 : unit == (int)FrequencyUnit.GHz ? 1e9 : 1;
        }

        #endregion
    }
}
