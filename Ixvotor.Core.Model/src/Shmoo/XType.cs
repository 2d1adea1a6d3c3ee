/*
 * Shmoo X-axis kinds with fixed numbers; values eight to eleven are unnamed, and PIN is twelve.
 */
namespace Ixvotor.Core.Model.Shmoo
{
    public enum XType
    {
        Period = 0,
        DPS,
        DC = 2,
        VIH = 3,
        VIL,
        VOH,
        VOL,
        FreeRunning,
        PIN = 12,
        /// <summary>
        /// Spellings of the other versions.
        /// </summary>
        ACPeriod = Period, RISING = Period, DCDPSLevel = DPS, FRC = FreeRunning,
        DCVIH = VIH, DCVIL = VIL, DCVOH = VOH, DCVOL = VOL,
        /// <summary>
        /// DCVCH and DCVIH both resolve to VIH, three.
        /// </summary>
        DCVCH = VIH, DCVCL = VIL, DCVCMPH = VOH, DCVCMPL = VOL
    }
}
