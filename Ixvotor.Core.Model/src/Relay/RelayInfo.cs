/*
 * Describes one relay setting: a name, a RelayMode and the signal group it switches, plus an
 * extension that turns a RelayMode into its RelayState. The constructor gives each instance a new
 * Guid and a new group. Signals and GetSignalNames read through that group, and CopyFrom and
 * UpdateFrom share one helper that also takes the source's Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.ChannelMap;

using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Relay
{
    /// <summary>
    /// RelayInfo
    /// </summary>
    [Storable]
    public sealed class RelayInfo : ICopiable<RelayInfo>
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }

        public RelayMode Mode { get; set; }

        /// <summary>
        /// 所有的SignalGroup都是DummySignalGroup
        /// </summary>
        /// <displayVisible>false</displayVisible>
        public ChannelMap.DummySignalGroupInfo SignalGroup { get; set; }

        /// <summary>
        /// 获取SignalGroup下的所有Signal
        /// </summary>
        /// <returns></returns>
        /// <displayVisible>false</displayVisible>
        public List<SignalInfo> Signals
        {
            get
            {
                // A new list is built from SignalGroup.AllPins on each read, in the order AllPins
                // yields them.
                return this.SignalGroup.AllPins.ToList();
            }
        }

        public RelayInfo()
        {
            this.Guid = Guid.NewGuid();
            this.SignalGroup = new DummySignalGroupInfo();
        }

        /// <summary>
        /// Returns the signal names.
        /// </summary>
        /// <returns></returns>
        public string[] GetSignalNames()
        {
            return this.Signals.Select(x => x.Name).ToArray();
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>RelayInfo.</returns>
        public RelayInfo Clone()
        {
            return DataHelper.Copy<RelayInfo>(this);
        }

        private void UpdatePayloadFieldsFrom(RelayInfo source)
        {
            this.Guid = source.Guid;
            this.Name = source.Name;
            this.Mode = source.Mode;
            this.SignalGroup = DataHelper.Copy<ChannelMap.DummySignalGroupInfo>(source.SignalGroup);
        }

        public void CopyFrom(RelayInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(RelayInfo source)
        {
            // Same effect as CopyFrom.
            UpdatePayloadFieldsFrom(source);
        }

        public override string ToString()
        {
            return "Relay: " + this.Name;
        }
    }


    [DocBrowsable(DocBrowsableState.Never)]
    public static class EnumExtensionMethods
    {
        public static RelayState GetRelayStasus(this RelayMode mode)
        {
            // Open maps to OPEN, ToPPMU to PPMU and ToIO to FPGA; any other mode falls back to
            // OPEN.
            switch (mode)
            {
                case RelayMode.Open:
                    return RelayState.OPEN;
                case RelayMode.ToPPMU:
                    return RelayState.PPMU;
                case RelayMode.ToIO:
                    return RelayState.FPGA;
                default:
                    return RelayState.OPEN;
            }
        }
    }
}
