namespace Ixvotor.Core.Model.FPGA
{
    /// <summary>
    /// Clock entry of a non-NR timing: the divider of its signals and the data and return edges.
    /// </summary>
    public class FPGACLKInfo
    {
        public string[] SignalName { get; set; }

        public TapsType TapsType { get; set; }

        public double Coefficient { get; set; }

        public NumberType DriverData { get; set; }

        public NumberType DriverReturn { get; set; }
    }
}
