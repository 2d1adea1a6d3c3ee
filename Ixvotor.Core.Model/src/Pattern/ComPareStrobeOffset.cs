/*
 * Holds one channel's period, phase and compare strobe as strings, alongside the integer channel
 * number; equality for these objects comes from ComPareStropeOffsetComparer.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Hide)]
    public class ComPareStrobeOffset
    {
        public int Channel { get; set; }

        public string Period { get; set; }

        public string Phase { get; set; }

        public string ComPareStrobe { get; set; }
    }
}
