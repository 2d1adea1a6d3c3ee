namespace Ixvotor.Core.Model.ACTiming
{
    /// <summary>
    /// Driver通道格式
    /// </summary>
    public enum FmtMode
    {
        /// <summary>
        /// P: DR      Driver data            全周期
        /// </summary>
        NR = 0,

        /// <summary>
        /// P: DL0     drive-low, Note        全周期
        /// </summary>
        RL = 1,

        /// <summary>
        /// P: DL1     drive-high, Note       全周期
        /// </summary>
        RH = 2,

        /// <summary>
        /// P: DZ		   drive-off              全周期
        /// </summary>
        RZ = 3,

        /// <summary>
        /// T :   DRZ     drive-data or DZ       Tr~Tf
        /// </summary>
        SBL = 4,

        /// <summary>
        /// T :   DRO     drive-data or DNRZ    Tr~Tf
        /// </summary>
        SBH = 5,
        /// <summary>
        /// Spellings of the other versions.
        /// </summary>
        FMT_Normal = NR, OFF = NR, NRZMode = NR, RZFullMode = RL, HRFullMode = RH,
        OffMode = RZ, RZMode = SBL, HRMode = SBH
    }
}
