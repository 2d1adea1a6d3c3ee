/*
 * Pattern format versions with explicit values 0 to 6, and many second names that point at them.
 */
namespace Ixvotor.Core.Model
{
    public enum PatternVersion
    {
        Origin = 0x0000,
        Origin_TTR = 0x0001,
        Origin_K7_Sync = 0x0002,
        K7_Sync_V2 = 0x0003,
        K7_Sync_V3 = 0x0004,
        Level16_K7_sync = 0x0005,
        PGB001 = 0x0006,
        /// <summary>
        /// Spellings of the other versions, by order.
        /// </summary>
        OriginPattern = Origin,
        /// <summary>
        /// K7_V1 and v1_1 equal Origin_TTR (1), so the K7 names sit one step off: K7_V2 is
        /// Origin_K7_Sync (2) and K7_V3 is K7_Sync_V2 (3).
        /// </summary>
        K7_V1 = Origin_TTR, v1_1 = Origin_TTR,
        K7_V2 = Origin_K7_Sync, V2 = Origin_K7_Sync, Fpga_V2 = Origin_K7_Sync, v1_2 = Origin_K7_Sync, Version_2 = Origin_K7_Sync, Type_1_2 = Origin_K7_Sync,
        K7_V3 = K7_Sync_V2, V3 = K7_Sync_V2, Fpga_V3 = K7_Sync_V2, v1_3 = K7_Sync_V2, Type_1_3 = K7_Sync_V2, K7V2 = K7_Sync_V2,
        /// <summary>
        /// K7_V4 is K7_Sync_V3 (4), while Level16_K7_sync and PGB001 have no second names.
        /// </summary>
        K7_V4 = K7_Sync_V3, Fpga_V4 = K7_Sync_V3
    }
}
