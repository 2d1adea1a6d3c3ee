/*
 * Rejects every PPMU operation it overrides: the forcing overloads, the measuring overloads,
 * force-and-measure, offset measuring, temperature reading and clamp setting. Each one builds an
 * IxvotorException at Error level for the Elec module with message code "_20029", writes it to
 * logger and throws it. No command is built or sent, and no argument is read first, so the outcome
 * does not depend on what the caller passes.
 */
using System.Collections.Generic;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Globalization;
using Module = Ixvotor.Core.Globalization.Module;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service
{
    /// <summary>
    /// Sealed, so a subclass cannot change the throwing behaviour of these overrides; base members
    /// not overridden here keep their PPMUServiceBase behaviour.
    /// </summary>
    public sealed class NonePPMUService : PPMUServiceBase
    {
        /// <summary>
        /// Only forwards the command factory to PPMUServiceBase; none of the overrides below uses
        /// it.
        /// </summary>
        public NonePPMUService(IPpmuCommandFactory commandFactory) : base(commandFactory)
        {
        }

        /// <summary>
        /// The step parameters and their defaults (one step, 1920 delay, zero step value) exist
        /// only to match the base signature. The body throws before reading them, so even a null
        /// pinNames gives the same exception.
        /// </summary>
        public override void Force(string[] pinNames, double startValue, PpmuMode mode, PpmuIRange iRange, Model.Enums.VRange vRange, string clamp, double stepCount = 1, double stepDelay = 1920, double stepValue = 0)
        {
            var ex = new Globalization.IxvotorException(Globalization.Level.Error, Globalization.Module.Elec, "_20029");
            // Logging happens before the throw, so the failure is recorded even when a caller
            // catches and swallows the exception.
            logger.Error(ex);
            throw ex;
        }

        public override void Force(string[] pinNames, double startValue, PpmuMode mode, PpmuIRange iRange, Model.Enums.VRange vRange, double stepCount = 1, double stepDelay = 1920, double stepValue = 0)
        {
            var ex = new Globalization.IxvotorException(Globalization.Level.Error, Globalization.Module.Elec, "_20029");
            logger.Error(ex);
            throw ex;
        }

        /// <summary>
        /// The two clamp strings, high then low, are accepted but never parsed; the result is the
        /// same exception.
        /// </summary>
        public override void Force(string[] pinNames, double startValue, PpmuMode mode, PpmuIRange iRange, Model.Enums.VRange vRange, string clampH, string clampL, double stepCount = 1, double stepDelay = 1920, double stepValue = 0)
        {
            var ex = new Globalization.IxvotorException(Globalization.Level.Error, Globalization.Module.Elec, "_20029");
            logger.Error(ex);
            throw ex;
        }

        /// <summary>
        /// Declared to return per-site results, but no list is ever produced; callers only ever
        /// reach the thrown exception.
        /// </summary>
        public override List<SiteInfo> Force_N_Measure(string[] pinNames, bool judge, PpmuMode mode, PpmuIRange iRange, Model.Enums.VRange vRange, double force, double delayUs, BinningInfo binning)
        {
            var ex = new Globalization.IxvotorException(Globalization.Level.Error, Globalization.Module.Elec, "_20029");
            logger.Error(ex);
            throw ex;
        }

        /// <summary>
        /// The testNo and binning variants differ only in how a verdict would be recorded, and both
        /// throw the same exception.
        /// </summary>
        public override List<SiteInfo> Measure(string[] pinNames, bool judge, PpmuMode mode, double force, PpmuIRange iRange, Model.Enums.VRange vRange, PpmuSettingMeasureMode measureMode, double delayUs, uint testNo)
        {
            var ex = new Globalization.IxvotorException(Globalization.Level.Error, Globalization.Module.Elec, "_20029");
            logger.Error(ex);
            throw ex;
        }

        public override List<SiteInfo> Measure(string[] pinNames, bool judge, PpmuMode mode, double force, PpmuIRange iRange, Model.Enums.VRange vRange, PpmuSettingMeasureMode measureMode, double delayUs, BinningInfo binning)
        {
            var ex = new Globalization.IxvotorException(Globalization.Level.Error, Globalization.Module.Elec, "_20029");
            logger.Error(ex);
            throw ex;
        }

        /// <summary>
        /// The numberOfSamples and intervalTimeUs defaults never take effect, because nothing runs
        /// before the throw.
        /// </summary>
        public override List<SiteInfo> Measure(string[] pinNames, bool judge, uint testNo, int numberOfSamples = 1, double intervalTimeUs = 0)
        {
            var ex = new Globalization.IxvotorException(Globalization.Level.Error, Globalization.Module.Elec, "_20029");
            logger.Error(ex);
            throw ex;
        }

        public override List<SiteInfo> Measure(string[] pinNames, bool judge, BinningInfo binning, int numberOfSamples = 1, double intervalTimeUs = 0)
        {
            var ex = new Globalization.IxvotorException(Globalization.Level.Error, Globalization.Module.Elec, "_20029");
            logger.Error(ex);
            throw ex;
        }

        public override List<SiteInfo> Measure(string[] pinNames, bool judge, PpmuMode mode, PpmuIRange iRange, Model.Enums.VRange vRange, double force, double delayUs, BinningInfo binning)
        {
            var ex = new Globalization.IxvotorException(Globalization.Level.Error, Globalization.Module.Elec, "_20029");
            logger.Error(ex);
            throw ex;
        }

        public override List<SiteInfo> Measure(string[] pinNames, int numberOfSamples, int intervalTimeUs, JudgeType judgeType, MeasureType measureType, BinningInfo binning)
        {
            var ex = new Globalization.IxvotorException(Globalization.Level.Error, Globalization.Module.Elec, "_20029");
            logger.Error(ex);
            throw ex;
        }

        public override List<SiteInfo> Measure(string[] pinNames, bool judge, PpmuMode mode, double force, PpmuIRange iRange, Model.Enums.VRange vRange, string clampL, string clampH, TestMode testMode, double delayUs, double otherPinVoltage, BinningInfo binning)
        {
            var ex = new Globalization.IxvotorException(Globalization.Level.Error, Globalization.Module.Elec, "_20029");
            logger.Error(ex);
            throw ex;
        }

        /// <summary>
        /// Offset measuring between a test pin and a reference pin is rejected in the same way.
        /// </summary>
        public override List<SiteInfo> Measure_FIMV_Offset(string testPin, string referencePin, bool judge, BinningInfo binning, bool isOffset, int numberOfSamples = 1, double intervalTimeUs = 0)
        {
            var ex = new Globalization.IxvotorException(Globalization.Level.Error, Globalization.Module.Elec, "_20029");
            logger.Error(ex);
            throw ex;
        }

        /// <summary>
        /// Returns no temperature array; every call ends in the exception.
        /// </summary>
        public override double[] ReadTemperature()
        {
            var ex = new Globalization.IxvotorException(Globalization.Level.Error, Globalization.Module.Elec, "_20029");
            logger.Error(ex);
            throw ex;
        }

        /// <summary>
        /// Clamp setting throws like the rest, so this service never applies any clamp state.
        /// </summary>
        public override void SetClamp(string[] pinNames, PpmuMode mode, PpmuIRange iRange, Model.Enums.VRange vRange, string clampH, string clampL)
        {
            var ex = new Globalization.IxvotorException(Globalization.Level.Error, Globalization.Module.Elec, "_20029");
            logger.Error(ex);
            throw ex;
        }
    }
}
