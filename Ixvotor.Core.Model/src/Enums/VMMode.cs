namespace Ixvotor.Core.Model.Enums
{
    /// <summary>
    /// Called by the VM function, defined the parameters for VM.
    /// </summary>
    public enum VMMode
    {
        /// <summary>
        /// Names the parameters of a VM run.
        /// </summary>
        PatternName,
        ACTimingName,
        TestSuiteName,
        SpecName,
        SpecType,
        SpecForm,
        SpecTo,
        SpecStep,
        FloatCoef,
        StepAgain,
        DPSNames,
        CellDelay
    }
}
