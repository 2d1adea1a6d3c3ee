/*
 * Declares per-channel analog signal access: start and stop a signal generator, collect samples
 * through an IPullingAnalogData, and analyze a list of points.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Primitives.Service.Ppmu;

namespace Ixvotor.Core.Primitives.Interface
{
    public interface IAnalog
    {
        event EventHandler<AnalogNotifyMessageChangedEventArgs> NotifyMessageChanged;
        List<Point> StartSignalGenerator(int channel, SignalType signalType, double frequency, double amplitude, double offset, double dutyRatio, int periodCount = 10);

        void StopSignalGenerator(int channel);

        IPullingAnalogData ExecuteFigureSignalCollection(int channel, int numberOfSamples, int intervalUs);

        /// <summary>
        /// Takes the same List&lt;Point&gt; type that StartSignalGenerator returns.
        /// </summary>
        AnalogAnalyzeResult GetAnalogAnalyzeResult(List<Point> points);
    }
}
