using System;

namespace Ixvotor.Core.Common.Attributes
{
    /// <summary>
    /// A flow setting that a hardware generation fixes, as setting name and value text (for example
    /// "FrequencyDoubling", "32").
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public sealed class FlowConfigurationAttribute : Attribute
    {
        public FlowConfigurationAttribute(string name, string value)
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
