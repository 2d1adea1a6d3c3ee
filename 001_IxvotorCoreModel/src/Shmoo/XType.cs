namespace Ixvotor.Core.Model.Shmoo
{
    public enum XType
    {
        /// <summary>
        /// Value 2 is skipped, so VIH is 3 and FreeRunning is 7.
        /// </summary>
        Period = 0,
        DPS,
        DC = 2,
        VIH = 3,
        VIL,
        VOH,
        VOL,
        FreeRunning
    }
}
