/*
 * Holds wafer and lot identifiers, both starting as empty strings rather than null, and formats
 * them for display.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.OI
{
    [DocBrowsable(DocBrowsableState.Never)]
    public class WaferInfo
    {
        public string WaferId
        {
            get;
            set;
        }
        public string LotId
        {
            get;
            set;
        }
        public WaferInfo()
        {
            WaferId = "";
            LotId = "";
        }

        public override string ToString()
        {
            return $"WaferID: {WaferId}, LotID: {LotId}";
        }
    }
}
