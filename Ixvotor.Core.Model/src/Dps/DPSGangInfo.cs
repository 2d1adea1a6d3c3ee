/*
 * Holds a starting channel and a gang count as two settable integers, with no logic of its own.
 */
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Enums;

namespace Ixvotor.Core.Model.Dps
{
    [DocBrowsable(DocBrowsableState.Never)]
    public class DPSGangInfo
    {
        public int StartChannel { get; set; }
        public int GangCount { get; set; }

        public DPSGangInfo()
        {
        }
    }
}
