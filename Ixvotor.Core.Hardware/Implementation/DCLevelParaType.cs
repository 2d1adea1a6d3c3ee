namespace Ixvotor.Core.Hardware.Implementation
{
    /// <summary>
    /// One pin level. The names match the level properties of the channel status.
    /// </summary>
    public enum DCLevelParaType
    {
        /// <summary>Drive high.</summary>
        VIH = 0,
        /// <summary>Drive low.</summary>
        VIL = 1,
        /// <summary>Compare high.</summary>
        VOH = 2,
        /// <summary>Compare low.</summary>
        VOL = 3,
        /// <summary>Spellings of the other versions.</summary>
        VCH = VIH, VCL = VIL, VCompH = VOH, VCompL = VOL
    }
}
