/*
 * Two enums with one member each, so each member's value is 0; HV also carries an AliasName.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Dps
{
    public enum HIRange
    {
        HI
    }

    public enum HVRange
    {
        [AliasName("Gain", Description = "Deprecated Education")]
        HV,
    }
}
