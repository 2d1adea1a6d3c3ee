using System;

namespace Ixvotor.Core.Common.Attributes
{
    /// <summary>
    /// A code that the hardware reports for an enum member, with its description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public sealed class HardwareCodeAttribute : Attribute
    {
        public HardwareCodeAttribute(int code, string description)
        {
            Code = code;
            Description = description;
        }

        public int Code { get; }

        public string Description { get; }
    }
}
