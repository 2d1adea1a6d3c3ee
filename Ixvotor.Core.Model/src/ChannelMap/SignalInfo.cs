/*
 * Holds one signal's identity, logical name, type, physical package pin and share mode, and is the
 * base that ChannelInfo extends. CopyFrom and UpdateFrom both copy the Guid along with the name
 * fields, so a copy keeps its source's identity.
 */
namespace Ixvotor.Core.Model.ChannelMap
{
    using System;
    using Ixvotor.Core.Common;
    using Model.Enums;

    [Storable]
    public class SignalInfo : ICopiable<SignalInfo>
    {
        public Guid Guid { get; set; }

        /// <summary>
        /// Gets or sets logical name.
        /// </summary>
        public string Name { get; set; }

        public AllSignalType Type { get; set; }

        /// <summary>
        /// Gets or sets physical name.
        /// </summary>
        public string PackagePin { get; set; }

        public ChannelShareMode ShareMode { get; set; }

        public SignalInfo()
        {
            // Each new signal gets its own Guid, which the copy methods then overwrite.
            Guid = Guid.NewGuid();
        }

        public SignalInfo Clone()
        {
            return DataHelper.Copy(this);
        }

        protected void UpdatePayloadFieldsFrom(SignalInfo source)
        {
            // Copies Guid, Name, Type and PackagePin; ChannelInfo calls this first and then copies
            // its own fields.
            Guid = source.Guid;
            Name = source.Name;
            Type = source.Type;
            PackagePin = source.PackagePin;
        }

        public void CopyFrom(SignalInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(SignalInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public override string ToString()
        {
            return $"Signal: {Name}, Type: {Type.Format()}";
        }
    }
}
