/*
 * Starts or stops a free-running clock on the given pins. It turns the frequency into a period and
 * calls ClockGeneration on the pattern AC timing command factory, with true to start and false to
 * stop. Stop needs the frequency as well, because the period is passed in both cases.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service
{
    public sealed class FreeRunningClockService : IFreeRunningClock
    {
        
        public IFlowRunnerContext Context { get; }

        public FreeRunningClockService(IFlowRunnerContext context)
        {
            this.Context = context;
        }


        public void Start(double frequency, IEnumerable<string> pinNames)
        {
            // Zero or negative frequencies are rejected with error 50034 before any command is
            // built, since dividing by them would give an infinite or negative period.
            if (frequency <= 0)
            {
                throw new IxvotorException(Level.error, Module.Pattern, GlobalizationKeys._50034);
            }

            // The period is 1e9 divided by the frequency; for example, a frequency of 100,000,000
            // gives a period of 10.
            double period = 1_000_000_000.0f / frequency;
            this.Context.Pattern.ACTiming.CommandFactory.ClockGeneration(period, pinNames.ToArray(), true);
        }

        public void Stop(double frequency, IEnumerable<string> pinNames)
        {
            if (frequency <= 0)
            {
                throw new IxvotorException(Level.error, Module.Pattern, GlobalizationKeys._50034);
            }

            double period = 1_000_000_000.0f / frequency;
            this.Context.Pattern.ACTiming.CommandFactory.ClockGeneration(period, pinNames.ToArray(), false);
        }
    }
}
