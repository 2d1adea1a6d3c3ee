using System.Collections.Generic;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// The implementation's own parameter names differ from the ones here (sampling is
    /// frequencyOffset, period is t).
    /// </summary>
    public interface IFrequency
    {
        /// <summary>
        /// Measure Frequency
        /// </summary>
        /// <param name="sampling"></param>
        /// <param name="period"></param>
        /// <param name="judge"></param>
        /// <param name="testNo"></param>
        /// <returns></returns>
        List<SiteInfo> Measure(string[] pinNames, uint sampling, double period, bool judge, uint testNo, FrequencyRange frequencyRange = FrequencyRange.Default);
    }
}
