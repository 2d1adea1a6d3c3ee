/*
 * Builds the default parameter sets for flow functions, keyed by one of three enums: default
 * types, major functions and result-setting types. A static constructor fills three lookup tables
 * that map each enum value to a creator method. A public Create overload looks up the enum value,
 * passes its name as the tag, and returns whatever the creator builds. Each creator calls new for
 * every parameter and for the set on each call, so no two callers share a set. Numeric fields are
 * wrapped as expressionable values, and only the ranged overload of the helper attaches a range
 * validator.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.LoadBoard;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Model.Shmoo;
using Ixvotor.Core.Model.Validation;

namespace Ixvotor.Core.Model.Flow
{
    /// <summary>
    /// Static and stateless apart from the three creator tables, which are written once at type
    /// initialisation and only read afterwards.
    /// </summary>
    public static class ParametersFactory
    {
        /// <summary>
        /// Creators for the DefaultType enum; several values share NoParameter because they need
        /// only a tag.
        /// </summary>
        private static Dictionary<DefaultType, Func<string, FlowFunctionParameters>> _DefaultTypeCreatorMap;
        /// <summary>
        /// Creators for the MajorFunction enum; all entries except Pattern use the generic
        /// Major&lt;T&gt; with a different payload type.
        /// </summary>
        private static Dictionary<MajorFunction, Func<string, FlowFunctionParameters>> _MajorFunctionCreatorMap;
        /// <summary>
        /// Creators for the ResultSettingType enum, one distinct creator per value.
        /// </summary>
        private static Dictionary<ResultSettingType, Func<string, FlowFunctionParameters>> _ResultSettingCreatorMap;


        /// <summary>
        /// The runtime runs this before the first Create call, so the tables are never read while
        /// still null.
        /// </summary>
        static ParametersFactory() => InitCreators();

        /// <summary>
        /// Each table is replaced wholesale here rather than added to, so the only entries are the
        /// ones listed below.
        /// </summary>
        private static void InitCreators()
        {
            // An enum value missing from this table makes Create(DefaultType) throw
            // KeyNotFoundException from the dictionary indexer, so a new DefaultType needs an
            // entry here. Adding a key twice in the initializer throws at type initialisation.
            _DefaultTypeCreatorMap = new Dictionary<DefaultType, Func<string, FlowFunctionParameters>>
            {
                {DefaultType.Delay, Delay},
                { DefaultType.Clear_Error_Memory, NoParameter},
                { DefaultType.CheckBusy, NoParameter},
                { DefaultType.DigitalCard_Reset, DigitalCard_Reset},
                { DefaultType.SystemReset, NoParameter},
                { DefaultType.LoadBoard, LoadBoard},
                { DefaultType.DPSForce, DefaultDPSForce },
                { DefaultType.Shmoo, Shmoo },
                { DefaultType.PinMargin, PinMargin },
                { DefaultType.VMinVMax, VMinVMax },
                { DefaultType.FreeRunning, FreeRunning },
                { DefaultType.SelfCalibration, SelfCalibration },
                { DefaultType.Editing, Editing},
                { DefaultType.ATE_Pattern_Debug, NoParameter},
                { DefaultType.DpsRelay, DpsRelay},
                {DefaultType.HWCalibration, HWCalibration},
                { DefaultType.PatternSettingConfig, PatternSettingConfig },
                {DefaultType.StartPattern, StartPattern},
                {DefaultType.FlowDelay, FlowDelay},
                {DefaultType.DebugTool, NoParameter},
                {DefaultType.DPSClamp,DPSClamp},
                {DefaultType.PPMUClamp, PPMUClamp},
                {DefaultType.SystemCheckPatternStatus, SystemCheckPatternStatus},
                {DefaultType.ClearAllError, NoParameter},
                {DefaultType.PPMUOffset, PPMUOffset},
                {DefaultType.DPSOffset, DPSOffset}
            };

            // Pattern has its own creator because it carries clear and busy flags on top of the
            // single Action parameter the others get.
            _MajorFunctionCreatorMap = new Dictionary<MajorFunction, Func<string, FlowFunctionParameters>>
            {
                { MajorFunction.PPMU, Major<PpmuInfo>},
                { MajorFunction.DPS, Major<DpsInfo>},
                { MajorFunction.ACTiming, Major<ACTimingInfo>},
                { MajorFunction.DCLevel, Major<DCLevelInfo>},
                { MajorFunction.Pattern, Pattern},
                { MajorFunction.Relay, Major<RelayInfo>}
            };

            // Every value here maps to its own method; none falls back to NoParameter.
            _ResultSettingCreatorMap = new Dictionary<ResultSettingType, Func<string, FlowFunctionParameters>>
            {
                {ResultSettingType.ReadErrorMemory,ReadErrorMemory },
                { ResultSettingType.ReadFrequency,ReadFrequency},
                { ResultSettingType.PpmuSetting,PpmuSetting},
                { ResultSettingType.PpmuSettingGeneral, PPMUSettingGeneral},
                { ResultSettingType.DCMeasure, DCMeasure}
            };
        }

        #region Default Type
        /// <summary>
        /// Used for six DefaultType values that carry nothing but the tag.
        /// </summary>
        private static FlowFunctionParameters NoParameter(string tag) => new FlowFunctionParameters(tag);

        private static FlowFunctionParameters Delay(string tag)
        {
            // Type inference makes T int here, so the delay is an integer with default 0 and a
            // validator allowing 0 up to int.MaxValue with both ends included.
            var time = CreateExpressionableParameter("Delay(ms)", 0, 0, int.MaxValue);
            return new FlowFunctionParameters(tag, time);
        }

        private static FlowFunctionParameters DigitalCard_Reset(string tag)
        {
            // Only one field, whose default picks the first digital card.
            var parameter = new FlowFunctionParameter<DigitalCardReset>("EdgeMode", DigitalCardReset.DigitalCard1_Reset);
            return new FlowFunctionParameters(tag, parameter);
        }

        private static FlowFunctionParameters LoadBoard(string tag)
        {
            var parameter = new FlowFunctionParameter<UTRelayMode>("Relay EdgeMode", UTRelayMode.Relay_On);
            // The pin list starts as null, so consumers must handle an unset array.
            var parameterPin = new FlowFunctionParameter<string[]>("Pin", null);
            return new FlowFunctionParameters(tag, parameter, parameterPin);
        }

        private static FlowFunctionParameters DefaultDPSForce(string tag)
        {
            // The field name comes from nameof, so renaming the method also renames the stored
            // field name.
            var parameter = new FlowFunctionParameter<string>(nameof(DefaultDPSForce), "");
            return new FlowFunctionParameters(tag, parameter);
        }

        /// <summary>
        /// Lays out a two-axis sweep: shared pattern, DC level, AC timing and test suite names
        /// first, then for each axis a spec name, type, from, to, step and pin names, then DPS
        /// names and a cell delay.
        /// </summary>
        private static FlowFunctionParameters Shmoo(string tag)
        {
            var patterName = new FlowFunctionParameter<string>(Parameters.FlowShmoo.PatternName, null);
            var dcLevelName = new FlowFunctionParameter<string>(Parameters.FlowShmoo.DCLevelName, null);
            var acTimingName = new FlowFunctionParameter<string>(Parameters.FlowShmoo.ACTimingName, null);
            var xTestSuiteName = new FlowFunctionParameter<string>(Parameters.FlowShmoo.TestSuiteName, null);
            var xSpecName = new FlowFunctionParameter<string>(Parameters.FlowShmoo.XSpecName, null);
            // The X axis type defaults to DPS, as does the Y axis type below.
            var xType = new FlowFunctionParameter<XType>(Parameters.FlowShmoo.XType, XType.DPS);
            // These field names are literal strings, not Parameters.FlowShmoo constants.
            var xSpecFrom = CreateExpressionableParameter<double>("XSpecForm", 0);
            var xSpecTo = CreateExpressionableParameter<double>("XSpecTo", 0);
            // Step counts are int while the bounds are double; none of these expressionable values
            // get a validator, so any number is accepted.
            var xStep = CreateExpressionableParameter<int>("XSpecStep", 0);
            var xDUTPinNames = new FlowFunctionParameter<string>("X_DUT_PinNames", null);
            var yPutName = new FlowFunctionParameter<string>(Parameters.FlowShmoo.YSpecName, null);
            var yType = new FlowFunctionParameter<YType>(Parameters.FlowShmoo.YType, YType.DPS);
            var ySpecFrom = CreateExpressionableParameter<double>("YSpecForm", 0);
            var ySpecTo = CreateExpressionableParameter<double>("YSpecTo", 0);
            var yStep = CreateExpressionableParameter<int>("YSpecStep", 0);
            var yPinNames = new FlowFunctionParameter<string>("Y_DUT_PinNames", null);
            var dpsNames = new FlowFunctionParameter<string>("DPSNames", null);
            var cellDelay = CreateExpressionableParameter<int>("CellDelay", 0);
            return new FlowFunctionParameters(tag, patterName, dcLevelName, acTimingName, xTestSuiteName, xSpecName
                , xType, xSpecFrom, xSpecTo, xStep, xDUTPinNames, yPutName, yType, ySpecFrom, ySpecTo, yStep, yPinNames
                , dpsNames,cellDelay);
        }

        /// <summary>
        /// Same shape as VMinVMax up to the step field, then adds Roff and a single pin-name field
        /// before the cell delay.
        /// </summary>
        private static FlowFunctionParameters PinMargin(string tag)
        {
            // This one-argument constructor supplies no explicit default, unlike the shmoo fields
            // that pass null.
            var patterName = new FlowFunctionParameter<string>(Parameters.PinMargin.PatternName);
            var acTiming = new FlowFunctionParameter<string>(Parameters.PinMargin.ACTimingName);
            var testSuite = new FlowFunctionParameter<string>(Parameters.PinMargin.TestSuiteName);
            var specName = new FlowFunctionParameter<string>(Parameters.PinMargin.SpecName);
            // Defaults to CompareStrobe, whereas the shmoo axes default to DPS.
            var specType = new FlowFunctionParameter<YType>(Parameters.PinMargin.SpecType, YType.CompareStrobe);
            var specFrom = CreateExpressionableParameter<double>(Parameters.PinMargin.SpecForm, 0);
            var specTo = CreateExpressionableParameter<double>(Parameters.PinMargin.SpecTo, 0);
            var specStep = CreateExpressionableParameter<int>(Parameters.PinMargin.SpecStep, 0);
            var roff = CreateExpressionableParameter<double>(Parameters.PinMargin.Roff, 0);
            var pin = new FlowFunctionParameter<string>(Parameters.PinMargin.PinNames);
            // CellDelay is a literal field name here, as in Shmoo and VMinVMax, not a Parameters
            // constant.
            var cellDelay = CreateExpressionableParameter<int>("CellDelay", 0);
            return new FlowFunctionParameters(tag, patterName, acTiming, testSuite, specName, specType, specFrom
                , specTo, specStep, roff, pin, cellDelay);
        }

        /// <summary>
        /// Shares the pattern, timing, suite, spec and range fields with PinMargin, then adds
        /// FloatCoef, StepAgain and DPS names instead of Roff and pins.
        /// </summary>
        private static FlowFunctionParameters VMinVMax(string tag)
        {
            var patterName = new FlowFunctionParameter<string>(Parameters.VMinVMax.PatternName);
            var acTiming = new FlowFunctionParameter<string>(Parameters.VMinVMax.ACTimingName);
            var testSuite = new FlowFunctionParameter<string>(Parameters.VMinVMax.TestSuiteName);
            var specName = new FlowFunctionParameter<string>(Parameters.VMinVMax.SpecName);
            var specType = new FlowFunctionParameter<YType>(Parameters.VMinVMax.SpecType, YType.CompareStrobe);
            var specFrom = CreateExpressionableParameter<double>(Parameters.VMinVMax.SpecForm, 0);
            var specTo = CreateExpressionableParameter<double>(Parameters.VMinVMax.SpecTo, 0);
            var specStep = CreateExpressionableParameter<int>(Parameters.VMinVMax.SpecStep, 0);
            var floatCoef = CreateExpressionableParameter<double>(Parameters.VMinVMax.FloatCoef, 0);
            // An int like the step count, while the float coefficient above is a double.
            var stepAgain = CreateExpressionableParameter<int>(Parameters.VMinVMax.StepAgain, 0);
            var dpsNames = new FlowFunctionParameter<string>(Parameters.VMinVMax.DPSNames);
            var cellDelay = CreateExpressionableParameter<int>("CellDelay", 0);
            return new FlowFunctionParameters(tag, patterName, acTiming, testSuite, specName, specType, specFrom
                , specTo, specStep, floatCoef, stepAgain, dpsNames,cellDelay);
        }

        /// <summary>
        /// Holds a period, the pins to drive and a start flag that defaults to true.
        /// </summary>
        private static FlowFunctionParameters FreeRunning(string tag)
        {
            // Explicit double type with a validator range of 7.5 to 420, both ends included.
            var period = CreateExpressionableParameter<double>("Period", 
                0,7.5,420);
            var pinNames = new FlowFunctionParameter<string>("PinNames");
            var status = new FlowFunctionParameter<bool>("IsStart", true);
            return new FlowFunctionParameters(tag, period, pinNames, status);
        }


        private static FlowFunctionParameters SelfCalibration(string tag)
        {
            // Float bounds 4.9 and 5.1 are only defaults; no validator is attached, so they can be
            // edited freely.
            var min = CreateExpressionableParameter<float>("Min", 4.9F);
            var max = CreateExpressionableParameter<float>("Max", 5.1F);
            return new FlowFunctionParameters(tag, min, max);
        }

        private static FlowFunctionParameters Editing(string tag)
        {
            // The test case starts unset as null.
            var flowFunctionParameter = new FlowFunctionParameter<IxvotorCodeTestCaseInfo>("Test Case", null);
            return new FlowFunctionParameters(tag, flowFunctionParameter);
        }

        private static FlowFunctionParameters DpsRelay(string tag)
        {
            // The relay state defaults to OPEN and the pin group to null.
            var parameter = new FlowFunctionParameter<DpsRelayState>("Dps Status", DpsRelayState.OPEN);
            var parameterPin = new FlowFunctionParameter<DummySignalGroupInfo>("Pin", null);
            return new FlowFunctionParameters(tag, parameter, parameterPin);
        }

        private static FlowFunctionParameters HWCalibration(string tag)
        {
            // The load board status defaults to Reset.
            var parameter = new FlowFunctionParameter<CalibrationLoadBroadStatus>("Load Board Status", CalibrationLoadBroadStatus.Reset);
            return new FlowFunctionParameters(tag, parameter);
        }

        private static FlowFunctionParameters PatternSettingConfig(string tag)
        {
            // Same single Pattern field as StartPattern, built separately so the two sets never
            // share a parameter object.
            var parameter = new FlowFunctionParameter<PatternInfo>("Pattern", null);
            return new FlowFunctionParameters(tag, parameter);
        }

        private static FlowFunctionParameters StartPattern(string tag)
        {
            var parameter = new FlowFunctionParameter<PatternInfo>("Pattern", null);
            return new FlowFunctionParameters(tag, parameter);
        }

        private static FlowFunctionParameters FlowDelay(string tag)
        {
            // Inferred as int with default 0 and no validator, unlike the ranged millisecond
            // Delay.
            var parameter = CreateExpressionableParameter("Flow Delay(us)", 0);
            return new FlowFunctionParameters(tag, parameter);
        }
        /// <summary>
        /// Uses the shared Parameters.Clamp field names; only the mode and current range enum types
        /// differ from DPSClamp.
        /// </summary>
        private static FlowFunctionParameters PPMUClamp(string tag)
        {
            var pin = new FlowFunctionParameter<DummySignalGroupInfo>(Parameters.Clamp.Pin, null);
            var mode = new FlowFunctionParameter<PpmuMode>(Parameters.Clamp.Mode, PpmuMode.FVMV_all);
            var iRange = new FlowFunctionParameter<PpmuIRange>(Parameters.Clamp.IRange, PpmuIRange._5uA);
            var vRange = new FlowFunctionParameter<VRange>(Parameters.Clamp.VRange, VRange.Normal);
            // Clamp limits are kept as strings with an empty default rather than as numbers.
            var min = new FlowFunctionParameter<string>(Parameters.Clamp.ClampL, string.Empty);
            var max = new FlowFunctionParameter<string>(Parameters.Clamp.ClampH, string.Empty);
            return new FlowFunctionParameters(tag, pin, mode, iRange, vRange, min, max);
        }
        /// <summary>
        /// Same field list as PPMUClamp but with DPS mode and current range types.
        /// </summary>
        private static FlowFunctionParameters DPSClamp(string tag)
        {
            var pin = new FlowFunctionParameter<DummySignalGroupInfo>(Parameters.Clamp.Pin, null);
            var mode = new FlowFunctionParameter<DpsMode>(Parameters.Clamp.Mode, DpsMode.FVMV_All);
            var iRange = new FlowFunctionParameter<DpsIRange>(Parameters.Clamp.IRange, DpsIRange._5uA);
            var vRange = new FlowFunctionParameter<VRange>(Parameters.Clamp.VRange, VRange.Normal);
            var min = new FlowFunctionParameter<string>(Parameters.Clamp.ClampL, string.Empty);
            var max = new FlowFunctionParameter<string>(Parameters.Clamp.ClampH, string.Empty);
            return new FlowFunctionParameters(tag, pin, mode, iRange, vRange, min, max);
        }



        private static FlowFunctionParameters SystemCheckPatternStatus(string tag)
        {
            // Built the same way as Delay: int timeout, default 0, validated from 0 to
            // int.MaxValue inclusive.
            var time = CreateExpressionableParameter("Timeout(ms)", 0, 0, int.MaxValue);
            return new FlowFunctionParameters(tag, time);
        }

        private static FlowFunctionParameters PPMUOffset(string tag)
        {
            // Carries a whole PPMU definition object, starting as null; DPSOffset below does the
            // same with a DPS object.
            var parameter = new FlowFunctionParameter<PpmuInfo>("PPMU", null);
            return new FlowFunctionParameters(tag, parameter);
        }
        private static FlowFunctionParameters DPSOffset(string tag)
        {
            var parameter = new FlowFunctionParameter<DpsInfo>("DPS", null);
            return new FlowFunctionParameters(tag, parameter);
        }
        #endregion Default Type

        #region Major Function

        /// <summary>
        /// One generic creator covers every major function whose only parameter is an Action of
        /// type T. With MajorFunction.DPS, T is DpsInfo and the set holds one Action field of that
        /// type.
        /// </summary>
        private static FlowFunctionParameters Major<T>(string tag)
        {
            var parameter = new FlowFunctionParameter<T>("Action");
            return new FlowFunctionParameters(tag, parameter);
        }

        private static FlowFunctionParameters Pattern(string tag)
        {
            // The Action field has the same name as in Major<T>, so a pattern set holds the same
            // Action field plus the four extras below.
            var parameter = new FlowFunctionParameter<PatternInfo>("Action");
            var clearErrorMemory = new FlowFunctionParameter<bool>("ClearErrorMemory", true);
            var clearAllErrorMemory = new FlowFunctionParameter<bool>("ClearAllErrorMemory", false);
            // Default 10 and lower bound 10, both inclusive, so a value under 10 fails validation.
            var clearAllDelay = CreateExpressionableParameter("ClearAllDelay", 10, 10, int.MaxValue);
            var checkBusy = new FlowFunctionParameter<bool>("CheckBusy", true);
            return new FlowFunctionParameters(tag, parameter, clearErrorMemory, clearAllErrorMemory, clearAllDelay, checkBusy);
        }
        #endregion Major Function

        #region Result  Setting

        /// <summary>
        /// Pairs a pattern with a read depth, a pin group, a binning and a clear flag.
        /// </summary>
        private static FlowFunctionParameters ReadErrorMemory(string tag)
        {
            var parameter = new FlowFunctionParameter<PatternInfo>("Pattern", null);
            // Depth is an int from 0 to int.MaxValue inclusive, default 0.
            var depthParameter = CreateExpressionableParameter("Depth", 0, 0, int.MaxValue);
            var pinParameter = new FlowFunctionParameter<DummySignalGroupInfo>("Pin", null);
            var binningParameter = new FlowFunctionParameter<BinningInfo>("Binning", null);
            var isClearMem = new FlowFunctionParameter<bool>("IsClearMem", false);
            return new FlowFunctionParameters(tag, parameter, depthParameter, pinParameter, binningParameter, isClearMem);
        }

        private static FlowFunctionParameters ReadFrequency(string tag)
        {
            // Explicit uint type with an inclusive range from 0 to 268435455.
            var offset = CreateExpressionableParameter<uint>("Frequency Offset", 0, 0, 268435455);
            // The only call that passes minEquals false; every other ranged parameter here keeps
            // the default true for both ends.
            var timeWidth = CreateExpressionableParameter<double>("T", 0, 0, double.MaxValue, minEquals: false);
            // Min and max limits get no validator, so nothing here checks that min is not above
            // max.
            var min = CreateExpressionableParameter<double>("Min", 0);
            var max = CreateExpressionableParameter<double>("Max", 0);
            var pin = new FlowFunctionParameter<DummySignalGroupInfo>("Pin", null);
            var binning = new FlowFunctionParameter<BinningInfo>("Binning", null);
            // The range defaults to MHz.
            var frequencyRange = new FlowFunctionParameter<FrequencyRange>("Range", FrequencyRange.MHz);
            return new FlowFunctionParameters(tag, offset, timeWidth, min, max, pin, binning, frequencyRange);
        }

        /// <summary>
        /// The 0d literals make the force, limits and delay doubles; none of them gets a validator.
        /// </summary>
        private static FlowFunctionParameters PpmuSetting(string tag)
        {
            var pPmuEdgeModeParameter = new FlowFunctionParameter<PpmuMode>("PPMU EdgeMode", PpmuMode.FIMV_all);
            var pPmuForceParameter = CreateExpressionableParameter("PPMU Force", 0d);
            var pPmuRangeParameter = new FlowFunctionParameter<PpmuIRange>("PPMU Range", PpmuIRange._5uA);
            var minParameter = CreateExpressionableParameter("Min", 0d);
            var maxParameter = CreateExpressionableParameter("Max", 0d);
            var edgeParameter = new FlowFunctionParameter<EnableFlag>("EdgeMode", EnableFlag.Enable);
            // Clamp limits are strings defaulting to NA, unlike the empty defaults used by the
            // clamp creators.
            var clampLParameter = new FlowFunctionParameter<string>("ClampL", "NA");
            var clampHParameter = new FlowFunctionParameter<string>("ClampH", "NA");
            var clampParameter = new FlowFunctionParameter<PpmuSettingClampMode>("Clamp EdgeMode", PpmuSettingClampMode.Voltage);
            var pinParameter = new FlowFunctionParameter<DummySignalGroupInfo>("Pin", null);
            var measureParameter = new FlowFunctionParameter<PpmuSettingMeasureMode>("Measure EdgeMode", PpmuSettingMeasureMode.IO_Leakage_5uA);
            var delayParameter = CreateExpressionableParameter("Delay", 0d);
            var binning = new FlowFunctionParameter<BinningInfo>("Binning", null);
            return new FlowFunctionParameters(tag, pPmuEdgeModeParameter, pPmuForceParameter, pPmuRangeParameter, minParameter
                , maxParameter, edgeParameter, clampLParameter, clampHParameter, clampParameter, pinParameter, measureParameter
                , delayParameter, binning);
        }

        /// <summary>
        /// Differs from PpmuSetting by keeping force as a string, dropping the min, max and measure
        /// fields and adding a test mode and an other-pin voltage.
        /// </summary>
        private static FlowFunctionParameters PPMUSettingGeneral(string tag)
        {
            var pPmuEdgeModeParameter = new FlowFunctionParameter<PpmuMode>("PPMU Mode", PpmuMode.FIMV_all);
            var pPmuForceParameter = new FlowFunctionParameter<string>("PPMU Force", "");
            var pPmuRangeParameter = new FlowFunctionParameter<PpmuIRange>("PPMU Range", PpmuIRange._5uA);
            var clampLParameter = new FlowFunctionParameter<string>("ClampL", "NA");
            var clampHParameter = new FlowFunctionParameter<string>("ClampH", "NA");
            var pinParameter = new FlowFunctionParameter<DummySignalGroupInfo>("Pin", null);
            var testModeParameter = new FlowFunctionParameter<TestMode>("TestMode", TestMode.Parallel);
            var otherPinParameter = new FlowFunctionParameter<string>("OtherPinVoltage", "");
            
            // In the constructor call the delay is passed before OtherPinVoltage, even though it
            // is declared after it.
            var delayParameter = CreateExpressionableParameter("Delay", 0d);
            var binning = new FlowFunctionParameter<BinningInfo>("Binning", null);
            return new FlowFunctionParameters(tag, pPmuEdgeModeParameter, pPmuForceParameter, pPmuRangeParameter, clampLParameter
                , clampHParameter, pinParameter, testModeParameter, delayParameter, otherPinParameter , binning);
        }
        
        
        private static FlowFunctionParameters DCMeasure(string tag)
        {
            // A ushort bound converts to int, so T is int and the validator allows 1 to 65535
            // inclusive, default 1.
            var numberOfSamples = CreateExpressionableParameter("NumberOfSamples", 1,1,ushort.MaxValue);
            // Also inferred as int, from 0 to 65535 inclusive, default 0.
            var intervalTimeUs = CreateExpressionableParameter("IntervalTimeUs",0,0,65535);
            var binningParameter = new FlowFunctionParameter<BinningInfo>("Binning", null);
            return new FlowFunctionParameters(tag, numberOfSamples, intervalTimeUs, binningParameter);
        }
        #endregion

        #region Private Function

        /// <summary>
        /// AggressiveInlining is only a hint to the JIT and does not change behaviour.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static FlowFunctionParameter<Expressionable<T>> CreateExpressionableParameter<T>(string field, T defaultValue, T min, T max,
            bool minEquals = true, bool maxEquals = true)
            where T : IConvertible,IEquatable<T>,IComparable<T>
        {
            // Builds the validator once per created parameter from the field name and the bounds,
            // passing the two inclusion flags straight through.
            var validator =
                ValidatorUtils.CreateExpressionableRangeValidator<T>(field, min, max,
                    minEquals,
                    maxEquals);
            // The default is wrapped in a new Expressionable, and the validator travels with the
            // parameter.
            return new FlowFunctionParameter<Expressionable<T>>(field, 
                new Expressionable<T>(defaultValue),validator);
        }


        /// <summary>
        /// Overload without bounds: the same wrapping, but no validator, so callers that need range
        /// checks must use the ranged overload above.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static FlowFunctionParameter<Expressionable<T>> CreateExpressionableParameter<T>(string field, T defaultValue)
            where T : IConvertible, IEquatable<T>, IComparable<T>
        {
            return new FlowFunctionParameter<Expressionable<T>>(field,
                new Expressionable<T>(defaultValue));
        }
        #endregion

        /// <summary>
        /// The tag is the enum value's name, so a DefaultType.Delay set is tagged Delay.
        /// </summary>
        public static FlowFunctionParameters Create(DefaultType type) => _DefaultTypeCreatorMap[type].Invoke(type.ToString());
        /// <summary>
        /// Looks up the major function table the same way and throws KeyNotFoundException for an
        /// unmapped value.
        /// </summary>
        public static FlowFunctionParameters Create(MajorFunction major) => _MajorFunctionCreatorMap[major].Invoke(major.ToString());
        /// <summary>
        /// Same lookup against the result-setting table.
        /// </summary>
        public static FlowFunctionParameters Create(ResultSettingType type) => _ResultSettingCreatorMap[type].Invoke(type.ToString());
    }
}
