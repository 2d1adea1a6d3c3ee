namespace Ixvotor.Core.Model.ChannelMap
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ixvotor.Core.Common;
    using Ixvotor.Core.Common.Attributes;

    /// <summary>
    /// A test site with its channels, its slot composition and the state flags that control when
    /// its data is cleaned.
    /// </summary>
    [Storable]
    public class SiteInfo : ICopiable<SiteInfo>
    {
        public System.Guid Guid { get; set; }

        /// <summary>
        /// Gets or sets the site number.
        /// </summary>
        public int No { get; set; }

        public string Name { get; set; }

        public Dictionary<int, SiteInfo> Composite { get; set; }

        /// <summary>
        /// A new set is built from the Composite keys on each access.
        /// </summary>
        public HashSet<int> SlotNos => Composite.Keys.ToHashSet();

        public List<ChannelInfo> Channels { get; set; }

        /// <summary>
        /// Ignores case so that pin lookups are case-insensitive.
        /// </summary>
        private Dictionary<string, ChannelInfo> _PinMap = new Dictionary<string, ChannelInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets the channel information in current site by the pin name.
        /// </summary>
        public ChannelInfo this[string signal]
        {
            get
            {
                // If the name is not in the map, the channel list is searched. A channel that does
                // not exist gives null.
                if (!_PinMap.TryGetValue(signal, out var result))
                {
                    return result = Channels.FirstOrDefault(t => StringComparer.OrdinalIgnoreCase.Equals(t.Name, signal));
                }

                return result;
            }
        }

        /// <summary>
        /// Gets or sets whether indicating the current state of the site by bool identifier.
        /// <para>A site will be regarded as stopping/exiting when this identifier is false.</para>
        /// </summary>
        public virtual bool? CurrentSiteState { get; set; }

        /// <summary>
        /// Gets or sets whether indicating the last state of the site by bool identifier.
        /// <para>A site will be regarded as stop/exit when this identifier is false.</para>
        /// </summary>
        public virtual bool? LastSiteState { get; set; }

        /// <summary>
        /// Gets or sets whether indicating the cleaning state of the site.
        /// When it's TRUE, if the next site is stopping/exiting, the data of current site should also be cleaned.
        /// </summary>
        public bool IsMarked { get; set; }

        public bool? IsDynamicMark { get; set; }

        /// <summary>
        /// Gets the testing information for a single site.
        /// </summary>
        [DocBrowsable(DocBrowsableState.Never)]
        public virtual SiteTestInfo SiteTestInfo { get; }

        public SiteInfo()
        {
            Guid = System.Guid.NewGuid();
            Channels = new List<ChannelInfo>();
            Composite = new Dictionary<int, SiteInfo>();
            IsMarked = false;
            IsDynamicMark = null;
            SiteTestInfo = new SiteTestInfo(this);
        }

        /// <summary>
        /// Rebuild this after Channels changes so the map matches the list.
        /// </summary>
        [DocBrowsable(DocBrowsableState.Never)]
        internal void BuildPinMap()
        {
            _PinMap = Channels.ToMap(t => t.Name);
        }

        /// <summary>
        /// Executes mark or unmark operation to the site.
        /// </summary>
        /// <param name="isActive"><c>FALSE</c> to mark(mean that we will clean the data of current site),
        /// <c>TRUE</c> to unmark(mean that we will not clean the data of current site).</param>
        internal void Mark(bool isActive)
        {
            // false marks the site for cleaning and sets both states to false; true clears the
            // mark and both states.
            if (!isActive)
            {
                IsMarked = true;
                LastSiteState = false;
                CurrentSiteState = false;
            }
            else
            {
                IsMarked = false;
                LastSiteState = null;
                CurrentSiteState = null;
            }
        }

        public virtual SiteInfo Clone()
        {
            return DataHelper.Copy(this);
        }

        private void UpdatePayloadFieldsFrom(SiteInfo source)
        {
            Guid = source.Guid;
            No = source.No;
            Name = source.Name;
            // New dictionary, but the SiteInfo values are the same objects as in the source.
            Composite = source.Composite.ToDictionary(t => t.Key, t => t.Value);
            // Each channel is made with the source's type and then filled from the source; the
            // copies are attached to this site.
            Channels = DataHelper.CopyList(source.Channels, t => ChannelInfo.Create(t.Type, null));
            Channels.ForEach(c => c.SetParent(this));
            CurrentSiteState = source.CurrentSiteState;
            LastSiteState = source.LastSiteState;
            IsMarked = source.IsMarked;
            IsDynamicMark = source.IsDynamicMark;
            BuildPinMap();
        }

        public void CopyFrom(SiteInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(SiteInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
