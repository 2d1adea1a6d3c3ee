namespace Ixvotor.Core.Hardware.Model.RegListClassNew
{
    /// <summary>
    /// The presetting entry of one pattern: its presetting data and its driver data, each without
    /// the 5-byte command head.
    /// </summary>
    public class PatternPresettingCmdItem
    {
        public PatternPresettingCmdItem(byte[] preSetting, byte[] patDriver)
        {
            PreSetting = preSetting ?? new byte[0];
            PatDriver = patDriver ?? new byte[0];
        }

        public byte[] PreSetting { get; }

        public byte[] PatDriver { get; }
    }
}
