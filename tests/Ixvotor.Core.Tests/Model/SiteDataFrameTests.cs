/*
 * Checks SiteDataFrame, built from the catalog's SiteInfo list. Each column holds one signal's
 * per-site channel results, arithmetic works element by element per site, and comparisons or
 * Filter return the sites that match. With inPlace true the frame works on the catalog's channel
 * objects, so computed results appear on those channels. With false it works on copies and the
 * catalog stays unchanged. Frame sets IO1 per site, and VDD to 1 on site 1 and 2 on site 2, before
 * building the frame.
 */
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.DF;
using Xunit;

namespace Ixvotor.Core.Tests.Model
{
    public class SiteDataFrameTests
    {
        private static SiteDataFrame Frame(FlowCatalog catalog, double io1Site1, double io1Site2)
        {
            catalog.GetChannelInfo(1, 1, "IO1").SetResult(io1Site1);
            catalog.GetChannelInfo(1, 2, "IO1").SetResult(io1Site2);
            catalog.GetChannelInfo(1, 1, "VDD").SetResult(1);
            catalog.GetChannelInfo(1, 2, "VDD").SetResult(2);
            return catalog.GetAll<SiteInfo>().AsDataFrame(inPlace: true);
        }

        [Fact]
        public void ColumnsCombinePerSiteAndWriteBackToTheChannels()
        {
            var catalog = ModelTestCatalog.TwoSites();
            var frame = Frame(catalog, 3, 4);

            // Per site, (3 + 1) * 2 - 1 gives 7 and (4 + 2) * 2 - 1 gives 11.
            var io = (frame["IO1"] + frame["VDD"]) * 2 - 1;
            Assert.Equal(new[] { 7.0, 11.0 }, io.GetValues());
            // The result shows on site 1's IO1 channel in the catalog, because the frame was built
            // in place.
            Assert.Equal(7, catalog.GetChannelInfo(1, 1, "IO1").Result);
            Assert.Equal(11, io[2].Result);
            // Over 7 and 11: the mean and median are 9, the product is 77 and the sum is 18.
            Assert.Equal((11, 7, 9, 9, 77, 18), (io.Max(), io.Min(), io.Mean(), io.Median(), io.Product(), io.Sum()));
            // Clamp caps 11 at 10, and Filter keeps the sites whose value lies between 8 and 20.
            Assert.Equal(new[] { 7.0, 10.0 }, io.Clamp(0, 10).GetValues());
            Assert.Equal(new[] { 2 }, io.Filter(8, 20).Select(t => t.SiteNo));
            Assert.Equal(new[] { 1 }, (frame["VDD"] == 1).Select(t => t.SiteNo));
            Assert.Equal(new[] { 2.0, 1.0 }, (frame["VDD"] - 3).Abs().GetValues());

            frame.Apply(v => v / 2);
            // Apply halves every column, and column names are matched regardless of case.
            Assert.Equal(new[] { 1.0, 0.5 }, frame["vdd"].GetValues());
        }

        [Fact]
        public void AFrameOfCopiesLeavesTheCatalogChannelsAlone()
        {
            var catalog = ModelTestCatalog.TwoSites();
            Frame(catalog, 3, 4);

            // A copy frame holding only IO1 is set to 0, and the catalog's value stays 3.
            catalog.GetAll<SiteInfo>().AsDataFrame(false, "IO1").Apply(0);

            Assert.Equal(3, catalog.GetChannelInfo(1, 1, "IO1").Result);
        }

        // Failed before the mend: scalar-first -, /, % and comparisons were computed as column-first (10 - col gave col - 10).
        [Fact]
        public void ScalarFirstOperationsKeepTheScalarOnTheLeft()
        {
            // The scalar stays on the left: 10 - [3, 4] gives [7, 6], 10 / [2.5, 4] gives [4,
            // 2.5], and 10 % [3, 4] gives [1, 2].
            Assert.Equal(new[] { 7.0, 6.0 }, (10 - Frame(ModelTestCatalog.TwoSites(), 3, 4)["IO1"]).GetValues());
            Assert.Equal(new[] { 4.0, 2.5 }, (10 / Frame(ModelTestCatalog.TwoSites(), 2.5, 4)["IO1"]).GetValues());
            Assert.Equal(new[] { 1.0, 2.0 }, (10 % Frame(ModelTestCatalog.TwoSites(), 3, 4)["IO1"]).GetValues());

            var io = Frame(ModelTestCatalog.TwoSites(), 3, 4)["IO1"];
            // With IO1 at 3 and 4, 3.5 > io keeps site 1, 3 >= io keeps site 1, and 3 <= io keeps
            // both sites.
            Assert.Equal(new[] { 1 }, (3.5 > io).Select(t => t.SiteNo));
            Assert.Equal(new[] { 2 }, (3.5 < io).Select(t => t.SiteNo));
            Assert.Equal(new[] { 1 }, (3 >= io).Select(t => t.SiteNo));
            Assert.Equal(new[] { 1, 2 }, (3 <= io).Select(t => t.SiteNo));
        }
    }
}
