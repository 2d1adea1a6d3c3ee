namespace Ixvotor.Core.Model
{
    /// <summary>
    /// These values are consecutive codes, so a new version should take the next free number.
    /// </summary>
    public enum PatternVersion
    {
        Origin = 0x0000,
        Origin_TTR = 0x0001,
        Origin_K7_Sync = 0x0002,
        K7_Sync_V2 = 0x0003,
        K7_Sync_V3 = 0x0004,
        Level16_K7_sync = 0x0005
    }
}
