using System;

namespace Ixvotor.Core.Common.Attributes
{
    /// <summary>
    /// Marks an enum whose members carry [AliasName] texts; EnumEx.Parse accepts those texts as
    /// well as the member names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = false, Inherited = false)]
    public sealed class AliasAttribute : Attribute
    {
    }
}
