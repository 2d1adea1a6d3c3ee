/*
 * Holds one DC level: its mode, the four levels VIH, VIL, VOH and VOL, a VTInfo, and the group of
 * signals it applies to. The obsolete force, clamp and current fields are still set and copied but
 * are skipped by Newtonsoft serialization. Clone goes through DataHelper.Copy, while CopyFrom and
 * UpdateFrom share one routine that takes every field, the Guid included, from the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Validation;
using Ixvotor.Core.Model.VT;
using Ixvotor.Core.Globalization;
using Newtonsoft.Json;

namespace Ixvotor.Core.Model.DCLevel
{
    [Storable]
    public sealed class DCLevelInfo : ICopiable<DCLevelInfo>
    {
        public Guid Guid { get; set; }

        public string Name { get; set; }

        public DCLevelMode Mode { get; set; }

        [Range("[0, 5.8]")]
        public Expressionable<double> VIH { get; set; }

        [Range("[0, 5.8]")]
        public Expressionable<double> VIL { get; set; }

        [Range("[0, 4]")]
        public Expressionable<double> VOH { get; set; }

        [Range("[0, 4]")]
        public Expressionable<double> VOL { get; set; }

        /// <summary>
        /// JsonIgnore keeps this and the other Obsolete fields out of JSON in both directions, yet
        /// UpdatePayloadFieldsFrom still copies them between instances.
        /// </summary>
        [Obsolete]
        [JsonIgnore]
        public Expressionable<double> VForce { get; set; }

        [Obsolete]
        [JsonIgnore]
        public Expressionable<double> VClamp { get; set; }

        [Obsolete]
        [JsonIgnore]
        public Expressionable<double> IOH { get; set; }

        [Obsolete]
        [JsonIgnore]
        public Expressionable<double> IOL { get; set; }

        [Obsolete]
        [JsonIgnore]
        public Expressionable<double> IForce { get; set; }

        [Obsolete]
        [JsonIgnore]
        public Expressionable<double> IClamp { get; set; }

        [Obsolete]
        [JsonIgnore]
        public string IRange { get; set; }

        public VTInfo VTInfo { get; set; }

        /// <summary>
        /// Excluded from JSON; Signals and GetSignalNames read through it, so it must not be null
        /// when they run.
        /// </summary>
        [JsonIgnore]
        public DummySignalGroupInfo SignalGroup { get; set; }

        [JsonIgnore]
        public List<SignalInfo> Signals
        {
            get
            {
                // Builds a new list from AllPins on every access, so adding to or removing from
                // the returned list doesn't change the group.
                return this.SignalGroup.AllPins.ToList();
            }
        }

        /// <summary>
        /// Starts with a fresh Guid, all levels at 0, VTInfo.NA and an empty signal group; Name
        /// stays null, so ToString gives "DCLevel: " until a name is set.
        /// </summary>
        public DCLevelInfo()
        {
            this.Guid = System.Guid.NewGuid();
            this.VIH = new Expressionable<double>(0);
            this.VIL = new Expressionable<double>(0);
            this.VOH = new Expressionable<double>(0);
            this.VOL = new Expressionable<double>(0);
            this.VForce = new Expressionable<double>(0);
            this.VClamp = new Expressionable<double>(0);
            this.IOH = new Expressionable<double>(0);
            this.IOL = new Expressionable<double>(0);
            this.IForce = new Expressionable<double>(0);
            this.IClamp = new Expressionable<double>(0);
            this.VTInfo = VTInfo.NA;
            this.SignalGroup = new DummySignalGroupInfo();
        }

        public string[] GetSignalNames()
        {
            return this.Signals.Select<SignalInfo, string>(t => t.Name).ToArray();
        }

        public DCLevelInfo Clone()
        {
            var ret = DataHelper.Copy<DCLevelInfo>(this);
            return ret;
        }

        /// <summary>
        /// Copies every field, Guid included, so the target takes on the source's identity;
        /// Expressionable values and IRange are assigned as they are, while SignalGroup and VTInfo
        /// are passed through DataHelper.Copy.
        /// </summary>
        void UpdatePayloadFieldsFrom(DCLevelInfo source)
        {
            this.Guid = source.Guid;
            this.Name = source.Name;
            this.VIH = source.VIH;
            this.VIL = source.VIL;
            this.VOH = source.VOH;
            this.VOL = source.VOL;
            this.VForce = source.VForce;
            this.VClamp = source.VClamp;
            this.IOH = source.IOH;
            this.IOL = source.IOL;
            this.IForce = source.IForce;
            this.IClamp = source.IClamp;
            this.IRange = source.IRange;
            this.Mode = source.Mode;
            this.SignalGroup = DataHelper.Copy<DummySignalGroupInfo>(source.SignalGroup);
            this.VTInfo = DataHelper.Copy<VTInfo>(source.VTInfo);
        }

        /// <summary>
        /// CopyFrom and UpdateFrom run the same routine, so the two behave the same.
        /// </summary>
        public void CopyFrom(DCLevelInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(DCLevelInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public override string ToString()
        {
            return "DCLevel: " + this.Name;
        }
    }
}
