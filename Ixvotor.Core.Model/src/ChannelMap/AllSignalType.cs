using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.ChannelMap
{
    /// <summary>
    /// 设备驱动类型
    /// </summary>
    [Alias]
    public enum AllSignalType : ushort
    {
        /// <summary>
        /// The first alias on each member keeps old names readable; Description marks them as
        /// deprecated.
        /// </summary>
        [AliasName("InOut", Description = "Deprecated v1100")]
        IO = 0,
        /// <summary>
        /// 电源
        /// </summary>
        [AliasName("Supply", Description = "Deprecated v1100")]
        Power = 1,
        /// <summary>
        /// 发
        /// </summary>
        SRC_HS = 2,
        /// <summary>
        /// SRC_HP is a source type together with SRC_HS.
        /// </summary>
        SRC_HP = 3,
        /// <summary>
        /// 收
        /// </summary>
        CAP_HS = 4,
        /// <summary>
        /// CAP_HP is a capture type together with CAP_HS.
        /// </summary>
        CAP_HP = 5,
        /// <summary>
        /// UT has no comment or alias here.
        /// </summary>
        UT = 6,
        All_IO = IO,
        All_Supply = Power,
        Supply = Power,
        /// <summary>
        /// ALL means a channel of any type; None is the same.
        /// </summary>
        ALL = 7,
        /// <summary>
        /// Spellings of the other versions: the supply names are Power, the PPMU and pin names are IO.
        /// </summary>
        Dps = Power, DPS = Power, DPSVS = Power, PowerPin = Power, Hsd = Power,
        Ppmu = IO, PPMU = IO, IOChannel = IO, SIGNAL = IO, Pin = IO, GPIO = IO, DriverPin = IO, VALID = IO,
        None = ALL
    }
}
