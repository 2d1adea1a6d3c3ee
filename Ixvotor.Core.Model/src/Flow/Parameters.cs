/*
 * Collects string keys as const fields, grouped into nested static classes. One or more Parameters
 * attributes pair each key with the type of value it takes, for example BinningInfo, an enum such
 * as PpmuMode, or Expressionable<Double>. No member holds state or runs code; the pairing exists
 * only as attribute metadata, which callers can read back through reflection. Because the keys are
 * const, each key's text is copied into every compiled caller, so a changed string reaches other
 * assemblies only after they are rebuilt. Many texts, such as "Pin", "Binning" and "CellDelay",
 * recur in several groups, sometimes paired with different types.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.LoadBoard;
using Ixvotor.Core.Model.Measure;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Shmoo;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Model.Flow
{
    public static class Parameters
    {
        /// <summary>
        /// Binning's text and its BinningInfo type are reused unchanged by DCMeasure,
        /// PPMUSettingGeneral, PpmuSetting, ReadErrorMemory, ReadFrequency and TriggerRead, so all
        /// of these share one key string.
        /// </summary>
        [Parameters(typeof(BinningInfo))]
        public const string Binning = "Binning";
        /// <summary>
        /// The text "Pin" is paired with DummySignalGroupInfo here and in most groups, but with
        /// List&lt;Int32&gt; in LoadBoard and String in PinMargin. The expected value type
        /// therefore depends on which group's constant is used, not on the text.
        /// </summary>
        [Parameters(typeof(DummySignalGroupInfo))]
        public const string Pin = "Pin";
        public static class Clamp {
            [Parameters(typeof(DummySignalGroupInfo))]
            public const string Pin = "Pin";
            /// <summary>
            /// Mode and IRange below each carry two Parameters attributes, one PPMU-named type and
            /// one DPS-named type. Repeating an attribute on one field compiles only because the
            /// attribute permits multiple uses, and the metadata alone does not say which of the
            /// two types applies in a given case.
            /// </summary>
            [Parameters(typeof(PpmuMode))]
            [Parameters(typeof(DpsMode))]
            public const string Mode= "Mode";
            [Parameters(typeof(PpmuIRange))]
            [Parameters(typeof(DpsIRange))]
            public const string IRange = "IRange";
            [Parameters(typeof(VRange))]
            public const string VRange = "VRange";
            /// <summary>
            /// ClampH and ClampL are plain strings rather than Expressionable values, so any text,
            /// DEFAULT_CLAMP's included, fits them without conversion.
            /// </summary>
            [Parameters(typeof(string))]
            public const string ClampH = "ClampH";
            [Parameters(typeof(string))]
            public const string ClampL = "ClampL";
            /// <summary>
            /// Unlike every other constant in Clamp, this one carries no Parameters attribute, so
            /// code that reflects over Parameters attributes will not list it beside the keys.
            /// </summary>
            public const string DEFAULT_CLAMP = "NA";
        }
        public static class DCMeasure
        {
            [Parameters(typeof(Expressionable<Int32>))]
            public const String NumberOfSamples = "NumberOfSamples";
            [Parameters(typeof(Expressionable<Int32>))]
            public const String IntervalTimeUs = "IntervalTimeUs";
            [Parameters(typeof(BinningInfo))]
            public const string Binning = "Binning";
            /// <summary>
            /// Obsolete is given here without a message, so each reference compiles with a bare
            /// warning. This constant also lacks a Parameters attribute, unlike the other members
            /// of DCMeasure.
            /// </summary>
            [Obsolete]
            public const String Action = "DC Measure";
        }
        public static class DefaultDPSForce
        {
            /// <summary>
            /// The attribute names the enclosing class DefaultDPSForce itself rather than a value
            /// type; DigitalCardReset.Mode is declared the same way.
            /// </summary>
            [Parameters(typeof(Parameters.DefaultDPSForce))]
            public const string DPSForceName = "DefaultDPSForce";
        }
        public static class Delay {
            /// <summary>
            /// The constant name Timeout maps to the key text "Delay(ms)", which is the same text
            /// as TiggerSetting.Delay; the (ms) unit marker exists only in the string.
            /// </summary>
            [Parameters(typeof(Expressionable<Int32>))]
            public const string Timeout = "Delay(ms)";
        }
        public static class DigitalCardReset {
            /// <summary>
            /// PpmuSetting.Enable also uses the key text "EdgeMode" but pairs it with EnableFlag,
            /// so this text alone does not fix the value type.
            /// </summary>
            [Parameters(typeof(Parameters.DigitalCardReset))]
            public const string Mode = "EdgeMode";
        }
        public static class DpsOffset {
            [Parameters(typeof(DpsInfo))]
            public const String DPS = "DPS";
        }
        public static class DpsRelay {
            [Parameters(typeof(DpsRelayState))]
            public const string State = "Dps Status";
            [Parameters(typeof(DummySignalGroupInfo))]
            public const string Pin = "Pin";
        }
        public static class Editing {
            [Parameters(typeof(IxvotorCodeTestCaseInfo))]
            public const string TestCase = "Test Case";
        }
        public static class FlowDelay {
            /// <summary>
            /// This key text names a (us) unit, while Delay.Timeout's text names (ms). Both take
            /// Expressionable&lt;Int32&gt;, so the unit is carried by neither type.
            /// </summary>
            [Parameters(typeof(Expressionable<Int32>))]
            public const string Delay = "Flow Delay(us)";
        }
        /// <summary>
        /// Holds two parallel key sets, one prefixed X and one prefixed Y: a spec name, an axis
        /// type, Form and To bounds as Expressionable&lt;Double&gt;, a Step as
        /// Expressionable&lt;Int32&gt;, and pin names as one string. The PatternName, ACTimingName,
        /// TestSuiteName and CellDelay texts also appear in PinMargin and VMinVMax.
        /// </summary>
        public static class FlowShmoo {
            [Parameters(typeof(String))]
            public const string PatternName = "PatternName";
            [Parameters(typeof(String))]
            public const string DCLevelName = "DCLevelName";
            [Parameters(typeof(String))]
            public const string ACTimingName = "ACTimingName";
            [Parameters(typeof(String))]
            public const string TestSuiteName = "TestSuiteName";
            [Parameters(typeof(String))]
            public const string XSpecName = "XSpecName";
            [Parameters(typeof(XType))]
            public const string XType = "XType";
            [Parameters(typeof(Expressionable<Double>))]
            public const string XSpecForm = "XSpecForm";
            [Parameters(typeof(Expressionable<Double>))]
            public const string XSpecTo = "XSpecTo";
            [Parameters(typeof(Expressionable<Int32>))]
            public const string XSpecStep = "XSpecStep";
            [Parameters(typeof(String))]
            public const string X_DUT_PinNames = "X_DUT_PinNames";
            [Parameters(typeof(String))]
            public const string YSpecName = "YSpecName";
            /// <summary>
            /// The constant YType maps to the key text "YSpecType", while XType maps to "XType", so
            /// the X and Y key texts are not mirror images of each other and must be matched
            /// exactly as written.
            /// </summary>
            [Parameters(typeof(YType))]
            public const string YType = "YSpecType";
            [Parameters(typeof(Expressionable<Double>))]
            public const string YSpecForm = "YSpecForm";
            [Parameters(typeof(Expressionable<Double>))]
            public const string YSpecTo = "YSpecTo";
            [Parameters(typeof(Expressionable<Int32>))]
            public const string YSpecStep = "YSpecStep";
            [Parameters(typeof(String))]
            public const string Y_DUT_PinNames = "Y_DUT_PinNames";
            [Parameters(typeof(String))]
            public const string DPSNames = "DPSNames";
            [Parameters(typeof(Expressionable<Int32>))]
            public const string CellDelay = "CellDelay";
        }
        public static class FreeRunning
        {
            [Parameters(typeof(Expressionable<Double>))]
            public const string Period = "Period";
            [Parameters(typeof(string))]
            public const string PinNames = "PinNames";
            [Parameters(typeof(Boolean))]
            public const string IsStart = "IsStart";
        }
        public static class HWCalibration
        {
            [Parameters(typeof(CalibrationLoadBroadStatus))]
            public const string Status = "Load Board Status";
        }
        public static class LoadBoard
        {
            [Parameters(typeof(List<Int32>))]
            public const string Pin = "Pin";
            /// <summary>
            /// The constant Mode maps to the key text "Relay EdgeMode" and takes UTRelayMode, whose
            /// four names resolve to only two values.
            /// </summary>
            [Parameters(typeof(UTRelayMode))]
            public const string Mode = "Relay EdgeMode";
        }
        public static class MajorFunction
        {
            /// <summary>
            /// A single Action key is paired with five types, so code that reads this field's
            /// attributes gets all five back and must pick among them itself.
            /// </summary>
            [Parameters(typeof(PpmuInfo))]
            [Parameters(typeof(DpsInfo))]
            [Parameters(typeof(ACTimingInfo))]
            [Parameters(typeof(DCLevelInfo))]
            [Parameters(typeof(RelayInfo))]
            public const string Action = "Action";
        }
        public static class PPMUSettingGeneral
        {
            /// <summary>
            /// The mode key text here is "PPMU Mode", while PpmuSetting and TriggerRead use "PPMU
            /// EdgeMode" with the same PpmuMode type. The two texts are therefore distinct keys
            /// even though they share a type.
            /// </summary>
            [Parameters(typeof(PpmuMode))]
            public const string PpmuMode = "PPMU Mode";
            /// <summary>
            /// Force and PpmuRange reuse the exact texts and types of the matching keys in
            /// PpmuSetting.
            /// </summary>
            [Parameters(typeof(Expressionable<Double>))]
            public const string Force = "PPMU Force";
            [Parameters(typeof(PpmuIRange))]
            public const string PpmuRange = "PPMU Range";
            [Parameters(typeof(VRange))]
            public const string VRange = "VRange";
            [Parameters(typeof(String))]
            public const string ClampL = "ClampL";
            [Parameters(typeof(String))]
            public const string ClampH = "ClampH";
            [Parameters(typeof(DummySignalGroupInfo))]
            public const string Pin = "Pin";
            [Parameters(typeof(TestMode))]
            public const string TestMode = "TestMode";
            [Parameters(typeof(Expressionable<Double>))]
            public const string OtherPinVoltage = "OtherPinVoltage";
            [Parameters(typeof(Expressionable<Double>))]
            public const string Delay = "Delay";
            [Parameters(typeof(BinningInfo))]
            public const string Binning = "Binning";
        }
        public static class PatternFunction
        {
            [Parameters(typeof(Boolean))]
            public const string CheckBusy = "CheckBusy";
            [Parameters(typeof(Boolean))]
            public const string ClearErrorMemory = "ClearErrorMemory";
            /// <summary>
            /// ClearAllDelay takes a plain Int32, unlike every other delay key in Parameters, which
            /// takes Expressionable&lt;Int32&gt; or Expressionable&lt;Double&gt;.
            /// </summary>
            [Parameters(typeof(Int32))]
            public const string ClearAllDelay = "ClearAllDelay";
            [Parameters(typeof(Boolean))]
            public const string ClearAllErrorMemory = "ClearAllErrorMemory";
        }
        /// <summary>
        /// Obsolete on the class makes any reference to the class or to its Pattern constant
        /// produce a warning; StartPattern.Pattern has the same text and String type.
        /// </summary>
        [Obsolete]
        public static class PatternSettingConfig
        {
            [Parameters(typeof(String))]
            public const string Pattern = "Pattern";
        }
        public static class PinMargin
        {
            [Parameters(typeof(String))]
            public const string PatternName = "PatternName";
            [Parameters(typeof(String))]
            public const string ACTimingName = "ACTimingName";
            [Parameters(typeof(String))]
            public const string TestSuiteName = "TestSuiteName";
            [Parameters(typeof(String))]
            public const string SpecName = "SpecName";
            [Parameters(typeof(YType))]
            public const string SpecType = "SpecType";
            [Parameters(typeof(Expressionable<Double>))]
            public const string SpecForm = "SpecForm";
            [Parameters(typeof(Expressionable<Double>))]
            public const string SpecTo = "SpecTo";
            [Parameters(typeof(Expressionable<Int32>))]
            public const string SpecStep = "SpecStep";
            [Parameters(typeof(Expressionable<Double>))]
            public const string Roff = "Roff";
            /// <summary>
            /// The constant PinNames maps to the key text "Pin", unlike FreeRunning.PinNames, whose
            /// text is "PinNames"; both take a String.
            /// </summary>
            [Parameters(typeof(String))]
            public const string PinNames = "Pin";
            [Parameters(typeof(Expressionable<Int32>))]
            public const string CellDelay = "CellDelay";
        }
        public static class PpmuOffset
        {
            [Parameters(typeof(PpmuInfo))]
            public const string PPMU = "PPMU";
        }
        public static class PpmuSetting
        {
            /// <summary>
            /// Same constant name, text and type as TriggerRead.PppmuMode.
            /// </summary>
            [Parameters(typeof(PpmuMode))]
            public const string PppmuMode = "PPMU EdgeMode";
            [Parameters(typeof(Expressionable<Double>))]
            public const string Force = "PPMU Force";
            [Parameters(typeof(PpmuIRange))]
            public const string PpmuRange = "PPMU Range";
            /// <summary>
            /// The obsolete Min and Max still carry their Parameters attributes, so the type
            /// pairing survives in the metadata while every reference compiles with the stated
            /// warning.
            /// </summary>
            [Obsolete("Use Binning.LowLimit instead")]
            [Parameters(typeof(Expressionable<Double>))]
            public const string Min = "Min";
            [Obsolete("Use Binning.HighLimit instead")]
            [Parameters(typeof(Expressionable<Double>))]
            public const string Max = "Max";
            [Parameters(typeof(EnableFlag))]
            public const string Enable = "EdgeMode";
            [Parameters(typeof(String))]
            public const string ClampL = "ClampL";
            [Parameters(typeof(String))]
            public const string ClampH = "ClampH";
            [Parameters(typeof(PpmuSettingClampMode))]
            public const string ClampMode = "Clamp EdgeMode";
            [Parameters(typeof(DummySignalGroupInfo))]
            public const string Pin = "Pin";
            [Parameters(typeof(PpmuSettingMeasureMode))]
            public const string MeasureMode = "Measure EdgeMode";
            [Parameters(typeof(Expressionable<Double>))]
            public const string Delay = "Delay";
            [Parameters(typeof(BinningInfo))]
            public const string Binning = "Binning";
        }
        public static class ReadErrorMemory
        {
            /// <summary>
            /// The text "Pattern" is paired with PatternInfo here but with String in StartPattern,
            /// so here too the type depends on the group.
            /// </summary>
            [Parameters(typeof(PatternInfo))]
            public const string Pattern = "Pattern";
            [Parameters(typeof(Expressionable<Int32>))]
            public const string Depth = "Depth";
            [Parameters(typeof(DummySignalGroupInfo))]
            public const string Pin = "Pin";
            [Parameters(typeof(BinningInfo))]
            public const string Binning = "Binning";
            [Parameters(typeof(Boolean))]
            public const string IsClearMem = "IsClearMem";
        }
        public static class ReadFrequency
        {
            /// <summary>
            /// The Description text gives the range [0, 268435455]. The UInt32 type already rules
            /// out negative values, but nothing in this declaration enforces the upper bound, which
            /// lies below UInt32.MaxValue.
            /// </summary>
            [Parameters(typeof(Expressionable<UInt32>), Description = "[0, 268435455]")]
            public const string Offset = "Frequency Offset";
            [Parameters(typeof(Expressionable<Double>), Description = "[0, ~]")]
            public const string T = "T";
            [Obsolete("Use Binning.LowLimit instead")]
            [Parameters(typeof(Expressionable<Double>))]
            public const string Min = "Min";
            [Obsolete("Use Binning.HighLimit instead")]
            [Parameters(typeof(Expressionable<Double>))]
            public const string Max = "Max";
            [Parameters(typeof(DummySignalGroupInfo))]
            public const string Pin = "Pin";
            [Parameters(typeof(BinningInfo))]
            public const string Binning = "Binning";
            /// <summary>
            /// Takes FrequencyRange, where Default, Normal, Range0, Range200KHzTo2GHz and
            /// Range_6000MHZ all alias Hz and so are one value.
            /// </summary>
            [Parameters(typeof(FrequencyRange))]
            public const string Range = "Range";
        }
        public static class SelfCalibration
        {
            /// <summary>
            /// These Min and Max are Expressionable&lt;Single&gt; and not obsolete, unlike the
            /// Double-typed, obsolete Min and Max in PpmuSetting and ReadFrequency, even though all
            /// of them share the texts "Min" and "Max".
            /// </summary>
            [Parameters(typeof(Expressionable<Single>))]
            public const string Min = "Min";
            [Parameters(typeof(Expressionable<Single>))]
            public const string Max = "Max";
        }
        public static class StartPattern
        {
            [Parameters(typeof(String))]
            public const string Pattern = "Pattern";
        }
        public static class SystemCheckPatternStatus {
            /// <summary>
            /// As in Delay.Timeout, the (ms) unit marker exists only in the key text.
            /// </summary>
            [Parameters(typeof(Expressionable<Int32>))]
            public const string Timeout = "Timeout(ms)";
        }
        public static class TiggerSetting
        {
            [Parameters(typeof(DummySignalGroupInfo))]
            public const string Pin = "Pin";
            [Parameters(typeof(Expressionable<Int32>))]
            public const string AverageCount = "Average Count";
            [Parameters(typeof(Expressionable<Int32>))]
            public const string Delay = "Delay(ms)";
        }
        /// <summary>
        /// Reuses PpmuSetting's mode and range keys with identical texts and types, plus the shared
        /// Binning key; it declares no force, pin or delay key.
        /// </summary>
        public static class TriggerRead
        {
            [Parameters(typeof(PpmuMode))]
            public const string PppmuMode = "PPMU EdgeMode";
            [Parameters(typeof(PpmuIRange))]
            public const string PpmuRange = "PPMU Range";
            [Parameters(typeof(BinningInfo))]
            public const string Binning = "Binning";
        }
        /// <summary>
        /// Shares PinMargin's first eight keys and CellDelay with identical texts and types, and
        /// replaces Roff and the pin key with FloatCoef, StepAgain and DPSNames.
        /// </summary>
        public static class VMinVMax
        {
            [Parameters(typeof(String))]
            public const string PatternName = "PatternName";
            [Parameters(typeof(String))]
            public const string ACTimingName = "ACTimingName";
            [Parameters(typeof(String))]
            public const string TestSuiteName = "TestSuiteName";
            [Parameters(typeof(String))]
            public const string SpecName = "SpecName";
            [Parameters(typeof(YType))]
            public const string SpecType = "SpecType";
            [Parameters(typeof(Expressionable<Double>))]
            public const string SpecForm = "SpecForm";
            [Parameters(typeof(Expressionable<Double>))]
            public const string SpecTo = "SpecTo";
            [Parameters(typeof(Expressionable<Int32>))]
            public const string SpecStep = "SpecStep";
            [Parameters(typeof(Expressionable<Double>))]
            public const string FloatCoef = "FloatCoef";
            [Parameters(typeof(Expressionable<Int32>))]
            public const string StepAgain = "StepAgain";
            [Parameters(typeof(String))]
            public const string DPSNames = "DPSNames";
            [Parameters(typeof(Expressionable<Int32>))]
            public const string CellDelay = "CellDelay";
        }
    }
}
