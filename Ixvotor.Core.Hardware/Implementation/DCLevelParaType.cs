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
        /// <summary>Clamp high.</summary>
        VCH = 4,
        /// <summary>Clamp low.</summary>
        VCL = 5,
        /// <summary>Comparator high threshold.</summary>
        VCompH = 6,
        /// <summary>Comparator low threshold.</summary>
        VCompL = 7
    }
}
