using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Dps
{
    [Alias]
    public enum DpsIRange
    {
        /// <summary>
        /// The aliases remove the underscore; the values run from 0 for 5uA to 5 for 1A.
        /// </summary>
        [AliasName("5uA", Default = true)]
        _5uA = 0x0,
        [AliasName("20uA", Default = true)]
        _20uA = 0x1,
        [AliasName("200uA", Default = true)]
        _200uA = 0x2,
        [AliasName("2mA", Default = true)]
        _2mA = 0x3,
        /// <summary>
        /// 60mA is value 4, which is also the value of _60MA in DpsRelayState.
        /// </summary>
        [AliasName("60mA", Default = true)]
        _60mA = 0x4,
        [AliasName("1A", Default = true)]
        _1A = 0x5,
        /// <summary>
        /// Spellings of the other versions, by the range byte 0 to 5 (I2 to I60mA).
        /// </summary>
        I2 = _5uA, I20 = _20uA, I200 = _200uA, I2000 = _2mA, I20mA = _60mA, I60mA = _1A,
        uA = _5uA,
        _15_MA = _60mA
    }
}
