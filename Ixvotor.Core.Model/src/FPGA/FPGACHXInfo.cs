using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Model.FPGA
{
    /// <summary>
    /// CHX entry of one channel: the drive edges, format and compare mode that the AC timing
    /// sends to the FPGA.
    /// </summary>
    public class FPGACHXInfo
    {
        public FPGACHXInfo(IOChannelInfo channelInfo)
        {
            ChannelInfo = channelInfo;
        }

        public IOChannelInfo ChannelInfo { get; }

        public ChannelStatus Status { get; set; }

        /// <summary>
        /// Set when the entry must be sent; the encoder clears it.
        /// </summary>
        public bool IsSend { get; set; }

        public double Period { get; set; }

        public FmtMode Fmt { get; set; }

        public CompareMode CompareMode { get; set; }

        public NumberType DriverOn { get; set; }

        public NumberType DriverData { get; set; }

        public NumberType DriverReturn { get; set; }

        public NumberType DriverOff { get; set; }

        public NumberType Open { get; set; }

        /// <summary>
        /// Clock divider of the channel, written onto the cached entry after the comparison.
        /// </summary>
        public TapsType TapsType { get; set; }

        public bool KeepAlive { get; set; }

        public double DriveOnValue { get; set; }

        public double DriverDataValue { get; set; }

        public double DriveReturnValue { get; set; }

        public double Coefficient { get; set; }

        /// <summary>
        /// True when <paramref name="other"/> holds the same edges as this entry, so nothing needs
        /// to be sent; the cache state (Status, IsSend, TapsType, KeepAlive) is not compared.
        /// </summary>
        public bool CompareToChx(FPGACHXInfo other)
        {
            return other != null
                && Period == other.Period
                && Fmt == other.Fmt
                && CompareMode == other.CompareMode
                && DriverOn == other.DriverOn
                && DriverData == other.DriverData
                && DriverReturn == other.DriverReturn
                && DriverOff == other.DriverOff
                && Open == other.Open
                && DriveOnValue == other.DriveOnValue
                && DriverDataValue == other.DriverDataValue
                && DriveReturnValue == other.DriveReturnValue
                && Coefficient == other.Coefficient;
        }
    }
}
