/*
 * Names the sync clock commands as int codes, starting from zero.
 */
namespace Ixvotor.Core.Primitives.Management
{
    public enum SyncClockCommands : int
    {
        Initialize = 0,
        /// <summary>
        /// Implicitly 1, the value after Initialize.
        /// </summary>
        PreLoadPattern
    }
}
