/*
 * Eleven parameter keys with implicit values 0 to 10 in declaration order. Inserting a member
 * renumbers every member after it.
 */
namespace Ixvotor.Core.Model.Enums
{
    public enum PMMode
    {
        PatternName,
        ACTimingName,
        TestSuiteName,
        /// <summary>
        /// Spec Name Sweep
        /// </summary>
        SpecName,
        SpecType,
        SpecForm,
        SpecTo,
        SpecStep,
        Roff,
        PinNames,
        CellDelay
    }
}
