/*
 * Offset calibration records that each print as a single text line. The generic class adds a mode,
 * a precision and a typed range to the channel, gain and offset from the non-generic DCOffsetInfo
 * base. The DPS and PPMU sealed classes fix the range type and add a label to the front of the
 * text.
 */
using System;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// DC OffsetInfo 
    /// </summary>
    public abstract class DCOffsetInfo<T> : DCOffsetInfo
    {
        public string Mode { get; set; }
        public String Precision { get; set; }
        public T Range { get; set; }

        public override string ToString()
        {
            // Channel, Gain and Offset come from the non-generic base, so every subclass prints
            // the same six fields in this order.
            return string.Format("Channel: {0}, Gain: {1}, Offset: {2}, Mode: {3}, Precision: {4}, Range: {5}",
                this.Channel, this.Gain, this.Offset, this.Mode, this.Precision, this.Range);
        }

    }

    public sealed class DPSDCOffsetInfo : DCOffsetInfo<Model.Dps.DpsIRange>
    {
        public override string ToString()
        {
            return "DPS, " + base.ToString();
        }
    }

    public sealed class PPMUDCOffsetInfo : DCOffsetInfo<Model.Ppmu.PpmuIRange>
    {
        public override string ToString()
        {
            return "PPMU, " + base.ToString();
        }
    }
}
