/*
 * Lists three force modes: Current, Voltage and Z.
 */
namespace Ixvotor.Core.Model {
    public enum ForceMode {
        Current,
        Voltage,
        Z
    }
}
