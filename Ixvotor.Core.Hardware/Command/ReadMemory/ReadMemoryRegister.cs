using Ixvotor.Core.Model;

namespace Ixvotor.Core.Hardware.Command.ReadMemory
{
    /// <summary>
    /// Result memory reads of a pattern engine version. The versions share one layout; the
    /// address windows that differ are chosen by the callers.
    /// </summary>
    public class ReadMemoryRegister : ReadMemoryRegisterBase
    {
        public ReadMemoryRegister(PatternVersion patternVersion)
        {
            PatternVersion = patternVersion;
        }

        public PatternVersion PatternVersion { get; }
    }
}
