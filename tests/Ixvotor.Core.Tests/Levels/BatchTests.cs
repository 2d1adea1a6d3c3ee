using System;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.Pattern;
using Xunit;
using static Ixvotor.Core.Tests.Levels.LevelsBench;

namespace Ixvotor.Core.Tests.Levels
{
    public class BatchTests
    {
        [Fact]
        public void BatchesSetTimingLevelsAndVt()
        {
            using var bench = Create();
            var pattern = bench.Ctx.Pattern;

            pattern.ACTiming.CreateBatch().SetPin(Pins).SetPeriod(100).SetFormat(FmtMode.NR).SetCompareMode(CompareMode.Edge)
                .SetDriveOn(0.25f).SetDriveData(0.5f).SetDriveReturn(0.75f).SetStrobeEdge(1.5f).Execute();
            pattern.DCLevel.CreateBatch().SetPin(Pins).SetVIH(3.3).SetVIL(0.2).SetVOH(1.8).SetVOL(1.2).Execute();
            pattern.DCLevel.VT.CreateBatch().SetPin(Pins).SetVref(1.5).SetRload(80).Execute();

            foreach (int channel in new[] { 1, 2, 3, 4 })
            {
                var pin = bench.Board.Pins[channel];
                // Steps are 1/32 of the period: drive on 0.25 is 8, data 0.5 is 16, return 0.75 is
                // 24, and strobe edge 1.5 is 48 steps, sent as open 16 with cross 1 into the next
                // period.
                Assert.Equal((100d, 8, 16, 24, 16, 1), (Period(bench.Board, channel), pin.DriveOnStep, pin.DriveDataStep, pin.DriveReturnStep, pin.CompareOpen, pin.Cross));
                Assert.Equal((3.3, 0.2, 1.8, 1.2), (pin.Vih, pin.Vil, pin.Voh, pin.Vol));
                Assert.Equal((1.5, 80d), (pin.VtVolts, pin.VtOhms));
            }
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// The timing ranges and VT ranges of the configuration (V120Sync: period [12.5,16000000],
        /// strobe edge [0,4], VT [0,5] V, [0,10000] Ohm in steps of 40) and the fixed level ranges
        /// of the batch.
        /// </summary>
        [Theory]
        [InlineData("period", 10, typeof(ArgumentOutOfRangeException))]
        [InlineData("strobe", 4.5, typeof(ArgumentOutOfRangeException))]
        [InlineData("vih", 6, typeof(ArgumentOutOfRangeException))]
        [InlineData("vref", 5.5, typeof(Exception))]
        [InlineData("rload", 10040, typeof(Exception))]
        public void BatchesRefuseValuesOutsideTheirRanges(string what, double value, Type refusal)
        {
            using var bench = Create("V120Sync");
            var pattern = bench.Ctx.Pattern;

            // The period, strobe and VIH cases call only the setter, while the VT cases build and
            // execute a whole batch; Assert.Throws demands exactly the given type, so the VT cases
            // must throw a plain Exception, not a subclass.
            Action set = what switch
            {
                "period" => () => pattern.ACTiming.CreateBatch().SetPeriod(value),
                "strobe" => () => pattern.ACTiming.CreateBatch().SetStrobeEdge((float)value),
                "vih" => () => pattern.DCLevel.CreateBatch().SetVIH(value),
                "vref" => () => pattern.DCLevel.VT.CreateBatch().SetPin(Pins).SetVref(value).SetRload(80).Execute(),
                _ => () => pattern.DCLevel.VT.CreateBatch().SetPin(Pins).SetVref(1).SetRload(value).Execute(),
            };

            Assert.Throws(refusal, set);
            // Even the VT cases, which reach Execute, leave the board without a single command.
            Assert.Empty(bench.Board.Commands);
        }
    }
}
