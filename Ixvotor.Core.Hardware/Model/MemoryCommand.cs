using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Hardware.Model
{
    /// <summary>
    /// One access to a K7 memory word (see <see cref="Interface.IPatternHardware.GetMemBytes"/>).
    /// </summary>
    public class MemoryCommand
    {
        public bool IsWrite { get; set; }

        public K7Type K7Types { get; set; }

        public MemoryType MemoryTypes { get; set; }

        public int MemAddr { get; set; }

        /// <summary>
        /// Data of a write, first byte first.
        /// </summary>
        public byte[] MemDataBytes { get; set; }
    }
}
