namespace Ixvotor.Core.Model.Ppmu
{
    /// <summary>
    /// Line resistance of one channel, used to correct a voltage measured while forcing a current.
    /// </summary>
    public class IROffsetInfo
    {
        /// <summary>
        /// Resistance in ohms.
        /// </summary>
        public double IR { get; set; }
    }
}
