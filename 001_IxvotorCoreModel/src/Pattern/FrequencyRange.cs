namespace Ixvotor.Core.Model.Pattern
{
    public enum FrequencyRange
    {
        /// <summary>
        /// These are positional from 0 and descend in scale, with GHz as 0. They are the reverse of
        /// FrequencyUnit.
        /// </summary>
        GHz, MHz, KHz, Hz
    }
}
