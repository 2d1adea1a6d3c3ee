/*
 * Turns a flow node's raw string parameters into typed, named parameters stored on the node.
 * SyncParameters sorts the node into one of three enum families using its Type and Func strings.
 * It asks ParametersFactory for a fresh parameter set for that value, then runs the matching
 * parser from one of three static dictionaries that the static constructor fills once. Each parser
 * reads RawParameters by position, evaluates numeric fields against the catalog's variable map,
 * resolves names to catalog objects or binnings, and writes the results under fixed keys with
 * SetParameter. The lookup helpers either throw or build placeholder objects, depending on a
 * suppress flag that most parsers take from the node's IsMarked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;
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

namespace Ixvotor.Core.Model.Flow
{
    public static class FlowFunctionParametersSynchronizer
    {
        /// <summary>
        /// Parsers for nodes whose Type is "DefaultType", keyed by the value parsed from Func. This
        /// empty instance is replaced by the filled one in InitializeParsers.
        /// </summary>
        private static Dictionary<DefaultType, Action<FlowFunctionNodeInfo, FlowCatalog>> _DefaultTypeParserMap = new Dictionary<DefaultType, Action<FlowFunctionNodeInfo, FlowCatalog>>();

        /// <summary>
        /// Parsers keyed by the MajorFunction value parsed from the node's Type rather than its
        /// Func.
        /// </summary>
        private static Dictionary<MajorFunction, Action<FlowFunctionNodeInfo, FlowCatalog>> _MajorFunctionParserMap = new Dictionary<MajorFunction, Action<FlowFunctionNodeInfo, FlowCatalog>>();

        /// <summary>
        /// Parsers for nodes whose Type is "ResultSetting", keyed by the value parsed from Func.
        /// </summary>
        private static Dictionary<ResultSettingType, Action<FlowFunctionNodeInfo, FlowCatalog>> _ResultSettingParserMap = new Dictionary<ResultSettingType, Action<FlowFunctionNodeInfo, FlowCatalog>>();

        static FlowFunctionParametersSynchronizer()
        {
            // A static constructor runs before any static member is first used, so all three maps
            // are filled before SyncParameters indexes them.
            InitializeParsers();
        }

        /// <summary>
        /// Entry point, called as an extension method on the node. The checks run in a fixed order:
        /// DefaultType, then ResultSetting, then Type itself as a MajorFunction. The first one that
        /// parses wins and returns at once. If a value parses but has no entry in its map, the
        /// dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public static void SyncParameters(this FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            string type = flowFunctionInfo.Type;
            string func = flowFunctionInfo.Func;
            DefaultType defaultType;
            // Both the Type comparison and the enum parse ignore case. For example, Type
            // "defaulttype" with Func "delay" selects the Delay parser. Enum.TryParse also accepts
            // numeric text, which yields the enum value with that number.
            if (StringComparer.OrdinalIgnoreCase.Equals(type, "DefaultType") && Enum.TryParse(func, true, out defaultType))
            {
                // The factory's set is assigned before the parser runs, and the parser then writes
                // its values into the node with SetParameter.
                flowFunctionInfo.Parameters = ParametersFactory.Create(defaultType);
                _DefaultTypeParserMap[defaultType].Invoke(flowFunctionInfo, catalog);

                return;
            }

            ResultSettingType resultSettingType;
            if (StringComparer.OrdinalIgnoreCase.Equals(type, "ResultSetting") && Enum.TryParse(func, true, out resultSettingType))
            {
                flowFunctionInfo.Parameters = ParametersFactory.Create(resultSettingType);
                _ResultSettingParserMap[resultSettingType].Invoke(flowFunctionInfo, catalog);

                return;
            }

            MajorFunction majorFunction;
            // Here the enum comes from Type, and Func is left free to carry the name of the
            // catalog object that Major<T> or Pattern looks up.
            if (Enum.TryParse(type, true, out majorFunction))
            {
                flowFunctionInfo.Parameters = ParametersFactory.Create(majorFunction);
                _MajorFunctionParserMap[majorFunction].Invoke(flowFunctionInfo, catalog);

                return;
            }

            // Reached when Type matches none of the three families, or when Type is "DefaultType"
            // or "ResultSetting" but Func does not parse.
            throw new NotSupportedException($@"Not support function. Type: {type}, Func: {func}");
        }

        /// <summary>
        /// Shared by every function that takes no inputs. It leaves the factory-created parameter
        /// set untouched.
        /// </summary>
        private static void NoParameter(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {

        }

        /// <summary>針對Delay型態的方程式進行初始化</summary>
        private static void Delay(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            // The variable map lets a raw field hold an expression or a variable name instead of
            // only a literal number.
            var dict = catalog.GetVariableMap(true);
            var time = Expressionable.ToInt32(flowFunctionInfo.RawParameters[0], dict);
            flowFunctionInfo.SetParameter("Delay(ms)", time);
        }

        /// <summary>針對DigitalCard Reset型態的方程式進行初始化</summary>
        private static void DigitalCard_Reset(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            // The single raw entry becomes the DigitalCardReset value stored under "EdgeMode".
            var mode = EnumEx.Parse<DigitalCardReset>(flowFunctionInfo.RawParameters[0], true);
            flowFunctionInfo.SetParameter("EdgeMode", mode);
        }

        /// <summary>針對LoadBoard型態的方程式進行初始化</summary>
        private static void LoadBoard(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var rawParameters = flowFunctionInfo.RawParameters;
            // The first raw entry is the relay mode and every later entry is a pin name. For a raw
            // list [m, P1, P2], mode parses m and Pin becomes {P1, P2}. First() throws on an empty
            // list.
            var mode = EnumEx.Parse<UTRelayMode>(rawParameters.First(), true);
            var pins = new List<string>();
            foreach (var rawParameter in rawParameters.Skip(1))
            {
                pins.Add(rawParameter);
            }

            flowFunctionInfo.SetParameter("Relay EdgeMode", mode);
            flowFunctionInfo.SetParameter("Pin", pins.ToArray());
        }

        /// <summary>針對默認型態的方程式進行初始化</summary>
        private static void DefaultDPSForce(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var rawParameters = flowFunctionInfo.RawParameters;
            // Only the first raw entry is read, and it is stored as the plain DPS name string
            // without a catalog lookup.
            var dpsName = rawParameters.First();
            flowFunctionInfo.SetParameter("DefaultDPSForce", dpsName);
        }

        /// <summary>針對SelfCalibration型態的方程式進行初始化</summary>
        private static void SelfCalibration(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var dict = catalog.GetVariableMap(true);
            var rawParameters = flowFunctionInfo.RawParameters;
            // Entry 0 gives Min and entry 1 gives Max, both evaluated as single-precision floats.
            var xMin = Expressionable.ToSingle(rawParameters[0], dict);
            var xMax = Expressionable.ToSingle(rawParameters[1], dict);
            flowFunctionInfo.SetParameter("Min", xMin);
            flowFunctionInfo.SetParameter("Max", xMax);
        }

        private static void Editing(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            // Resolves entry 0 as a test case name, passing IsMarked along as the suppress flag.
            var testcase = catalog.GetTestCaseWithNullCheck(flowFunctionInfo.RawParameters[0], flowFunctionInfo.IsMarked);
            flowFunctionInfo.SetParameter("Test Case", testcase);
        }

        private static void Shmoo(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var dict = catalog.GetVariableMap(true);

            var rawParameters = flowFunctionInfo.RawParameters;
            // In this layout the literal text "NULL" marks an empty field. The helper swaps it for
            // the fallback and returns any other text as it is.
            string mostValue(string value, string fallback)
            {
                return value == "NULL" ? fallback : value;
            }

            // Fixed layout of at least 19 entries: 0–3 are names, 4–9 describe the X axis with its
            // pins at 9, 10 is the X DPS names, 11–16 describe the Y axis with its pins at 16, 17
            // is the Y DPS names, and 18 is the cell delay.
            var funcPatternName = rawParameters[0];
            var funcDCLevelName = rawParameters[1];
            var funcACTimingName = rawParameters[2];
            var funcTestSuiteName = rawParameters[3];

            var funcXSpecName = rawParameters[4];
            var funcXType = EnumEx.Parse<XType>(rawParameters[5], true);
            var funcXSpecFrom = Expressionable.ToDouble(rawParameters[6], dict);
            var funcXSpecTo = Expressionable.ToDouble(rawParameters[7], dict);
            // Step counts are evaluated as integers, while the from and to bounds are evaluated as
            // doubles.
            var funcXSpecStep = Expressionable.ToInt32(rawParameters[8], dict);

            var funcYSpecName = rawParameters[11];
            var funcYSpecType = EnumEx.Parse<YType>(rawParameters[12], true);
            var funcYSpecFrom = Expressionable.ToDouble(rawParameters[13], dict);
            var funcYSpecTo = Expressionable.ToDouble(rawParameters[14], dict);
            var funcYSpecStep = Expressionable.ToInt32(rawParameters[15], dict);

            var funcX_DUT_PinNames = mostValue(rawParameters[9], "");
            var funcY_DUT_PinNames = mostValue(rawParameters[16], "");

            var funcCellDelay = Expressionable.ToInt32(rawParameters[18], dict);

            var dpsNames = string.Empty;

            // Only one DPS name string is kept. Entry 10 is taken first and entry 17 overwrites it
            // when present. So with entries "D1" and "D2" the result is "D2", with "D1" and "NULL"
            // it is "D1", and with both "NULL" it is empty.
            if (rawParameters[10] != "NULL")
            {
                dpsNames = rawParameters[10];
            }

            if (rawParameters[17] != "NULL")
            {
                dpsNames = rawParameters[17];
            }

            flowFunctionInfo.SetParameter("PatternName", funcPatternName);
            flowFunctionInfo.SetParameter("DCLevelName", funcDCLevelName);
            flowFunctionInfo.SetParameter("ACTimingName", funcACTimingName);
            flowFunctionInfo.SetParameter("TestSuiteName", funcTestSuiteName);

            flowFunctionInfo.SetParameter("XSpecName", funcXSpecName);
            flowFunctionInfo.SetParameter("XType", funcXType);
            flowFunctionInfo.SetParameter("XSpecForm", funcXSpecFrom);
            flowFunctionInfo.SetParameter("XSpecTo", funcXSpecTo);
            flowFunctionInfo.SetParameter("XSpecStep", funcXSpecStep);

            flowFunctionInfo.SetParameter("X_DUT_PinNames", funcX_DUT_PinNames);
            flowFunctionInfo.SetParameter("YSpecName", funcYSpecName);
            flowFunctionInfo.SetParameter("YSpecType", funcYSpecType);

            flowFunctionInfo.SetParameter("YSpecForm", funcYSpecFrom);
            flowFunctionInfo.SetParameter("YSpecTo", funcYSpecTo);
            flowFunctionInfo.SetParameter("YSpecStep", funcYSpecStep);

            flowFunctionInfo.SetParameter("Y_DUT_PinNames", funcY_DUT_PinNames);
            flowFunctionInfo.SetParameter("DPSNames", dpsNames);
            flowFunctionInfo.SetParameter("CellDelay", funcCellDelay);
        }

        /// <summary>
        /// Fixed layout of at least 11 entries: pattern, AC timing and test suite names, spec name
        /// and YType, from/to/step, Roff, a single pin, and cell delay.
        /// </summary>
        private static void PinMargin(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var dict = catalog.GetVariableMap(true);
            var rawParameters = flowFunctionInfo.RawParameters;

            var vPatternName = rawParameters[0];
            var vACTimingName = rawParameters[1];
            var vTestSuiteName = rawParameters[2];
            var vSpecName = rawParameters[3];

            var vSpecType = EnumEx.Parse<YType>(rawParameters[4], true);

            var vSpecFrom = Expressionable.ToDouble(rawParameters[5], dict);
            var vSpecTo = Expressionable.ToDouble(rawParameters[6], dict);
            var vSpecStep = Expressionable.ToInt32(rawParameters[7], dict);

            // Roff is evaluated as a double. The pin at entry 9 is stored as raw text, not turned
            // into a signal group.
            var vRoff = Expressionable.ToDouble(rawParameters[8], dict);
            var vPin = rawParameters[9];

            var vCellDelay = Expressionable.ToInt32(rawParameters[10], dict);

            flowFunctionInfo.SetParameter("PatternName", vPatternName);
            flowFunctionInfo.SetParameter("ACTimingName", vACTimingName);
            flowFunctionInfo.SetParameter("TestSuiteName", vTestSuiteName);

            flowFunctionInfo.SetParameter("SpecName", vSpecName);
            flowFunctionInfo.SetParameter("SpecType", vSpecType);

            flowFunctionInfo.SetParameter("SpecForm", vSpecFrom);
            flowFunctionInfo.SetParameter("SpecTo", vSpecTo);
            flowFunctionInfo.SetParameter("SpecStep", vSpecStep);

            flowFunctionInfo.SetParameter("Roff", vRoff);
            flowFunctionInfo.SetParameter("Pin", vPin);

            flowFunctionInfo.SetParameter("CellDelay", vCellDelay);
        }

        /// <summary>
        /// Same leading layout as PinMargin up to the step at entry 7. Then come the float
        /// coefficient, the repeat step count, the DPS names and the cell delay, for at least 12
        /// entries.
        /// </summary>
        private static void VMinVMax(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var dict = catalog.GetVariableMap(true);
            var rawParameters = flowFunctionInfo.RawParameters;
            var patternName = rawParameters[0];
            var acTimingName = rawParameters[1];
            var testSuiteName = rawParameters[2];
            var specName = rawParameters[3];

            var specType = EnumEx.Parse<YType>(rawParameters[4], true);

            var specFrom = Expressionable.ToDouble(rawParameters[5], dict);
            var specTo = Expressionable.ToDouble(rawParameters[6], dict);
            var specStep = Expressionable.ToInt32(rawParameters[7], dict);
            var floatCoef = Expressionable.ToDouble(rawParameters[8], dict);
            var stepAgain = Expressionable.ToInt32(rawParameters[9], dict);
            // Unlike Shmoo, the DPS names are stored as they are, so a "NULL" entry stays as that
            // text.
            var dpsNames = rawParameters[10];
            var cellDelay = Expressionable.ToInt32(rawParameters[11], dict);

            flowFunctionInfo.SetParameter("PatternName", patternName);
            flowFunctionInfo.SetParameter("ACTimingName", acTimingName);
            flowFunctionInfo.SetParameter("TestSuiteName", testSuiteName);

            flowFunctionInfo.SetParameter("SpecName", specName);
            flowFunctionInfo.SetParameter("SpecType", specType);

            flowFunctionInfo.SetParameter("SpecForm", specFrom);
            flowFunctionInfo.SetParameter("SpecTo", specTo);
            flowFunctionInfo.SetParameter("SpecStep", specStep);

            flowFunctionInfo.SetParameter("FloatCoef", floatCoef);
            flowFunctionInfo.SetParameter("StepAgain", stepAgain);
            flowFunctionInfo.SetParameter("DPSNames", dpsNames);
            flowFunctionInfo.SetParameter("CellDelay", cellDelay);
        }

        /// <summary>
        /// Layout: entry 0 is the period, the last entry is the start flag, and everything in
        /// between is a pin name.
        /// </summary>
        private static void FreeRunning(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var dict = catalog.GetVariableMap(true);
            var rawParameters = flowFunctionInfo.RawParameters;
            var period = Expressionable.ToDouble(rawParameters[0], dict);
            var pinNames = string.Empty;

            // Joins the middle entries with commas. For ["10", "P1", "P2", "Start"] the loop
            // visits indexes 1 and 2 and builds "P1,P2,". With only two entries it adds nothing
            // and the pin string stays empty.
            for (int i = 1; i < rawParameters.Count - 1; i++)
            {
                pinNames += rawParameters[i] + ",";
            }

            // The char argument binds to String.TrimEnd rather than this class's string-suffix
            // extension, because instance methods take precedence. It removes every trailing
            // comma, turning "P1,P2," into "P1,P2".
            pinNames = pinNames.TrimEnd(',');

            // The comparison is exact and case-sensitive, so only "Start" sets IsStart and any
            // other text, including "start", gives false.
            var isStart = rawParameters[rawParameters.Count - 1] == "Start";
            flowFunctionInfo.SetParameter("Period", period);
            flowFunctionInfo.SetParameter("PinNames", pinNames);
            flowFunctionInfo.SetParameter("IsStart", isStart);
        }

        private static void DpsRelay(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var rawParameters = flowFunctionInfo.RawParameters;
            var status = EnumEx.Parse<DpsRelayState>(rawParameters[0], true);
            // Every entry after the state becomes part of one signal group built by the catalog
            // from those pin names.
            var pin = catalog.CreateDummySignalGroup(rawParameters.Skip(1));
            flowFunctionInfo.SetParameter("Dps Status", status);
            flowFunctionInfo.SetParameter("Pin", pin);
        }

        private static void HWCalibration(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var status = EnumEx.Parse<CalibrationLoadBroadStatus>(flowFunctionInfo.RawParameters[0], true);
            flowFunctionInfo.SetParameter("Load Board Status", status);
        }

        private static void PatternSettingConfig(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            // The suppress flag is fixed to true, so an unknown pattern name yields a placeholder
            // PatternInfo carrying that name instead of throwing.
            var pattern = catalog.GetByNameWithNullCheck<PatternInfo>(flowFunctionInfo.RawParameters[0], true);
            flowFunctionInfo.SetParameter("Pattern", pattern);
        }

        private static void StartPattern(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var pattern = catalog.GetByNameWithNullCheck<PatternInfo>(flowFunctionInfo.RawParameters[0], true);
            flowFunctionInfo.SetParameter("Pattern", pattern);
        }

        private static void FlowDelay(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var dict = catalog.GetVariableMap(true);
            var time = Expressionable.ToInt32(flowFunctionInfo.RawParameters[0], dict);
            // This key is labelled in microseconds, while the DefaultType Delay parser stores its
            // value under a millisecond key.
            flowFunctionInfo.SetParameter("Flow Delay(us)", time);
        }

        /// <summary>
        /// Shared by the DPS and PPMU clamp functions, which differ only in their mode and
        /// current-range enums. The last five entries are fixed: mode, IRange, VRange, ClampL,
        /// ClampH. Everything before them is a pin name. With 7 entries, the pins are 0–1, mode is
        /// 2, and the clamps are 5 and 6.
        /// </summary>
        private static void Clamp<TMode, IRange>(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog) where TMode : struct where IRange : struct
        {
            var rawParameters = flowFunctionInfo.RawParameters;
            var dummyAllParameterCount = rawParameters.Count;
            var pins = rawParameters.Take(dummyAllParameterCount - 5).ToArray();
            var pin = catalog.CreateDummySignalGroup(pins);
            // With fewer than five entries, Take gets a negative count and returns nothing. The
            // index here is then negative and throws ArgumentOutOfRangeException.
            var mode = EnumEx.Parse<TMode>(rawParameters[dummyAllParameterCount - 5], true);
            var iRange = EnumEx.Parse<IRange>(rawParameters[dummyAllParameterCount - 4], true);
            var vRange = EnumEx.Parse<VRange>(rawParameters[dummyAllParameterCount - 3], true);
            // The clamp limits are kept as raw strings and are not evaluated against the variable
            // map.
            var clampL = rawParameters[dummyAllParameterCount - 2];
            var clampH = rawParameters[dummyAllParameterCount - 1];
            flowFunctionInfo.SetParameter("Pin", pin);
            flowFunctionInfo.SetParameter("Mode", mode);
            flowFunctionInfo.SetParameter("IRange", iRange);
            flowFunctionInfo.SetParameter("VRange", vRange);
            flowFunctionInfo.SetParameter("ClampL", clampL);
            flowFunctionInfo.SetParameter("ClampH", clampH);
        }

        private static void SystemCheckPatternStatus(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var dict = catalog.GetVariableMap(true);
            // The timeout entry may be an expression and is evaluated to an int.
            var timeout = Expressionable.ToInt32(flowFunctionInfo.RawParameters[0], dict);
            flowFunctionInfo.SetParameter("Timeout(ms)", timeout);
        }

        private static void PPMUOffset(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var isMarked = flowFunctionInfo.IsMarked;
            // IsMarked decides whether a missing PPMU entry becomes a placeholder or raises an
            // InvalidOperationException. DPSOffset below follows the same rule for DpsInfo.
            var ppmu = catalog.GetByNameWithNullCheck<PpmuInfo>(flowFunctionInfo.RawParameters[0], isMarked);
            flowFunctionInfo.SetParameter("PPMU", ppmu);
        }

        private static void DPSOffset(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var isMarked = flowFunctionInfo.IsMarked;
            var dps = catalog.GetByNameWithNullCheck<DpsInfo>(flowFunctionInfo.RawParameters[0], isMarked);
            flowFunctionInfo.SetParameter("DPS", dps);
        }

        /// <summary>
        /// Handles the simple major functions: the object name is the node's Func, not a raw
        /// parameter, and the resolved object is stored under "Action". The constraint matches what
        /// GetByNameWithNullCheck needs to build a placeholder.
        /// </summary>
        private static void Major<T>(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog) where T : ICopiable<T>, new()
        {
            var isMarked = flowFunctionInfo.IsMarked;
            var target = catalog.GetByNameWithNullCheck<T>(flowFunctionInfo.Func, isMarked);
            flowFunctionInfo.SetParameter("Action", target);
        }

        /// <summary>
        /// Removes one occurrence of a string suffix, unlike the char-based String.TrimEnd, which
        /// strips repeats. Null or whitespace text is returned unchanged. For example,
        /// "PatternInfo" with "Info" gives "Pattern", while "Pattern" stays as it is.
        /// </summary>
        private static string TrimEnd(this string text, string end)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            if (text.EndsWith(end))
            {
                return text.Substring(0, text.Length - end.Length);
            }
            
            return text;
        }

        /// <summary>
        /// Looks up a catalog object of type T by name. When none is found and suppressException is
        /// true, it returns a new T whose only set member is Name. Otherwise it throws.
        /// </summary>
        private static T GetByNameWithNullCheck<T>(this FlowCatalog catalog, string name, bool suppressException) where T : ICopiable<T>, new()
        {
            var target = catalog.GetByName<T>(name);
            if (target == null)
            {
                if (suppressException)
                {
                    target = new T()
                    {
                        Name = name
                    };
                }
                else
                {
                    // The message is built from a resource format string, using the type name
                    // without its "Info" suffix and the missing name.
                    throw new InvalidOperationException(string.Format(Resource._70108, typeof(T).Name.TrimEnd("Info"), name));
                }
            }

            return target;
        }

        /// <summary>
        /// Resolves a binning by numeric test number. Invalid text throws only when not suppressed.
        /// When suppressed, testNo keeps TryParse's default of 0 and the query still runs. For
        /// example, "abc" on a marked node queries test 0.
        /// </summary>
        private static BinningInfo GetBinningWithNullCheck(this FlowCatalog catalog, string testNoTxt, bool suppressException)
        {
            if (!uint.TryParse(testNoTxt, out var testNo) && !suppressException)
            {
                throw new InvalidOperationException("Invalid TestNo: " + testNoTxt);
            }

            var binning = catalog.BinningQuery.Query(testNo);
            if (binning == null)
            {
                if (suppressException)
                {
                    // The placeholder marks its names as "Undefined" but keeps the parsed or zero
                    // test number.
                    binning = new BinningInfo()
                    {
                        TestName = "Undefined",
                        TestSuite = "Undefined",
                        TestNo = testNo
                    };
                }
                else
                {
                    throw new KeyNotFoundException(string.Format(Resource._70078, testNo));
                }
            }

            return binning;
        }

        /// <summary>
        /// Returns whatever the catalog gives for the test case name.
        /// </summary>
        private static IxvotorCodeTestCaseInfo GetTestCaseWithNullCheck(this FlowCatalog catalog, string name, bool suppressException)
        {
            return catalog.GetIxvotorCodeTestCaseInfoByName(name);
        }

        /// <summary>
        /// Has its own parser instead of Major&lt;PatternInfo&gt; because it also reads four
        /// options. The pattern name comes from Func and a missing pattern always becomes a
        /// placeholder. Convert.ToBoolean accepts "True" or "False" in any case and throws
        /// FormatException on other text.
        /// </summary>
        private static void Pattern(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var dict = catalog.GetVariableMap(true);

            var pattern = catalog.GetByNameWithNullCheck<PatternInfo>(flowFunctionInfo.Func, true);
            var clearErrorMemory = Convert.ToBoolean(flowFunctionInfo.RawParameters[0]);
            var clearAllErrorMemory = Convert.ToBoolean(flowFunctionInfo.RawParameters[1]);
            var clearAllDelay = Expressionable.ToInt32(flowFunctionInfo.RawParameters[2], dict);
            var checkBusy = Convert.ToBoolean(flowFunctionInfo.RawParameters[3]);

            flowFunctionInfo.SetParameter("Action", pattern);
            flowFunctionInfo.SetParameter("ClearErrorMemory", clearErrorMemory);
            flowFunctionInfo.SetParameter("ClearAllErrorMemory", clearAllErrorMemory);
            flowFunctionInfo.SetParameter("ClearAllDelay", clearAllDelay);
            flowFunctionInfo.SetParameter("CheckBusy", checkBusy);
        }

        private static void ReadErrorMemory(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var isMarked = flowFunctionInfo.IsMarked;
            var variables = catalog.GetVariableMap(true);
            var rawParameters = flowFunctionInfo.RawParameters;
            // Layout: pattern, depth, pins, then the test number last. With 5 entries,
            // Skip(2).Take(2) takes entries 2 and 3 as pins and entry 4 is the binning. The
            // pattern is always resolved leniently, while the binning follows IsMarked.
            var pattern = catalog.GetByNameWithNullCheck<PatternInfo>(rawParameters[0], true);
            var depth = Expressionable.ToInt32(rawParameters[1], variables);
            var pins = rawParameters.Skip(2).Take(rawParameters.Count - 2 - 1);
            var pin = catalog.CreateDummySignalGroup(pins);
            var binning = catalog.GetBinningWithNullCheck(rawParameters[rawParameters.Count - 1], isMarked);
            flowFunctionInfo.SetParameter("Pattern", pattern);
            flowFunctionInfo.SetParameter("Depth", depth);
            flowFunctionInfo.SetParameter("Pin", pin);
            flowFunctionInfo.SetParameter("Binning", binning);
        }

        private static void ReadFrequency(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var isMarked = flowFunctionInfo.IsMarked;
            var variables = catalog.GetVariableMap(true);
            var rawParameters = flowFunctionInfo.RawParameters;
            // Layout: four leading values, the pins, then two trailing entries for the binning and
            // the range. With 8 entries the pins are 4–5, the binning is 6 and the range is 7. The
            // frequency offset is evaluated as an unsigned int.
            var frequencyOffset = Expressionable.ToUInt32(rawParameters[0], variables);
            var t = Expressionable.ToDouble(rawParameters[1], variables);
            var min = Expressionable.ToDouble(rawParameters[2], variables);
            var max = Expressionable.ToDouble(rawParameters[3], variables);
            var pins = rawParameters.Skip(4).Take(rawParameters.Count - 4 - 2);
            var pin = catalog.CreateDummySignalGroup(pins);

            var binning = catalog.GetBinningWithNullCheck(rawParameters[rawParameters.Count - 2], isMarked);
            var range = EnumEx.Parse<FrequencyRange>(rawParameters[rawParameters.Count - 1], true);

            flowFunctionInfo.SetParameter("Frequency Offset", frequencyOffset);
            flowFunctionInfo.SetParameter("T", t);
            flowFunctionInfo.SetParameter("Min", min);
            flowFunctionInfo.SetParameter("Max", max);
            flowFunctionInfo.SetParameter("Pin", pin);
            flowFunctionInfo.SetParameter("Binning", binning);
            flowFunctionInfo.SetParameter("Range", range);
        }

        private static void PpmuSetting(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var isMarked = flowFunctionInfo.IsMarked;
            var variables = catalog.GetVariableMap(true);
            var rawParameters = flowFunctionInfo.RawParameters;
            // Nine leading fields, the pins, then three trailing fields for measure mode, delay
            // and binning. With 13 entries the only pin is entry 9, and entries 10, 11 and 12 are
            // the trailing fields. The clamp limits stay raw strings.
            var mode = EnumEx.Parse<PpmuMode>(rawParameters[0], true);
            var force = Expressionable.ToDouble(rawParameters[1], variables);
            var iRange = EnumEx.Parse<PpmuIRange>(rawParameters[2], true);
            var min = Expressionable.ToDouble(rawParameters[3], variables);
            var max = Expressionable.ToDouble(rawParameters[4], variables);
            var edgeMode = EnumEx.Parse<EnableFlag>(rawParameters[5], true);
            var clampL = rawParameters[6];
            var clampH = rawParameters[7];
            var clampEdgeMode = EnumEx.Parse<PpmuSettingClampMode>(rawParameters[8], true);
            var pins = rawParameters.Skip(9).Take(rawParameters.Count - 9 - 3);
            var pin = catalog.CreateDummySignalGroup(pins);

            var measureMode = EnumEx.Parse<PpmuSettingMeasureMode>(rawParameters[rawParameters.Count - 3], true);
            var delay = Expressionable.ToDouble(rawParameters[rawParameters.Count - 2], variables);
            var binning = catalog.GetBinningWithNullCheck(rawParameters[rawParameters.Count - 1], isMarked);

            // The PpmuMode value is stored under the "PPMU EdgeMode" key, and the separate
            // EnableFlag value goes under "EdgeMode".
            flowFunctionInfo.SetParameter("PPMU EdgeMode", mode);
            flowFunctionInfo.SetParameter("PPMU Force", force);
            flowFunctionInfo.SetParameter("PPMU Range", iRange);
            flowFunctionInfo.SetParameter("Min", min);
            flowFunctionInfo.SetParameter("Max", max);
            flowFunctionInfo.SetParameter("EdgeMode", edgeMode);
            flowFunctionInfo.SetParameter("ClampL", clampL);
            flowFunctionInfo.SetParameter("ClampH", clampH);
            flowFunctionInfo.SetParameter("Clamp EdgeMode", clampEdgeMode);
            flowFunctionInfo.SetParameter("Pin", pin);
            flowFunctionInfo.SetParameter("Measure EdgeMode", measureMode);
            flowFunctionInfo.SetParameter("Delay", delay);
            flowFunctionInfo.SetParameter("Binning", binning);
        }

        private static void PPMUSettingGeneral(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var isMarked = flowFunctionInfo.IsMarked;
            var variables = catalog.GetVariableMap(true);
            var rawParameters = flowFunctionInfo.RawParameters;
            var mode = EnumEx.Parse<PpmuMode>(rawParameters[0], true);
            // Here the force value is kept as raw text, whereas PpmuSetting evaluates it to a
            // double.
            var force = rawParameters[1];
            var iRange = EnumEx.Parse<PpmuIRange>(rawParameters[2], true);
            var clampL = rawParameters[3];
            var clampH = rawParameters[4];
            // Five leading fields and four trailing ones. With 11 entries the pins are 5–6, test
            // mode is 7, the other-pin voltage is 8, the delay is 9 and the binning is 10.
            var pins = rawParameters.Skip(5).Take(rawParameters.Count - 5 - 4);
            var pin = catalog.CreateDummySignalGroup(pins);

            var testMode = EnumEx.Parse<TestMode>(rawParameters[rawParameters.Count - 4], true);
            var otherPinVoltage = rawParameters[rawParameters.Count - 3];
            var delay = Expressionable.ToDouble(rawParameters[rawParameters.Count - 2], variables);
            var binning = catalog.GetBinningWithNullCheck(rawParameters[rawParameters.Count - 1], isMarked);

            flowFunctionInfo.SetParameter("PPMU Mode", mode);
            flowFunctionInfo.SetParameter("PPMU Force", force);
            flowFunctionInfo.SetParameter("PPMU Range", iRange);
            flowFunctionInfo.SetParameter("ClampL", clampL);
            flowFunctionInfo.SetParameter("ClampH", clampH);
            flowFunctionInfo.SetParameter("Pin", pin);
            flowFunctionInfo.SetParameter("TestMode", testMode);
            flowFunctionInfo.SetParameter("OtherPinVoltage", otherPinVoltage);
            flowFunctionInfo.SetParameter("Delay", delay);
            flowFunctionInfo.SetParameter("Binning", binning);
        }

        private static void DCMeasure(FlowFunctionNodeInfo flowFunctionInfo, FlowCatalog catalog)
        {
            var isMarked = flowFunctionInfo.IsMarked;
            var variables = catalog.GetVariableMap(true);
            var rawParameters = flowFunctionInfo.RawParameters;
            // Fixed layout of three entries: sample count and interval, both evaluated as ints,
            // then the test number for the binning.
            var numberOfSamples = Expressionable.ToInt32(rawParameters[0], variables);
            var intervalTimeUs = Expressionable.ToInt32(rawParameters[1], variables);
            var binning = catalog.GetBinningWithNullCheck(rawParameters[2], isMarked);

            flowFunctionInfo.SetParameter("NumberOfSamples", numberOfSamples);
            flowFunctionInfo.SetParameter("IntervalTimeUs", intervalTimeUs);
            flowFunctionInfo.SetParameter("Binning", binning);
        }

        /// <summary>
        /// Fills all three parser maps. The guard makes it return once the DefaultType map has
        /// entries, so further calls leave the maps in place. Any enum value left out of a map
        /// makes SyncParameters throw KeyNotFoundException when that value is parsed.
        /// </summary>
        private static void InitializeParsers()
        {
            if (_DefaultTypeParserMap.Any())
            {
                return;
            }

            // Several functions share NoParameter, and the two clamp entries close Clamp over the
            // DPS or PPMU mode and current-range enums.
            _DefaultTypeParserMap = new Dictionary<DefaultType, Action<FlowFunctionNodeInfo, FlowCatalog>>()
            {
                { DefaultType.Delay, Delay },
                { DefaultType.Clear_Error_Memory, NoParameter },
                { DefaultType.CheckBusy, NoParameter },
                { DefaultType.DigitalCard_Reset, DigitalCard_Reset },
                { DefaultType.SystemReset, NoParameter },
                { DefaultType.LoadBoard, LoadBoard },
                { DefaultType.DPSForce, DefaultDPSForce },
                { DefaultType.SelfCalibration, SelfCalibration },
                { DefaultType.Editing, Editing },
                { DefaultType.Shmoo, Shmoo },
                { DefaultType.PinMargin, PinMargin },
                { DefaultType.VMinVMax, VMinVMax },
                { DefaultType.FreeRunning, FreeRunning },
                { DefaultType.ATE_Pattern_Debug, NoParameter },
                { DefaultType.DpsRelay, DpsRelay },
                { DefaultType.HWCalibration, HWCalibration },
                { DefaultType.PatternSettingConfig, PatternSettingConfig },
                { DefaultType.StartPattern, StartPattern },
                { DefaultType.FlowDelay, FlowDelay },
                { DefaultType.DebugTool, NoParameter },
                { DefaultType.DPSClamp, Clamp<DpsMode, DpsIRange> },
                { DefaultType.PPMUClamp, Clamp<PpmuMode, PpmuIRange> },
                { DefaultType.SystemCheckPatternStatus, SystemCheckPatternStatus },
                { DefaultType.ClearAllError, NoParameter },
                { DefaultType.PPMUOffset, PPMUOffset },
                { DefaultType.DPSOffset, DPSOffset }
            };

            // Every entry but Pattern resolves the object named by Func and stores it as "Action".
            // Pattern also reads its four raw options.
            _MajorFunctionParserMap = new Dictionary<MajorFunction, Action<FlowFunctionNodeInfo, FlowCatalog>>()
            {
                { MajorFunction.PPMU, Major<PpmuInfo> },
                { MajorFunction.DPS, Major<DpsInfo> },
                { MajorFunction.ACTiming, Major<ACTimingInfo> },
                { MajorFunction.DCLevel, Major<DCLevelInfo> },
                { MajorFunction.Pattern, Pattern },
                { MajorFunction.Relay, Major<RelayInfo> }
            };

            // These parsers all end with, or include, a binning looked up through
            // GetBinningWithNullCheck using the node's IsMarked flag.
            _ResultSettingParserMap = new Dictionary<ResultSettingType, Action<FlowFunctionNodeInfo, FlowCatalog>>()
            {
                { ResultSettingType.ReadErrorMemory, ReadErrorMemory },
                { ResultSettingType.ReadFrequency, ReadFrequency },
                { ResultSettingType.PpmuSetting, PpmuSetting },
                { ResultSettingType.PpmuSettingGeneral, PPMUSettingGeneral },
                { ResultSettingType.DCMeasure, DCMeasure }
            };
        }
    }
}
