using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Model.FPGA
{
    /// <summary>
    /// CPX entry of one channel: the compare window (Open, Close), the whole periods before the
    /// strobe (Cross) and the drive-on delay that the AC timing sends to the FPGA.
    /// </summary>
    public class FPGACPXInfo
    {
        public FPGACPXInfo(IOChannelInfo channelInfo)
        {
            ChannelInfo = channelInfo;
        }

        public IOChannelInfo ChannelInfo { get; }

        public ChannelStatus Status { get; set; }

        /// <summary>
        /// Set when the entry must be sent; the encoder clears it.
        /// </summary>
        public bool IsSend { get; set; }

        public bool IsDriverSend { get; set; }

        public double Period { get; set; }

        public CompareMode CompareMode { get; set; }

        public NumberType Open { get; set; }

        public NumberType Close { get; set; }

        public NumberType DriverOn { get; set; }

        public int Cross { get; set; }

        public double Coefficient { get; set; }

        /// <summary>
        /// True when <paramref name="other"/> holds the same values as this entry, so nothing
        /// needs to be sent; the cache state (Status and the send flags) is not compared.
        /// </summary>
        public bool CompareToCpx(FPGACPXInfo other)
        {
            return other != null
                && Period == other.Period
                && CompareMode == other.CompareMode
                && Open == other.Open
                && Close == other.Close
                && DriverOn == other.DriverOn
                && Cross == other.Cross
                && Coefficient == other.Coefficient;
        }

        /// <summary>
        /// Copies the values of this entry into <paramref name="target"/>; its channel, state and
        /// send flags stay.
        /// </summary>
        public void CopyVal(FPGACPXInfo target)
        {
            target.Period = Period;
            target.CompareMode = CompareMode;
            target.Open = Open;
            target.Close = Close;
            target.DriverOn = DriverOn;
            target.Cross = Cross;
            target.Coefficient = Coefficient;
        }
    }
}
