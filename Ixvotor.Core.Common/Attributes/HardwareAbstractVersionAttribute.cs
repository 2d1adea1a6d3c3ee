using System;

namespace Ixvotor.Core.Common.Attributes
{
    /// <summary>
    /// A sub-version that a hardware generation fixes, as setting name and value text (for example
    /// "PatternVersion", "K7_Sync_V2").
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public sealed class HardwareAbstractVersionAttribute : Attribute
    {
        public HardwareAbstractVersionAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// The setting name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The setting value as text.
        /// </summary>
        public string Value { get; }
    }
}
