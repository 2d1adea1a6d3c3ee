/*
 * Holds one hardware calibration host entry: its name, socket protocol, IP and port, timeout, and
 * whether it is enabled, plus a Guid for identity. CopyFrom and UpdateFrom behave the same and
 * copy all seven properties, including the Guid, so a copied entry keeps the identity of its
 * source.
 */
namespace Ixvotor.Core.Model.ChannelMap
{
    using System;
    using Ixvotor.Core.Common;
    using Ixvotor.Core.Common.Attributes;
    using Ixvotor.Core.Model.Enums;

    [Storable]
    [DocBrowsable(DocBrowsableState.Never)]
    public class HWCalibrationHostInfo: ICopiable<HWCalibrationHostInfo>
    {
        /// <summary>
        /// Name reserved for the default host entry.
        /// </summary>
        public const string DEFAULT_HOST_NAME = "default";

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public SocketProtocol Protocol { get; set; }

        public string Ip { get; set; }

        public int Port { get; set; }

        public int Timeout { get; set; }

        public bool IsEnabled { get; set; }

        public HWCalibrationHostInfo()
        {
            // A fresh entry gets a new Guid; the copy methods replace it with the source's.
            Guid = Guid.NewGuid();
        }

        public HWCalibrationHostInfo Clone()
        {
            return DataHelper.Copy(this);
        }

        private void UpdatePayloadFieldsFrom(HWCalibrationHostInfo source)
        {
            Guid = source.Guid;
            Name = source.Name;
            Protocol = source.Protocol;
            Ip = source.Ip;
            Port = source.Port;
            Timeout = source.Timeout;
            IsEnabled = source.IsEnabled;
        }

        public void CopyFrom(HWCalibrationHostInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(HWCalibrationHostInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public override string ToString()
        {
            return $"HW Calibration: {Name}, Address:{Ip}:{Port}";
        }
    }
}
