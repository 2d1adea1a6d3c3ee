/*
 * Declares trigger measurements keyed by pin names. Setting takes a sample count and a delay. The
 * Measure overloads take PPMU mode and ranges, either as single values or as a list of
 * TriggerModeRange entries. Four overloads are marked Obsolete.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Interface
{
    public interface ITrigger
    {
        [Obsolete]
        List<List<IOChannelInfo>> Measure(string[] pinNames,PpmuMode ppmuMode ,PpmuIRange iRange ,VRange vRange, double IROffsetCurrent = 0);
        [Obsolete]
        List<double[]> MeasureByPinNames(string[] pinNames, PpmuMode ppmuMode, PpmuIRange iRange, VRange vRange, double IROffsetCurrent = 0);
        [Obsolete]
        void Measure(string[] pinNames, PpmuMode ppmuMode, PpmuIRange iRange, VRange vRange,uint testNo, double IROffsetCurrent = 0);
        [Obsolete]
        List<double[]> MeasureByPinNames(string[] pinNames, List<TriggerModeRange> triggerModeRanges);
        void Setting(string[] pinNames, int sampleCount,int delayUs);
        List<List<IOChannelInfo>> Measure(string[] pinNames, List<TriggerModeRange> triggerModeRanges);
        /// <summary>
        /// Takes separate test and reference pin arrays and an isOffset flag alongside the mode
        /// ranges, and returns nested IOChannelInfo lists like the non-obsolete Measure.
        /// </summary>
        List<List<IOChannelInfo>> Measure_FIMV_Offset(string[] testPins, string[] referencePins, List<TriggerModeRange> triggerModeRanges, bool isOffset);

    }

}
