/*
 * Checks tester model objects (AC timing, DC levels, VT, PPMU, DPS, binning and channel maps)
 * against limits and returns readable error lines. Build fills one read-only map of range and
 * custom validators keyed "Type-Property" or "Type-Property-Suffix", mostly from FlowConfiguration
 * limits. Build must run before the field-checking Valid overloads, which look validators up
 * through the private IsValid helpers. A missing key, or a validator whose value type differs from
 * the field's, counts as valid. Binning and channel checks bypass the map, and the clamp-range
 * methods just pick a configured range.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixvotor.Core.Common;

using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.VT;
using IEnumerable = System.Collections.IEnumerable;

namespace Ixvotor.Core.Model.Validation
{
    public class ModelValidator : IModelValidator
    {
        #region Logger

        /// <summary>
        /// Used only to log a channel-map failure before it is thrown.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Constant

        /// <summary>
        /// Tolerance below which two doubles count as equal in range-order checks; for example, a
        /// low limit exceeding its high limit by 1e-12 still passes.
        /// </summary>
        private const double Epsilon = 1e-10;

        #endregion

        #region Member

        /// <summary>
        /// Supplies the limit ranges used by Build and the clamp ranges returned to callers.
        /// </summary>
        private readonly FlowConfiguration _Config;
        /// <summary>
        /// Null until Build runs. The ACTiming, DCLevel, VT, PPMU and DPS checks all look up
        /// through it, so calling them earlier throws NullReferenceException.
        /// </summary>
        private ReadOnlyDictionary<string, IValidationProvider> _BuildInValidatorMap;

        /// <summary>
        /// Filled with the module, the object name and then the provider's own error message.
        /// </summary>
        private static string Resource_FieldInValid = "{0}: [{1}] {2}";
        /// <summary>
        /// Call sites fill these patterns with six values: module, name, the two field labels and
        /// their evaluated values.
        /// </summary>
        private static string Resource_InvalidRangeCannotGreaterThan = Resource._70002;
        private static string Resource_InvalidRangeCannotGreaterThanOrEqualsTo = Resource._70003;

        #endregion

        #region ctor

        public ModelValidator(FlowConfiguration config)
        {
            _Config = config;
        }

        #endregion

        public void Build()
        {
            // Keys are compared ordinally, so a lookup must match the Type-Property spelling
            // exactly, including case.
            var dict = new Dictionary<string, IValidationProvider>(StringComparer.Ordinal);

            // ACTimingValidators
            this.BuildACTimingValidators(dict, _Config);
            // DCLevelValidators
            this.BuildDCLevelValidators(dict);
            // VTValidators
            this.BuildVTValidators(dict, _Config);
            // DpsValidators
            this.BuildDpsValidators(dict, _Config);
            // PpmuValidators
            this.BuildPpmuValidators(dict, _Config);

            // Wrapping the map stops changes after Build; calling Build again replaces it with a
            // map built from the current configuration.
            _BuildInValidatorMap = new ReadOnlyDictionary<string, IValidationProvider>(dict);
        }

        /// <summary>
        /// Each field is checked separately, so every failing field adds its own line; the result
        /// is true only when the list stays empty.
        /// </summary>
        public bool Valid(ACTimingInfo acTiming, out List<string> errors)
        {
            errors = new List<string>();

            var ret_msg = string.Empty;
            if (!IsValid("ACTimingInfo", nameof(acTiming.Period), acTiming.Period, out ret_msg))
            {
                errors.Add(string.Format(Resource_FieldInValid, "ACTiming", acTiming.Name, ret_msg));
            }
            
            if (!IsValid("ACTimingInfo", nameof(acTiming.Open), acTiming.Open, out ret_msg))
            {
                errors.Add(string.Format(Resource_FieldInValid, "ACTiming", acTiming.Name, ret_msg));
            }

            if (!IsValid("ACTimingInfo", nameof(acTiming.Close), acTiming.Close, out ret_msg))
            {
                errors.Add(string.Format(Resource_FieldInValid, "ACTiming", acTiming.Name, ret_msg));
            }
            return errors.Count <= 0;
        }

        public bool Valid(DCLevelInfo dcLevel, out List<string> errors)
        {
            errors = new List<string>();

            var ret_msg = string.Empty;
            if (!IsValid("DCLevelInfo", nameof(dcLevel.VIH), dcLevel.VIH, out ret_msg))
            {
                errors.Add(string.Format(Resource_FieldInValid, "DCLevel", dcLevel.Name, ret_msg));
            }

            if (!IsValid("DCLevelInfo", nameof(dcLevel.VIL), dcLevel.VIL, out ret_msg))
            {
                errors.Add(string.Format(Resource_FieldInValid, "DCLevel", dcLevel.Name, ret_msg));
            }

            // Besides its own range, VIL may not exceed VIH, and equal values within Epsilon pass.
            // For example, VIL 1.3 with VIH 1.2 adds an error showing both evaluated values.
            if (!IsValid((double)dcLevel.VIL, (double)dcLevel.VIH, true))
            {
                errors.Add(string.Format(Resource_InvalidRangeCannotGreaterThan,
                    "DCLevel", dcLevel.Name, "VIL", "VIH", dcLevel.VIL.EvaluatedValue, dcLevel.VIH.EvaluatedValue));
            }

            if (!IsValid("DCLevelInfo", nameof(dcLevel.VOH), dcLevel.VOH, out ret_msg))
            {
                errors.Add(string.Format(Resource_FieldInValid, "DCLevel", dcLevel.Name, ret_msg));
            }

            if (!IsValid("DCLevelInfo", nameof(dcLevel.VOL), dcLevel.VOL, out ret_msg))
            {
                errors.Add(string.Format(Resource_FieldInValid, "DCLevel", dcLevel.Name, ret_msg));
            }

            // The same order rule, applied to the output levels.
            if (!IsValid((double)dcLevel.VOL, (double)dcLevel.VOH, true))
            {
                errors.Add(string.Format(Resource_InvalidRangeCannotGreaterThan,
                    "DCLevel", dcLevel.Name, "VOL", "VOH", dcLevel.VOL.EvaluatedValue, dcLevel.VOH.EvaluatedValue));
            }

            return errors.Count <= 0;
        }

        public bool Valid(VTInfo vt, out List<string> errors)
        {
            errors = new List<string>();

            var ret_msg = string.Empty;
            if (!IsValid("VTInfo", nameof(vt.Voltage), vt.Voltage, out ret_msg))
            {
                errors.Add(string.Format(Resource_FieldInValid, "VT", vt.Name, ret_msg));
            }

            if (!IsValid("VTInfo", nameof(vt.Resistance), vt.Resistance, out ret_msg))
            {
                errors.Add(string.Format(Resource_FieldInValid, "VT", vt.Name, ret_msg));
            }

            // 校验 Vresistance 除法数值
            if (!IsValid("VTInfo", nameof(vt.Resistance), "VTResistanceUnit", vt.Resistance, out ret_msg))
            {
                errors.Add(string.Format(Resource_FieldInValid, "VT", vt.Name, ret_msg));
            }
            return errors.Count <= 0;
        }

        public bool Valid(PpmuInfo ppmu, out List<string> errors)
        {
            return Valid(ppmu, "PPMU", out errors);
        }

        public bool Valid(DpsInfo dps, out List<string> errors)
        {
            return Valid(dps, "DPS", out errors);
        }

        /// <summary>
        /// Shared by the PPMU and DPS overloads. Keys start with the runtime type name, so they
        /// match Build's PpmuInfo and DpsInfo prefixes only when obj is exactly that type;
        /// otherwise the lookup misses and the field passes.
        /// </summary>
        public bool Valid<TMode, TRange>(IForceDefinition<TMode, TRange> obj, string module, out List<string> errors) where TMode : struct where TRange : struct
        {
            errors = new List<string>();

            var className = obj.GetType().Name;
            var ret_msg = string.Empty;

            // Only the Voltage and Current modes are checked; any other force mode adds no error.
            if (obj.ForceMode == ForceMode.Voltage)
            {
                if (!IsValid(className, "Voltage", obj.Force, out ret_msg))
                {
                    errors.Add(string.Format(Resource_FieldInValid, module, obj.Name, ret_msg));
                }
            }

            if (obj.ForceMode == ForceMode.Current)
            {
                // Current force is checked against the limit for the selected current range.
                // IRange.ToString() gives the enum member name, the same text Build used, as in
                // PpmuInfo-Current-_2mA.
                if (!IsValid(className, "Current", obj.IRange.ToString(), obj.Force, out ret_msg))
                {
                    errors.Add(string.Format(Resource_FieldInValid, module, obj.Name, ret_msg));
                }
            }

            return errors.Count <= 0;
        }

        public bool Valid(BinningInfo binning, out List<string> errors)
        {
            errors = new List<string>();

            // The Low-to-High order is checked only when both limits are set; the values are
            // compared as floats using the Epsilon tolerance.
            if (!Expressionable.IsNaN(binning.HighLimit) && !Expressionable.IsNaN(binning.LowLimit))
            {
                if (!IsValid((float)binning.LowLimit, (float)binning.HighLimit, true))
                {
                    errors.Add(string.Format(Resource_InvalidRangeCannotGreaterThan,
                        "Binning", binning.TestNo, "Low Limit", "High Limit", binning.LowLimit.EvaluatedValue, binning.HighLimit.EvaluatedValue));
                }
            }

            // When siblings exist, both limits become mandatory, and the ranges of this binning
            // and its siblings must not overlap.
            if (binning.Siblings.Count > 0)
            {
                if (Expressionable.IsNaN(binning.LowLimit))
                    errors.Add($"Binning: {binning.TestNo}, Low Limit can not been NA");

                if (Expressionable.IsNaN(binning.HighLimit))
                    errors.Add($"Binning: {binning.TestNo}, High Limit can not been NA");

                // Sorting by HighLimit lets the loop compare only neighbouring entries; for
                // example, [0,1], [0.5,2], [3,4] adds one error, for the first pair.
                var siblings = binning.SiblingsAndSelf.OrderBy(t => t.HighLimit).ToList();

                for (var i = 0; i < siblings.Count - 1; i++)
                {
                    var sibling1 = siblings[i];
                    var sibling2 = siblings[i + 1];

                    if (BinningInfo.IsIntersect(sibling1, sibling2))
                    {
                        errors.Add($"Binning: {binning.TestNo}, Limit range intersect: {sibling1.GetFormattedRange()}, {sibling2.GetFormattedRange()}");
                    }
                }
            }

            return errors.Count <= 0;
        }

        public bool Valid(List<ChannelInfo> channelInfos, out List<string> errors)
        {
            errors = new List<string>();

            // Skip validation if empty.
            if (channelInfos.Count() == 0)
            {
                return true;
            }

            var checker = new MapChecker();

            // MapChecker adds its messages straight into errors.
            var valid = checker.Valid(channelInfos, errors);

            // A failure is logged and thrown as IxvotorException with the errors joined by commas,
            // so this method either returns true or throws.
            if (!valid)
            {
                var exception = new IxvotorException(Level.Error, Module.Model, "_00112", null, string.Join(",", errors));
                logger.Error(exception);
                throw exception;
            }

            return valid;
        }

        /// <summary>
        /// Chooses the DPS clamp range from the configuration, using the high- or low-voltage table
        /// according to HighVoltageMode.
        /// </summary>
        public RangeDouble GetValidDPSClampRange(DpsMode mode, DpsIRange range)
        {
            // Starting value, kept when the switch below has no case for the range.
            var clampValidRange = _Config.ClampHighVoltageRange;
            var isHighVoltageMode = _Config.HighVoltageMode;

            // In a force-voltage mode the clamp range depends on the current range; for example,
            // _2mA in high-voltage mode gives ClampHighVoltageCurrent2mARange.
            if (mode.IsForceVoltage())
            {
                switch (range)
                {
                    case DpsIRange._5uA:
                        clampValidRange = isHighVoltageMode ? _Config.ClampHighVoltageCurrent5uARange : _Config.ClampLowVoltageCurrent5uARange;
                        break;
                    case DpsIRange._20uA:
                        clampValidRange = isHighVoltageMode ? _Config.ClampHighVoltageCurrent20uARange : _Config.ClampLowVoltageCurrent20uARange;
                        break;
                    case DpsIRange._200uA:
                        clampValidRange = isHighVoltageMode ? _Config.ClampHighVoltageCurrent200uARange : _Config.ClampLowVoltageCurrent200uARange;
                        break;
                    case DpsIRange._2mA:
                        clampValidRange = isHighVoltageMode ? _Config.ClampHighVoltageCurrent2mARange : _Config.ClampLowVoltageCurrent2mARange;
                        break;
                    case DpsIRange._60mA:
                        clampValidRange = isHighVoltageMode ? _Config.ClampHighVoltageCurrent60mARange : _Config.ClampLowVoltageCurrent60mARange;
                        break;
                    case DpsIRange._1A:
                        clampValidRange = isHighVoltageMode ? _Config.ClampHighVoltageCurrent1ARange : _Config.ClampLowVoltageCurrent1ARange;
                        break;
                }
            }
            else
            {
                // For any other mode, only the voltage mode decides the range.
                if (isHighVoltageMode)
                    clampValidRange = _Config.ClampHighVoltageRange;
                else
                    clampValidRange = _Config.ClampLowVoltageRange;
            }

            return clampValidRange;
        }

        /// <summary>
        /// Same selection as GetValidDPSClampRange, for the PPMU current ranges, which have no _1A
        /// case.
        /// </summary>
        public RangeDouble GetValidPPMUClampRange(PpmuMode mode, PpmuIRange range)
        {
            var clampValidRange = _Config.ClampHighVoltageRange;
            var isHighVoltageMode = _Config.HighVoltageMode;

            if (mode.IsForceVoltage())
            {
                switch (range)
                {
                    case PpmuIRange._5uA:
                        clampValidRange = isHighVoltageMode ? _Config.ClampHighVoltageCurrent5uARange : _Config.ClampLowVoltageCurrent5uARange;
                        break;
                    case PpmuIRange._20uA:
                        clampValidRange = isHighVoltageMode ? _Config.ClampHighVoltageCurrent20uARange : _Config.ClampLowVoltageCurrent20uARange;
                        break;
                    case PpmuIRange._200uA:
                        clampValidRange = isHighVoltageMode ? _Config.ClampHighVoltageCurrent200uARange : _Config.ClampLowVoltageCurrent200uARange;
                        break;
                    case PpmuIRange._2mA:
                        clampValidRange = isHighVoltageMode ? _Config.ClampHighVoltageCurrent2mARange : _Config.ClampLowVoltageCurrent2mARange;
                        break;
                    case PpmuIRange._60mA:
                        clampValidRange = isHighVoltageMode ? _Config.ClampHighVoltageCurrent60mARange : _Config.ClampLowVoltageCurrent60mARange;
                        break;
                }
            }
            else
            {
                if (isHighVoltageMode)
                    clampValidRange = _Config.ClampHighVoltageRange;
                else
                    clampValidRange = _Config.ClampLowVoltageRange;
            }

            return clampValidRange;
        }
        #region Private

        /// <summary>
        /// Registers Period with the configured period range, inclusive at both ends, and registers
        /// Open and Close with the strobe-edge range.
        /// </summary>
        private void BuildACTimingValidators(Dictionary<string, IValidationProvider> dict, FlowConfiguration config)
        {
            var prefix = "ACTimingInfo";

            var period = config.ACTimingPeriodRange;
            var strobeEdge = config.ACTimingStrobeEdgeRange;

            dict[$"{prefix}-{nameof(ACTimingInfo.Period)}"] = ValidatorUtils.CreateExpressionableRangeValidator("Period(ns)", period.Min, period.Max);
            // Open and Close exclude the maximum, so the value must be below the top of the
            // strobe-edge range, not equal to it. They are float values, so their bounds are too.
            dict[$"{prefix}-{nameof(ACTimingInfo.Open)}"] = ValidatorUtils.CreateExpressionableRangeValidator("Strobe Edge", (float)strobeEdge.Min, (float)strobeEdge.Max, true, false);
            dict[$"{prefix}-{nameof(ACTimingInfo.Close)}"] = ValidatorUtils.CreateExpressionableRangeValidator("Strobe Edge", (float)strobeEdge.Min, (float)strobeEdge.Max, true, false);
        }

        /// <summary>
        /// These limits are fixed rather than read from the configuration: 0 to 5.8 for the input
        /// levels and 0 to 4 for the output levels, with both ends allowed.
        /// </summary>
        private void BuildDCLevelValidators(Dictionary<string, IValidationProvider> dict)
        {
            var prefix = "DCLevelInfo";

            dict[$"{prefix}-{nameof(DCLevelInfo.VIH)}"] = ValidatorUtils.CreateExpressionableRangeValidator("VIH", 0d, 5.8d);
            dict[$"{prefix}-{nameof(DCLevelInfo.VIL)}"] = ValidatorUtils.CreateExpressionableRangeValidator("VIL", 0d, 5.8d);
            dict[$"{prefix}-{nameof(DCLevelInfo.VOH)}"] = ValidatorUtils.CreateExpressionableRangeValidator("VOH", 0d, 4d);
            dict[$"{prefix}-{nameof(DCLevelInfo.VOL)}"] = ValidatorUtils.CreateExpressionableRangeValidator("VOL", 0d, 4d);
        }

        private void BuildVTValidators(Dictionary<string, IValidationProvider> dict, FlowConfiguration config)
        {
            var prefix = nameof(VTInfo);

            var vRange = config.VTVRange;
            var resistanceRange = config.VTResistanceRange;

            dict[$"{prefix}-{nameof(VTInfo.Voltage)}"] = ValidatorUtils.CreateExpressionableRangeValidator("Vref", vRange.Min, vRange.Max);
            dict[$"{prefix}-{nameof(VTInfo.Resistance)}"] = ValidatorUtils.CreateExpressionableRangeValidator("Rload", resistanceRange.Min, resistanceRange.Max);

            // Passes when the value divides evenly by VTResistanceUnit; for example, with unit 5,
            // 50 passes and 52 fails. The doubled braces leave a literal {0} placeholder in the
            // message.
            dict[$"{prefix}-{nameof(VTInfo.Resistance)}-VTResistanceUnit"] = new CustomValidationProvider<Expressionable<double>>(delegate (Expressionable<double> v)
            {
                return (double)v % (double)config.VTResistanceUnit == 0d;
            }, $"[Rload] must be a multiple of {config.VTResistanceUnit}, Value: {{0}}");
        }

        /// <summary>
        /// Voltage force uses one configured range; current force gets one validator per current
        /// range, keyed by that range's enum name.
        /// </summary>
        private void BuildPpmuValidators(Dictionary<string, IValidationProvider> dict, FlowConfiguration config)
        {
            var prefix = nameof(PpmuInfo);

            var voltageRange = config.PpmuForceRange;

            // Symmetric limits, e.g. the 2mA range accepts -2 mA to +2 mA after conversion by
            // IxvotorUnit.
            var currentRanges = new Dictionary<PpmuIRange, RangeDouble>()
            {
                { PpmuIRange._5uA, new RangeDouble(IxvotorUnit.ConvertFrom(-5d, "uA"), IxvotorUnit.ConvertFrom(5d, "uA")) },
                { PpmuIRange._20uA, new RangeDouble(IxvotorUnit.ConvertFrom(-20d, "uA"), IxvotorUnit.ConvertFrom(20d, "uA")) },
                { PpmuIRange._200uA, new RangeDouble(IxvotorUnit.ConvertFrom(-200d, "uA"), IxvotorUnit.ConvertFrom(200d, "uA")) },
                { PpmuIRange._2mA, new RangeDouble(IxvotorUnit.ConvertFrom(-2d, "mA"), IxvotorUnit.ConvertFrom(2d, "mA")) },
                { PpmuIRange._60mA, new RangeDouble(IxvotorUnit.ConvertFrom(-60d, "mA"), IxvotorUnit.ConvertFrom(60d, "mA")) },
            };

            dict[$"{prefix}-{nameof(ForceMode.Voltage)}"] = ValidatorUtils.CreateExpressionableRangeValidator("Force", voltageRange.Min, voltageRange.Max);

            foreach (var currentRange in currentRanges)
            {
                // Gives keys such as PpmuInfo-Current-_5uA; the enum interpolates as its member
                // name, matching the lookup in the generic Valid.
                dict[$"{prefix}-{nameof(ForceMode.Current)}-{currentRange.Key}"] = ValidatorUtils.CreateExpressionableRangeValidator("Force", currentRange.Value.Min, currentRange.Value.Max);
            }
        }

        /// <summary>
        /// Same layout as the PPMU validators, with an extra _1A range.
        /// </summary>
        private void BuildDpsValidators(Dictionary<string, IValidationProvider> dict, FlowConfiguration config)
        {
            var prefix = nameof(DpsInfo);

            var voltageRange = config.DpsForceRange;

            var currentRanges = new Dictionary<DpsIRange, RangeDouble>()
            {
                { DpsIRange._5uA, new RangeDouble(IxvotorUnit.ConvertFrom(-5d, "uA"), IxvotorUnit.ConvertFrom(5d, "uA")) },
                { DpsIRange._20uA, new RangeDouble(IxvotorUnit.ConvertFrom(-20d, "uA"), IxvotorUnit.ConvertFrom(20d, "uA")) },
                { DpsIRange._200uA, new RangeDouble(IxvotorUnit.ConvertFrom(-200d, "uA"), IxvotorUnit.ConvertFrom(200d, "uA")) },
                { DpsIRange._2mA, new RangeDouble(IxvotorUnit.ConvertFrom(-2d, "mA"), IxvotorUnit.ConvertFrom(2d, "mA")) },
                { DpsIRange._60mA, new RangeDouble(IxvotorUnit.ConvertFrom(-60d, "mA"), IxvotorUnit.ConvertFrom(60d, "mA")) },
                { DpsIRange._1A, new RangeDouble(IxvotorUnit.ConvertFrom(-1d, "A"), IxvotorUnit.ConvertFrom(1d, "A")) },

            };
            dict[$"{prefix}-{nameof(ForceMode.Voltage)}"] = ValidatorUtils.CreateExpressionableRangeValidator("Force", voltageRange.Min, voltageRange.Max);

            foreach (var currentRange in currentRanges)
            {
                dict[$"{prefix}-{nameof(ForceMode.Current)}-{currentRange.Key}"] = ValidatorUtils.CreateExpressionableRangeValidator("Force", currentRange.Value.Min, currentRange.Value.Max);
            }
        }

        /// <summary>
        /// Joins the three key parts with hyphens, as in VTInfo-Resistance-VTResistanceUnit.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsValid<T>(string prefix, string body, string suffix, T value, out string error) where T : IComparable<T>
        {
            return IsValid(prefix + "-" + body + "-" + suffix, value, out error);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsValid<T>(string prefix, string property, T value, out string error) where T : IComparable<T>
        {
            return IsValid(prefix + "-" + property, value, out error);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsValid<T>(string validatorKey, T value, out string error) where T : IComparable<T>
        {
            // A missing key, or a provider built for a value type other than T, counts as valid
            // with an empty message.
            if (_BuildInValidatorMap.TryGetValue(validatorKey, out var provider))
            {
                // Because of this type test, the bound types chosen in Build must match the field
                // types, or the check is skipped.
                if (provider is IValidationProvider<T> p)
                    return p.IsValid(value, out error);
            }
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Equality within Epsilon, not exact.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsValid(double value, double expected)
        {
            return Math.Abs(value - expected) < Epsilon;
        }

        /// <summary>
        /// Order check: min must be below max, or equal within Epsilon when allowEqual is true;
        /// with allowEqual false, equal values fail.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsValid(double min, double max, bool allowEqual = true)
        {
            if (allowEqual && Math.Abs(min - max) < Epsilon)
                return true;

            return min < max;
        }

        /// <summary>
        /// Applies the same inclusive and exclusive bound rules as RangeValidationProvider.IsValid,
        /// with the bounds passed in directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsValid<T>(T min, T max, T value, bool minEquals = true, bool maxEquals = true) where T : IComparable<T>
        {
            var compareMin = value.CompareTo(min);
            var compareMax = max.CompareTo(value);

            var v1 = minEquals ? compareMin >= 0 : compareMin > 0;
            var v2 = maxEquals ? compareMax >= 0 : compareMax > 0;

            return v1 && v2;
        }
        #endregion
    }
}
