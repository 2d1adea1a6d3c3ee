/*
 * Lists frequency versions. Each member maps to a dotted alias, for example V1_1_1_2_1_13 to
 * V1.1.1.2.1_13, and none is marked Default.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model {
    [Alias]
    public enum FrequencyVersion {
        [AliasName("V1.1.1.2.1_13")]
        V1_1_1_2_1_13,
        [AliasName("V1.1.1.2.1_15")]
        V1_1_1_2_1_15,
        [AliasName("V1.1.1.2.1_15_33")]
        V1_1_1_2_1_15_33,
        [AliasName("V1.3.1.2.2_05_01")]
        V1_3_1_2_2_05_01
    }
}
