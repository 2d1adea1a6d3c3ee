using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model {
    /// <summary>
    /// The number values follow declaration order; inserting a member shifts any stored value.
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public enum FlowConfigMajorSection {
        /// <summary> (Execute --> Configure --> Firmware) </summary>
        Firmware,
        /// <summary> (Execute --> Configure --> Flow) </summary>
        Flow,
        /// <summary> (Execute --> Configure --> Pattern) </summary>
        Pattern,
        /// <summary> (Execute --> Configure --> DataLog) </summary>
        Datalog,
        /// <summary> (Project --> Configure --> Connection) </summary>
        Connection,
        /// <summary> (Project --> Configure --> Extension) </summary>
        Extension
    }
}
