using System;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Primitives.Service.DcLevel;
using Xunit;
using static Ixvotor.Core.Tests.Levels.LevelsBench;
using LevelType = Ixvotor.Core.Primitives.Service.Type;

namespace Ixvotor.Core.Tests.Levels
{
    /// <summary>
    /// DC levels through the factory each version picks: V120 (V_1_1_1_2) the TTR factory,
    /// V120Sync (V_1_1_1_3) the address-table factory, V_1_1_1_1 (no hardware version's) V1.
    /// </summary>
    public class DcLevelTests
    {
        [Theory]
        [InlineData(null, DCLevelVersion.V_1_1_1_1, typeof(DCLevelCommandFactoryV1))]
        [InlineData("V120", null, typeof(DCLevelTTRCommandFactory))]
        [InlineData("V120Sync", null, typeof(DCLevelCommandFactory))]
        public void SetByPinsHoldsTheLevelsAndVihByTypeOnlyWhereTheFactoryHasIt(string hardwareVersion, DCLevelVersion? version, Type factory)
        {
            using var bench = Create(hardwareVersion, c => c.Configuration.DCLevelVersion = version ?? c.Configuration.DCLevelVersion);
            var dcLevel = bench.Ctx.Pattern.DCLevel;

            dcLevel.Set(Pins, 3.3, 0.2, 1.8, 1.2);
            dcLevel.Set(new[] { "IO2" }, 0.9, LevelType.VOL);
            bool hasVih = factory != typeof(DCLevelCommandFactory);
            Action setVih = () => dcLevel.Set(new[] { "IO2" }, 2.5, LevelType.VIH);
            if (hasVih)
            {
                setVih();
            }
            else
            {
                Assert.Throws<NotImplementedException>(setVih);
            }

            Assert.IsType(factory, dcLevel.CommandFactory);
            foreach (int channel in new[] { 1, 2, 3, 4 })
            {
                var pin = bench.Board.Pins[channel];
                bool io2 = channel > 2;
                Assert.Equal((io2 && hasVih ? 2.5 : 3.3, 0.2, 1.8, io2 ? 0.9 : 1.2), (pin.Vih, pin.Vil, pin.Voh, pin.Vol));
            }
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// By name every factory sets a per-pin level; an info (a clone with another VIH) is sent
        /// by V1 and TTR, while the address-table factory builds no commands for an info.
        /// </summary>
        [Theory]
        [InlineData(null, DCLevelVersion.V_1_1_1_1, true)]
        [InlineData("V120", null, true)]
        [InlineData("V120Sync", null, false)]
        public void SetByNameAndByClonedInfoFollowTheFactory(string hardwareVersion, DCLevelVersion? version, bool sendsInfo)
        {
            using var bench = Create(hardwareVersion, c => c.Configuration.DCLevelVersion = version ?? c.Configuration.DCLevelVersion);
            bench.Catalog.Update(new[] { Level(bench.Catalog, "L", 3.3, 0.2, 1.8, 1.2) });
            var dcLevel = bench.Ctx.Pattern.DCLevel;

            dcLevel.Set("L");
            Assert.All(new[] { 1, 2, 3, 4 }, t => Assert.Equal((3.3, 0.2, 1.8, 1.2), (bench.Board.Pins[t].Vih, bench.Board.Pins[t].Vil, bench.Board.Pins[t].Voh, bench.Board.Pins[t].Vol)));

            var info = dcLevel.Clone("L");
            info.VIH = new Expressionable<double>(2.5);
            dcLevel.Set(info);

            Assert.All(new[] { 1, 2, 3, 4 }, t => Assert.Equal(sendsInfo ? 2.5 : 3.3, bench.Board.Pins[t].Vih));
            Assert.Equal(3.3, (double)bench.Catalog.GetByName<DCLevelInfo>("L").VIH);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// By name an all-pin level starts from the presets the start loaded (each factory's own
        /// table); a second one changes every pin again.
        /// </summary>
        [Theory]
        [InlineData(null, DCLevelVersion.V_1_1_1_1)]
        [InlineData("V120", null)]
        [InlineData("V120Sync", null)]
        public void SetAllPinLevelsByNameFromThePresetsTheStartLoaded(string hardwareVersion, DCLevelVersion? version)
        {
            using var bench = Create(hardwareVersion, c =>
            {
                c.Configuration.DCLevelVersion = version ?? c.Configuration.DCLevelVersion;
                c.Update(new[] { Level(c, "A", 2.5, 0.25, 1.5, 1.0, DCLevelMode.OP), Level(c, "B", 3.3, 0.2, 1.8, 1.2, DCLevelMode.OP) });
            });

            foreach (var (name, levels) in new[] { ("A", (2.5, 0.25, 1.5, 1.0)), ("B", (3.3, 0.2, 1.8, 1.2)) })
            {
                bench.Ctx.Pattern.DCLevel.Set(name);
                Assert.All(new[] { 1, 2, 3, 4 }, t => Assert.Equal(levels, (bench.Board.Pins[t].Vih, bench.Board.Pins[t].Vil, bench.Board.Pins[t].Voh, bench.Board.Pins[t].Vol)));
            }
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// Under DCLevelVersion V3 four levels by pins go through a dummy info (which the
        /// address-table factory the version gets turns into no commands) and one level by type
        /// is refused.
        /// </summary>
        [Fact]
        public void UnderV3PinLevelsGoThroughAnInfoAndOneTypeIsRefused()
        {
            using var bench = Create(fill: c => c.Configuration.DCLevelVersion = DCLevelVersion.V3);
            var dcLevel = bench.Ctx.Pattern.DCLevel;

            dcLevel.Set(Pins, 3.3, 0.2, 1.8, 1.2);
            var refused = Assert.Throws<IxvotorException>(() => dcLevel.Set(Pins, 0.9, LevelType.VOL));

            Assert.Contains("_70139", refused.Message);
            Assert.DoesNotContain(bench.Board.Commands, t => t.Name == "DCL_SET");
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
