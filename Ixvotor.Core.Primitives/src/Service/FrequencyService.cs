/*
 * Measures frequency on the given pins by passing every argument unchanged to the pattern command
 * factory's ReadCommand.MeasureFrequency and returning its per-site results. The service adds no
 * checks or conversions of its own.
 */
using System.Collections.Generic;
using NLog;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Service.Pattern;

namespace Ixvotor.Core.Primitives.Service
{
    public sealed class FrequencyService : IFrequency
    {
        public IPatternCommandFactory CommandFactory { get; }
        /// <summary>
        /// The command factory is supplied from outside and kept for the service's lifetime; every
        /// measurement goes through it.
        /// </summary>
        public FrequencyService(IPatternCommandFactory commandFactory)
        {
            this.CommandFactory = commandFactory;
        }


        /// <summary>
        /// Measure  Frequency
        /// </summary>
        /// <param name="frequencyOffset"></param>
        /// <param name="t"></param>
        /// <param name="judge"></param>
        /// <param name="testNo"></param>
        /// <returns></returns>
        public List<SiteInfo> Measure(string[] pinNames, uint frequencyOffset,
            double t, bool judge, uint testNo, FrequencyRange frequencyRange = FrequencyRange.Default)
        {
            // Arguments are passed by position, so the second argument is called frequencyOffset
            // here and sampling in the interface.
            return CommandFactory.ReadCommand.MeasureFrequency(pinNames, frequencyOffset, t, judge, testNo, frequencyRange);
        }



    }
}
