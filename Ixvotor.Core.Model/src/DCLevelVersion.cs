/*
 * Lists DC level versions. Each V1.1.1.x member carries a dotted alias name marked Default, while
 * V3 has no alias.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model {
    [Alias]
    public enum DCLevelVersion {
        [AliasName("V1.1.1.1", Default = true)]
        V_1_1_1_1,
        [AliasName("V1.1.1.2", Default = true)]
        V_1_1_1_2,
        [AliasName("V1.1.1.3", Default = true)]
        V_1_1_1_3,
        [AliasName("V1.1.1.4", Default = true)]
        V_1_1_1_4,
        V3
    }
}
