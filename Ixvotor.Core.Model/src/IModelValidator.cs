/*
 * Validation contract for the model sections. Each Valid overload takes one section and returns a
 * bool, and it hands messages back through an out list that every implementation must assign
 * before returning, even when nothing fails. Two further methods return the allowed clamp range
 * for a DPS or PPMU mode and current range, as a RangeDouble.
 */
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Common;
using System.Collections.Generic;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.VT;

namespace Ixvotor.Core.Model
{
    /// <summary>
    /// 文档中没显示
    /// 文档显示位置：(defau
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IModelValidator
    {
        /// <summary>
        /// 验证AC时序
        /// </summary>
        /// <param name="acTiming"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        bool Valid(ACTimingInfo acTiming, out List<string> errors);

        bool Valid(BinningInfo binning, out List<string> errors);

        bool Valid(DCLevelInfo dcLevel, out List<string> errors);

        bool Valid(DpsInfo dps, out List<string> errors);

        bool Valid(PpmuInfo ppmu, out List<string> errors);

        bool Valid(VTInfo vt, out List<string> errors);

        /// <summary>
        /// Unlike the other overloads, this one receives the whole channel list at once rather than
        /// a single info object.
        /// </summary>
        bool Valid(List<ChannelInfo> channelInfos, out List<string> errors);

        /// <summary>
        /// 取得DPS的Clamp和Force的有效范围
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        RangeDouble GetValidDPSClampRange(DpsMode mode, DpsIRange range);

        /// <summary>
        /// The PPMU counterpart of the DPS range lookup, keyed by PPMU mode and current range.
        /// </summary>
        RangeDouble GetValidPPMUClampRange(PpmuMode mode, PpmuIRange range);
    }
}
