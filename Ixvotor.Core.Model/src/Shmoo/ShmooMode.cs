/*
 * Eight shmoo sweep kinds with implicit values zero through seven.
 */
namespace Ixvotor.Core.Model.Shmoo
{
    public enum ShmooMode
    {
        DPS,
        VIH,
        VIL,
        VOH,
        VOL,
        Period,
        FreeRunning,
        Drive
    }
}
