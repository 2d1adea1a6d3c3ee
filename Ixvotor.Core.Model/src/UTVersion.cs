/*
 * Lists the UT board variants, with each member's numeric value equal to its model number. Each
 * member carries two hardware codes that differ by 128, such as 1 and 129 for UT8, one for "4share
 * 1" and one for "perpin".
 */
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.LoadBoard;

namespace Ixvotor.Core.Model
{
    /// <summary>
    /// Each member's default alias text matches its numeric value, so UT64 = 64 has the alias "64".
    /// </summary>
    [Alias]
    public enum UTVersion
    {
        /// <summary>
        /// UT8
        /// </summary>
        [HardwareCode(1, "ut8 + vt 4share 1")]
        [HardwareCode(129, "ut8 + vt perpin")]
        [AliasName("8", Default = true)]
        UT8 = 8,

        /// <summary>
        /// UT64
        /// </summary>
        [HardwareCode(2, "ut64 + vt 4share 1")]
        [HardwareCode(130, "ut64 + vt perpin")]
        [AliasName("64", Default = true)]
        UT64 = 64,

        /// <summary>
        /// UT72
        /// </summary>
        [HardwareCode(3, "ut72 + vt 4share 1")]
        [HardwareCode(131, "ut72 + vt perpin")]
        [AliasName("72", Default = true)]
        UT72 = 72,
    }
}
