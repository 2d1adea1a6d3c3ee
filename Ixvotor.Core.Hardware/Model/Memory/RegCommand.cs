using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Hardware.Model.Memory
{
    /// <summary>
    /// One access to a K7 register (see <see cref="Interface.IPatternHardware.GetCfgBytes(RegCommand, int)"/>).
    /// </summary>
    public class RegCommand
    {
        public bool IsWrite { get; set; }

        public K7Type K7Types { get; set; }

        public RegListType RegListTypes { get; set; }

        /// <summary>
        /// Data of a write, first byte first.
        /// </summary>
        public byte[] RegDataBytes { get; set; }
    }
}
