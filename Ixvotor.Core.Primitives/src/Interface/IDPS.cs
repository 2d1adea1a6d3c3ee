/*
 * Declares the DPS service for power-pin force, measure, clamp, relay and temperature work,
 * including gain variants that take HIRange and HVRange. It is backed by IDpsCommandFactory and
 * IDpsHardware through IService.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;

namespace Ixvotor.Core.Primitives.Interface
{
    public interface IDPS : IService<IDpsCommandFactory, IDpsHardware>
    {
        DpsInfo Clone(string DPSName);


        IDPSBatch CreateBatch();

        /// <summary>
        /// Obsolete with a warning only; SwitchRelay takes the same arguments.
        /// </summary>
        [Obsolete("Use DPS.SwitchRelay instead")]
        void Relay(string[] pinNames, DpsRelayState dpsRelayState);

        [Obsolete("Use DPS.Force(string[] pinNames, double startValue, DpsMode mode, DpsIRange range, VRange vRange, double stepCount = 1, double stepDelay = 1920, double stepValue = 0) instead")]
        void Force(string[] pinNames, double value, DpsMode mode, DpsIRange iRange, VRange vRange, string clamp, double waitTime = 0);
        /// <summary>
        /// stepCount, stepDelay and stepValue default to 1, 1920 and 0. These match the
        /// repeatCount, delayNanoSec and repeatOffset defaults of the command factory's force
        /// builders.
        /// </summary>
        void Force(string[] pinNames, double value, DpsMode mode, DpsIRange iRange, VRange vRange, double stepCount = 1, double stepDelay = 1920, double stepValue = 0);
        /// <summary>
        /// Takes the high and low clamps separately, in the order clampH then clampL.
        /// </summary>
        void Force(string[] pinNames, double value, DpsMode mode, DpsIRange iRange, VRange vRange, string clampH, string clampL,  double stepCount = 1, double stepDelay = 1920, double stepValue = 0);

        /// <summary>
        /// Returns a list of SiteInfo; the testNo and BinningInfo overloads match the judger's
        /// JudgeMeasure forms.
        /// </summary>
        List<SiteInfo> Measure(string[] pinNames, bool judge, uint testNo, int numberOfSamples = 1, double intervalTimeUs = 0);

        List<SiteInfo> Measure(string[] pinNames, bool judge, BinningInfo binning, int numberOfSamples = 1,double intervalTimeUs = 0);

        void SwitchRelay(string[] pinNames, DpsRelayState dpsRelayState);

        void SetClamp(string[] pinNames, DpsMode mode, DpsIRange range, VRange vRange, string clampH, string clampL);

        double[] ReadTemperature();

        /// <summary>
        /// Here the sample count and interval are required ints, and JudgeType and MeasureType are
        /// passed explicitly.
        /// </summary>
        List<SiteInfo> Measure(string[] pinNames, int numberOfSamples, int intervalTimeUs, JudgeType judgeType, MeasureType measureType, BinningInfo binning); 

        void HVRelay(string[] pinNames, int numberOfSamples = 10, int intervalTimeUs = 20, bool isSwicthToOpen = true, int delayMs = 1);

        void GainForce(string[] pinNames, double force, DpsMode mode, HIRange iRange, HVRange vRange);


        List<SiteInfo> GainMeasure(string[] pinNames, bool judge, BinningInfo binning, int numberOfSamples = 1, double intervalTimeUs = 0);
    }
}
