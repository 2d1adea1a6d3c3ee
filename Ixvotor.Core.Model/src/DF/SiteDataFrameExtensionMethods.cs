/*
 * Turns a sequence of SiteInfo into a SiteDataFrame, either over the given sites or over copies
 * from SiteInfo.Clone, and either over every channel name or only the named columns.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Model.DF
{
    public static class SiteDataFrameExtensionMethods
    {
        static IEnumerable<SiteInfo> Clone(this IEnumerable<SiteInfo> siteInfos)
        {
            // ToList makes the copies once, so later enumeration of the frame's sites doesn't
            // clone again.
            return siteInfos.Select<SiteInfo, SiteInfo>(t => t.Clone()).ToList();
        }

        public static SiteDataFrame AsDataFrame(this IEnumerable<SiteInfo> siteInfos)
        {
            return new SiteDataFrame(siteInfos);
        }

        /// <summary>
        /// With inPlace true the frame's columns are built from the caller's sites; with false they
        /// are built from the clones instead, so the caller's SiteInfo objects aren't the ones the
        /// frame works on.
        /// </summary>
        public static SiteDataFrame AsDataFrame(this IEnumerable<SiteInfo> siteInfos, bool inPlace)
        {
            return AsDataFrame(inPlace ? siteInfos : Clone(siteInfos));
        }

        public static SiteDataFrame AsDataFrame(this IEnumerable<SiteInfo> siteInfos, params string[] columns)
        {
            return new SiteDataFrame(siteInfos, columns);
        }

        public static SiteDataFrame AsDataFrame(this IEnumerable<SiteInfo> siteInfos, bool inPlace, params string[] columns)
        {
            return AsDataFrame(inPlace ? siteInfos : Clone(siteInfos), columns);
        }
    }
}
