using System;
using System.IO;
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Stubs.TesterStandIn;

namespace Ixvotor.Core.Tests.Levels
{
    /// <summary>
    /// What the levels and timing tests share: the bench with a frequency table in its data root,
    /// the timings and levels they set, and the channels of the commands the stand-in got.
    /// </summary>
    internal static class LevelsBench
    {
        /// <summary>
        /// Frequence.xml as the caller's data root holds it (the layout of the Model's
        /// FrequenceByVersionXmlInfo): one band over every period the versions allow.
        /// </summary>
        private const string FREQUENCE_XML =
            "<Frequence><Version version=\"V1_1_1_2_1_13\"><Level><PortFrequenceMax>200000</PortFrequenceMax>" +
            "<PortFrequenceMin>1</PortFrequenceMin><Coefficient>8</Coefficient><SubCoefficient>1</SubCoefficient></Level></Version></Frequence>";

        public static readonly string[] Pins = { "IO1", "IO2" };

        /// <summary>
        /// A <see cref="TestBench"/> with Frequence.xml in its data root, written before <paramref name="files"/>.
        /// </summary>
        public static TestBench Create(string hardwareVersion = null, Action<FlowCatalog> fill = null, Action<string> files = null, Action<FlowCatalog, string> prepare = null)
        {
            return new TestBench(hardwareVersion, fill, root =>
            {
                File.WriteAllText(Path.Combine(root, "Frequence.xml"), FREQUENCE_XML);
                files?.Invoke(root);
            }, prepare);
        }

        public static ACTimingSetting Setting(string pin, double period, double driveOn, double data, double ret, double open)
        {
            var setting = new ACTimingSetting { Name = "T", PinName = new[] { pin }, Period = period, FmtMode = FmtMode.NR };
            setting.EdgeInfo.DriverOn = driveOn;
            setting.EdgeInfo.DriverData = data;
            setting.EdgeInfo.DriverReturn = ret;
            setting.EdgeInfo.Open = setting.EdgeInfo.Close = open;
            return setting;
        }

        public static ACTimingInfo Timing(FlowCatalog catalog, string name, double period, float driveOn, float open)
        {
            return new ACTimingInfo
            {
                Name = name, Period = new Expressionable<double>(period), Format = FmtMode.NR, DriveOn = new Expressionable<float>(driveOn),
                Open = new Expressionable<float>(open), Close = new Expressionable<float>(open), SignalGroup = catalog.CreateDummySignalGroup(Pins)
            };
        }

        public static DCLevelInfo Level(FlowCatalog catalog, string name, double vih, double vil, double voh, double vol, DCLevelMode mode = DCLevelMode.Per_Pin)
        {
            return new DCLevelInfo
            {
                Name = name, Mode = mode, VIH = new Expressionable<double>(vih), VIL = new Expressionable<double>(vil),
                VOH = new Expressionable<double>(voh), VOL = new Expressionable<double>(vol), SignalGroup = catalog.CreateDummySignalGroup(Pins)
            };
        }

        /// <summary>
        /// Period a pin runs at: its own (0x81/0x82), else the pattern clock (0x80).
        /// </summary>
        public static double Period(SlotBoard board, int channel)
        {
            return board.Pins[channel].PeriodNs > 0 ? board.Pins[channel].PeriodNs : board.DdsPeriodNs;
        }

        /// <summary>
        /// The channels named by the received commands of these names (u16 after the opcode).
        /// </summary>
        public static int[] Channels(SlotBoard board, params string[] names)
        {
            return board.Commands.Where(t => names.Contains(t.Name)).Select(t => t.Bytes[2] << 8 | t.Bytes[3]).Distinct().OrderBy(t => t).ToArray();
        }
    }
}
