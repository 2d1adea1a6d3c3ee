using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// Gain and offset that correct a measured value of one channel: value × Gain + Offset (see
    /// ReadBackDataCalculator.GetDCOffsetValue). <see cref="DCOffsetInfo{T}"/> adds the mode and
    /// the typed range of a DPS or PPMU table.
    /// </summary>
    public class DCOffsetInfo
    {
        public int Channel { get; set; }

        public AllSignalType AllSignalType { get; set; }

        public double Gain { get; set; }

        public double Offset { get; set; }

        /// <summary>
        /// Range as written in an offset file (see <see cref="DCOffsetParser"/>).
        /// </summary>
        public string Range { get; set; }
    }
}
