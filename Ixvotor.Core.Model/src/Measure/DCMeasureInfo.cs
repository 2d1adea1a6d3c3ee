/*
 * Describes a DC measurement: its limits, mode, voltage range and the signal group whose pins it
 * covers. Signals and GetSignalNames are read from SignalGroup.AllPins on each call. CopyFrom and
 * UpdateFrom copy every stored field, the Guid included.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Measure
{
    [Obsolete]
    [Storable]
    [DocBrowsable(DocBrowsableState.Never)]
    public sealed class DCMeasureInfo: ICopiable<DCMeasureInfo>
    {
        public Guid Guid { get; set; }

        public string Name { get; set; }

        public Expressionable<double> Min { get; set; }

        public Expressionable<double> Max { get; set; }

        public MeasureMode Mode { get; set; }

        public VRange VRange { get; set; }

        public DummySignalGroupInfo SignalGroup { get; set; }

        public System.Collections.Generic.List<SignalInfo> Signals
        {
            get
            {
                // Builds a new list on each read, so changes to the returned list do not reach
                // SignalGroup.
                return SignalGroup.AllPins.ToList();
            }

        }

       

        public DCMeasureInfo()
        {
            Guid = Guid.NewGuid();
            // Both limits start at 0 until set.
            Min = new Expressionable<double>(0d);
            Max = new Expressionable<double>(0d);
            SignalGroup = new DummySignalGroupInfo();
        }

        public string[] GetSignalNames()
        {
            return Signals
                .Select(x => x.Name)
                .ToArray();
        }

        public DCMeasureInfo Clone()
        {
            return DataHelper.Copy(this);
        }

        /// <summary>
        /// The Guid is copied too, so the target takes the source's identity. Min and Max are
        /// assigned directly, while SignalGroup goes through DataHelper.Copy.
        /// </summary>
        private void UpdatePayloadFieldsFrom(DCMeasureInfo source)
        {
            Guid = source.Guid;
            Name = source.Name;
            Min = source.Min;
            Max = source.Max;
            Mode = source.Mode;
            VRange = source.VRange;
            SignalGroup = DataHelper.Copy(source.SignalGroup);
            
        }

        public void CopyFrom(DCMeasureInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(DCMeasureInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public override string ToString()
        {
            return $"DC Measure: {Name}";
        }
    }
}
