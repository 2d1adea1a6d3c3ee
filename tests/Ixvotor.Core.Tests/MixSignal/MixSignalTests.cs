/*
 * Drives the mix signal API over TCP against the card the bench serves on slot 1's port, then
 * checks the data read back and the bench board's recorded state. The first test sets a DC level
 * and a ROM sine on the HP DAC, captures with the HP ADC, and checks samples, parsed metrics and
 * the spectrum before tearing down. The second loads waveforms into the DAC's waveform space and
 * starts and stops one. The third makes the sample count too large for the reply header.
 * ConnectTCP comes first in each test, because every later call goes over that connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.MixSignal;
using Ixvotor.Core.Tests.SystemJobs;
using Xunit;
using static Ixvotor.Core.Tests.Model.ModelTestCatalog;

namespace Ixvotor.Core.Tests.MixSignal
{
    public class MixSignalTests
    {
        /// <summary>
        /// A bench whose channel map adds the card: DAC pin AOUT and ADC pin AIN on card channel
        /// site (the stand-in's ADC n sees DAC n).
        /// </summary>
        private static TestBench Bench()
        {
            // Both pins sit on slot 1 and are added once per site, with site n using card channel
            // n. That is why readings come back for channels 1 and 2.
            return new TestBench(fill: catalog => Benches.AddRows(catalog,
                Row("AOUT", 1, 1, 1, AllSignalType.SRC_HP), Row("AIN", 1, 1, 1, AllSignalType.CAP_HP),
                Row("AOUT", 1, 2, 2, AllSignalType.SRC_HP), Row("AIN", 1, 2, 2, AllSignalType.CAP_HP)));
        }

        [Fact]
        public void DcLevelAndSineSetOnTheCardAreReadBack()
        {
            using var bench = Bench();
            var ms = bench.Ctx.MixSignal;

            ms.ConnectTCP("127.0.0.1", bench.StandIn.PortOf(1));
            ms.Reset();
            ms.EnterTestMode();
            // These settings give each channel 2 row blocks and 2048 test values, which is 1024
            // values per block, as the DC assertions check.
            ms.ConfigSimulationPara(DeepUnit.Unit2, 2);
            ms.Connect(new[] { "AOUT" }, ConnectionMode.Source);
            // A static 1250 mV at 64 kHz sampling. Every DC value read back should be 1.25 V.
            ms.CreateHPDACBatch().SetPins(new[] { "AOUT" }).SetSampleUnit(FrequencyUnit.KHz).SetSampleFrequency(64)
                .SetWaveformType(WaveformType.StaticVoltage).SetStaticVoltageOrRomSinAmplitudeUnit(VoltageUnit.mV).SetStaticVoltageOrRomSinAmplitude(1250)
                .Execute();
            // Start in DC mode before reading, so each reading reports AnalogMode.DC.
            ms.Start(AnalogMode.DC);
            var dc = ms.ReadTestData(new[] { "AOUT" });

            // A 1 kHz ROM sine of 2000 mV amplitude around 0 mV, sampled at 64 kHz, which is 64
            // samples per period.
            ms.CreateHPDACBatch().SetPins(new[] { "AOUT" }).SetSampleUnit(FrequencyUnit.KHz).SetSampleFrequency(64)
                .SetWaveformType(WaveformType.RomSin).SetCommonVoltageUnit(VoltageUnit.mV).SetCommonVoltage(0)
                .SetStaticVoltageOrRomSinAmplitudeUnit(VoltageUnit.mV).SetStaticVoltageOrRomSinAmplitude(2000)
                .SetRomWaveFrequencyUnit(RomWaveFrequencyUnit.KHZ).SetRomWaveFrequency(1)
                .Execute();
            // A depth of 2 in 1K units gives the 2048 samples checked below.
            ms.CreateHPADCBatch().SetPins(new[] { "AIN" }).SetSampleUnit(FrequencyUnit.KHz).SetSampleFrequency(64)
                .SetSampleDepthUnit(SampleDepthUnit._1K).SetSampleDepth(2).Execute();
            ms.SetDUTTrigger(DUTTriggerMode.Start_ADC);
            var raw = ms.ReadADCData(new[] { "AIN" }, ReadDataType.RawWaveformData);
            // Converts only the first channel's raw block. For example, sample 1030 must equal
            // 2·sin(2π·1000·1030/64000).
            var samples = ms.CalcADCData(raw[0]);
            // Element 1 of the dynamic parameter read is parsed. It belongs to channel 2 and
            // carries an SFIG of 1000.
            var metrics = ms.ParseADCWaveformIndexResult(ms.ReadADCData(new[] { "AIN" }, ReadDataType.DynamicParameter)[1]);
            // For 2048 samples the result has one row of 1025 bins, which is 2048/2 + 1.
            var spectrum = ms.MatlabCalc(samples.ToArray());
            ms.ExitTestMode();
            ms.DisConnect(new[] { "AOUT" }, ConnectionMode.Open);
            ms.DisConnectTCP();

            // One reading per site, since AOUT is mapped on sites 1 and 2.
            Assert.Equal(new[] { 1, 2 }, dc.Select(t => t.ChannelNo));
            Assert.All(dc, t => Assert.Equal(AnalogMode.DC, t.AnalogMode));
            Assert.All(dc, t => Assert.Equal(2, t.RowData.Count));
            Assert.All(dc, t => Assert.Equal(2048, t.TestValues.Count));
            Assert.All(dc.SelectMany(t => t.TestValues), v => Assert.Equal(1.25, v, 5));
            Assert.Equal((1, 2), (raw[0].ChannelNo, raw[0].RawData.Count));
            Assert.Equal(2048, samples.Count);
            Assert.Equal(2 * Math.Sin(2 * Math.PI * 1000 * 1030 / 64000.0), samples[1030], 5);
            Assert.Equal(2.0, samples.Max(), 3);
            Assert.Equal(2, metrics.ChannelNo);
            Assert.Equal(1000, metrics.SFIG);
            // 1 kHz sampled at 64 kHz: 2048 samples hold 32 periods, so the peak is bin 32.
            Assert.Equal((1, 1025), (spectrum.GetLength(0), spectrum.GetLength(1)));
            // Bin 0 is left out, so the search covers only bins 1 to 1024.
            Assert.Equal(32, Enumerable.Range(1, 1024).OrderByDescending(k => spectrum[0, k]).First());
            Assert.Equal(2.0, spectrum[0, 32], 3);
            // After DisConnect in Open mode, the board shows no connection on channel 1 and test
            // mode is off.
            Assert.Equal(0, bench.Board.MsConnections[1]);
            Assert.False(bench.Board.MsTestMode);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void LoadedWaveRunsOnTheDacUntilStopped()
        {
            using var bench = Bench();
            var ms = bench.Ctx.MixSignal;
            ms.ConnectTCP("127.0.0.1", bench.StandIn.PortOf(1));
            // The DAC first holds a static −500 mV. This is the DC level seen again once the
            // loaded wave is stopped.
            ms.CreateHPDACBatch().SetPins(new[] { "AOUT" }).SetSampleUnit(FrequencyUnit.KHz).SetSampleFrequency(64)
                .SetWaveformType(WaveformType.StaticVoltage).SetStaticVoltageOrRomSinAmplitudeUnit(VoltageUnit.mV).SetStaticVoltageOrRomSinAmplitude(-500)
                .Execute();
            // SIN keeps the default settings. SQ is a square of amplitude 1500 at frequency 2,
            // which the comment below reads as 2 kHz.
            var waves = new List<WaveformConfigInfo>
            {
                new WaveformConfigInfo("SIN"),
                new WaveformConfigInfo("SQ") { WaveformLoadType = WaveformLoadType.Square, Amplitude = 1500, WaveFrequncy = 2, Phase = 0 },
            };
            ms.SetWaveformSpaceConfig(WaveMode.DAC, AnalogMode.HP, waves);
            // Changed after SetWaveformSpaceConfig. A reading of ±3 V shows that GenerateWaveform
            // uses the amplitude as it stands when GenerateWaveform is called.
            waves[1].Amplitude = 3000;
            ms.GenerateWaveform("SQ");
            ms.StartOrStopDACOrADCFunc(new[] { "AOUT" }, "SQ", DACOrADCSel.DAC, RunState.Start);
            var running = ms.ReadTestData(new[] { "AOUT" })[0];
            // The running wave index is 2, SQ's place in the list of two waves the board holds.
            int started = bench.Board.MsDacs[1].WaveIndex;
            ms.StartOrStopDACOrADCFunc(new[] { "AOUT" }, "SQ", DACOrADCSel.DAC, RunState.Stop);
            var stopped = ms.ReadTestData(new[] { "AOUT" })[0];
            // A name absent from the waveform space throws, and the message carries _90004.
            var unknown = Assert.Throws<IxvotorException>(() => ms.GenerateWaveform("TRI"));

            // Square of 2 kHz at 64 kHz: high for 16 samples, low for 16; 3 V is the reloaded amplitude.
            Assert.Equal(AnalogMode.AC, running.AnalogMode);
            Assert.Equal(3.0, running.TestValues[3], 5);
            Assert.Equal(-3.0, running.TestValues[20], 5);
            Assert.Equal((2, 2), (bench.Board.MsWaves.Count, started));
            Assert.Equal(AnalogMode.DC, stopped.AnalogMode);
            Assert.All(stopped.TestValues, v => Assert.Equal(-0.5, v, 5));
            Assert.Contains("_90004", unknown.Message);
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void ReadTestDataRefusesACountThatDoesNotMatch()
        {
            using var bench = Bench();
            var ms = bench.Ctx.MixSignal;
            ms.ConnectTCP("127.0.0.1", bench.StandIn.PortOf(1));

            // 40000 samples do not fit the header's 16-bit count, so the count read differs.
            ms.ConfigSimulationPara(DeepUnit.Unit1, 40000);
            // The count mismatch is reported as an IxvotorException whose message holds _90005,
            // not as bad data.
            var ex = Assert.Throws<IxvotorException>(() => ms.ReadTestData(new[] { "AOUT" }));

            Assert.Contains("_90005", ex.Message);
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
