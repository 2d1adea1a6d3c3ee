/*
 * Shmoo Y-axis kinds; values zero to six match XType, but FreeRunning is twelve here versus seven
 * there.
 */
namespace Ixvotor.Core.Model.Shmoo
{
    public enum YType
    {
        Period = 0,
        DPS,
        DC = 2,
        VIH = 3,
        VIL,
        VOH,
        VOL,
        DriverOn,
        DriverData,
        DriverReturn,
        /// <summary>
        /// Ten is unnamed; CompareStrobe is eleven.
        /// </summary>
        CompareStrobe = 11,
        FreeRunning,
        /// <summary>
        /// Thirteen to sixteen are unnamed; PIN is seventeen, then RCRatio eighteen through Range
        /// twenty-one.
        /// </summary>
        PIN = 17,
        RCRatio,
        PPMCoef,
        ZScptr,
        Range,
        /// <summary>
        /// Spellings of the other versions.
        /// </summary>
        ACPeriod = Period, RISING = Period, DCDPSLevel = DPS, FRC = FreeRunning,
        DCVIH = VIH, DCVIL = VIL, DCVOH = VOH, DCVOL = VOL,
        DCVCH = VIH, DCVCL = VIL, DCVCMPH = VOH, DCVCMPL = VOL,
        SPDO = DriverOn, SPDL = DriverData, SPDH = DriverReturn, SPEC = CompareStrobe,
        AC_TIMING_DRV_DATA = DriverData, AC_TIMING_DRV_RTRN = DriverReturn
    }
}
