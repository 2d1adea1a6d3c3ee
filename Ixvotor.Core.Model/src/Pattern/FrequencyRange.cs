namespace Ixvotor.Core.Model.Pattern
{
    public enum FrequencyRange
    {
        /// <summary>
        /// These are positional from 0 and descend in scale, with GHz as 0. They are the reverse of
        /// FrequencyUnit.
        /// </summary>
        GHz, MHz, KHz, Hz,
        mHz,
        /// <summary>
        /// Default ranges of the other versions; they read in Hz.
        /// </summary>
        Default = Hz, Normal = Hz, Range0 = Hz, Range200KHzTo2GHz = Hz, Range_6000MHZ = Hz
    }
}
