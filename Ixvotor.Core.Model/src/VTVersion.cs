/*
 * VT versions numbered 0 to 2. AliasName gives the text spellings None, 88C_A and 88D_A, with the
 * last two dropping the VT prefix.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model
{
    [Alias]
    public enum VTVersion
    {
        [AliasName("None", Default = true)]
        None = 0x0,
        [AliasName("88C_A", Default = true)]
        VT88C_A = 0x0001,
        [AliasName("88D_A", Default = true)]
        VT88D_A = 0x0002
    }
}
