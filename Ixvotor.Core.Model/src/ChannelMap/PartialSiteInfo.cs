/*
 * A site that belongs to a composite parent and takes its test info from that parent. Cloning
 * builds a new instance on the same parent and then copies this site's own state through
 * UpdateFrom.
 */
#nullable enable
namespace Ixvotor.Core.Model.ChannelMap
{
    /// <summary>
    /// Define partial site, which cannot create from Ixvotor
    /// </summary>
    public sealed class PartialSiteInfo : SiteInfo
    {
        public CompositeSiteInfo Parent { get; }

        public override SiteTestInfo? SiteTestInfo => Parent?.SiteTestInfo;

        public PartialSiteInfo(CompositeSiteInfo parent)
        {
            Parent = parent;
        }

        public override SiteInfo Clone()
        {
            var newSiteInfo = new PartialSiteInfo(Parent);
            newSiteInfo.UpdateFrom(this);
            return newSiteInfo;
        }
    }
}
