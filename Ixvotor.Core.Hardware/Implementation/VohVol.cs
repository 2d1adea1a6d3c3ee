namespace Ixvotor.Core.Hardware.Implementation
{
    /// <summary>
    /// One entry of the VOH/VOL preset table.
    /// </summary>
    public class VohVol
    {
        public double Voh { get; set; }

        public double Vol { get; set; }
    }
}
