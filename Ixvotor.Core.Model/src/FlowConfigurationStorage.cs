using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model
{
    /// <summary>
    /// One stored setting as text: its name, its value, the page it belongs to and the modes it
    /// is enabled in. FlowConfiguration builds these for saving and for extension entries.
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public sealed class FlowConfigurationStorage
    {
        public string Name { get; }

        public string Value { get; }

        public FlowConfigMajorSection MajorSection { get; }

        public FlowConfigMinorSection MinorSection { get; }

        public FlowConfigurationStorage(string name, string value, FlowConfigMajorSection majorSection, FlowConfigMinorSection minorSection)
        {
            Name = name;
            Value = value;
            MajorSection = majorSection;
            MinorSection = minorSection;
        }

        public override string ToString()
        {
            return $"{Name}={Value}";
        }
    }
}
