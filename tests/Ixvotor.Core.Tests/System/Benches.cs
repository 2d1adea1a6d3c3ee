using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Tests.Model;

namespace Ixvotor.Core.Tests.SystemJobs
{
    /// <summary>
    /// The caller's part for these tests: a bench with flow settings, extra channel-map rows, and
    /// sites started as the sequencer starts them.
    /// </summary>
    internal static class Benches
    {
        /// <summary>
        /// A bench whose flow configuration holds the given settings ("key=value").
        /// </summary>
        public static TestBench With(params string[] settings)
        {
            return new TestBench(fill: c => Configure(c, settings));
        }

        public static void Configure(FlowCatalog catalog, params string[] settings)
        {
            catalog.UpdateConfig(settings.Select(t => t.Split('=')).ToDictionary(t => t[0], t => t[1]));
        }

        /// <summary>
        /// Adds channel-map rows to those of the bench.
        /// </summary>
        public static void AddRows(FlowCatalog catalog, params ChannelDataInfo[] rows)
        {
            var all = catalog.GetAll<ChannelInfo>()
                .Select(t => ModelTestCatalog.Row(t.Name, t.SlotNo, t.SiteNo, t.No, t.Type))
                .Concat(rows).ToList();
            catalog.UpdateChannelMap(all);
        }

        /// <summary>
        /// Every site of the slot enabled, as at the start of a flow.
        /// </summary>
        public static List<SiteInfo> StartSites(TestBench bench)
        {
            var sites = bench.Ctx.ChannelMapProvider.GetAllSiteInfos();
            sites.ForEach(t => t.LastSiteState = t.CurrentSiteState = true);
            return sites;
        }

        public static int[] Enabled(TestBench bench)
        {
            return bench.Ctx.ChannelMapProvider.GetAllSiteInfos().Where(t => t.LastSiteState == true).Select(t => t.No).ToArray();
        }
    }
}
