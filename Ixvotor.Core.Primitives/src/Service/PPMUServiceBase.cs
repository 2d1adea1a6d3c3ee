/*
 * Runs per-pin parametric measurements on one tester slot and sets their forced levels and clamps.
 * Pin names become commands through the command factory and go out through the context's
 * communicator. Raw readings come back and are converted to voltages or currents with per-channel
 * init data and offset tables, then handed to the context's judger. Every full Measure follows the
 * same order: reset the judger's measured pins, call StartSlotResourceMultiples(), resolve
 * channels, run the send/parse/calculate/judge delegate inside
 * StartSlotResourceMultiples(channels, judge, ...), and return all sites from the channel map.
 * Clamp and test-number overloads only prepare clamps or binning before handing off to these.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Gramar;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Primitives.Management;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Primitives.Utils;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Primitives.Service.Ppmu;
using Ixvotor.Core.Primitives.Service.Extension;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Core.Primitives.Service
{
    /// <summary>
    /// Subclasses supply the three abstract Measure/Force_N_Measure methods; every other overload
    /// here either delegates to them or to the shared pipeline built on CalcValueByPpmuStatusInfo.
    /// </summary>
    public abstract class PPMUServiceBase : DCServiceBase, IPPMU, IService<IPpmuCommandFactory, IPpmuHardware>
    {
        /// <summary>
        /// default Step count
        /// default 1
        /// </summary>
        private const int DEFAULT_STEP_COUNT = 1;

        /// <summary>
        /// default Step value
        /// default 0
        /// </summary>
        private const int DEFAULT_STEP_VALUE = 0;

        /// <summary>
        /// default Step delay
        /// default 384*5=1920us
        /// </summary>
        private const int DEFAULT_STEP_DELAY = 1920;

        #region IPPMU Member

        /// <summary>
        /// Set once in the constructor; every command this class sends is built by this factory.
        /// </summary>
        public IPpmuCommandFactory CommandFactory { get; }

        /// <summary>
        /// Not stored separately: always read through the factory, so it is the same hardware the
        /// commands are built for.
        /// </summary>
        public IPpmuHardware Hardware { get => CommandFactory.Hardware; }

        public ITrigger Trigger { get; }

        public IAnalog Analog { get; }

        /// <summary>
        /// Ppmu Measure Abstract Method
        /// </summary>
        public abstract List<SiteInfo> Measure(string[] pinNames, bool judge, BinningInfo binning, int numberOfSamples = 1, double intervalTimeUs = 0d);

        /// <summary>
        /// Ppmu Measure Abstract Method
        /// </summary>
        public abstract List<SiteInfo> Force_N_Measure
            (string[] pinNames, bool judge, PpmuMode mode, PpmuIRange iRange, VRange vRange,
            double force, double delayUs, BinningInfo binning);

        /// <summary>
        /// Ppmu Measure Abstract Method
        /// </summary>
        public abstract List<SiteInfo> Measure(string[] pinNames, bool judge, PpmuMode mode, double force, PpmuIRange iRange,
            VRange vRange, string clampL, string clampH, TestMode testMode, double delayUs, double otherPinVoltage, BinningInfo binning);

        #endregion

        /// <summary>
        /// The base class gets the factory's context, so Context here and the context the factory
        /// builds commands for are the same object; Trigger and Analog are built on the same
        /// factory.
        /// </summary>
        public PPMUServiceBase(IPpmuCommandFactory commandFactory) : base(commandFactory.Context)
        {
            CommandFactory = commandFactory;
            Trigger = new PpmuTrigger(commandFactory);
            Analog = new PpmuAnalog(commandFactory);
        }

        /// <summary>
        /// The literals equal the values of DEFAULT_STEP_COUNT, DEFAULT_STEP_DELAY and
        /// DEFAULT_STEP_VALUE, and the batch gets this service as its owner.
        /// </summary>
        public IPPMUBatch CreateBatch()
        {
            // Here is the PPMU Delay data
            return new PpmuBatch(this, 1, 1920, 0);
        }

        [Obsolete]
        public virtual void Force
            (string[] pinNames, double startValue, PpmuMode mode, PpmuIRange iRange, VRange vRange, string clamp,
             double stepCount = DEFAULT_STEP_COUNT, double stepDelay = DEFAULT_STEP_DELAY, double stepValue = DEFAULT_STEP_VALUE)
        {
            // stepCount and stepDelay are doubles but are truncated by the int casts, so 2.9 steps
            // become 2 and a 1920.7 delay becomes 1920.
            var cmds = CommandFactory.GetForceCmdsByPinName(pinNames, mode, startValue, iRange, vRange, false,
                (int)stepCount, (int)stepDelay, stepValue);

            Context.Communicator.Send(cmds);
        }

        public virtual void Force
            (string[] pinNames, double startValue, PpmuMode mode, PpmuIRange iRange, VRange vRange,
             double stepCount = DEFAULT_STEP_COUNT, double stepDelay = DEFAULT_STEP_DELAY, double stepValue = DEFAULT_STEP_VALUE)
        {
            // The bool argument is passed as false, and the step values are truncated to int
            // exactly as in the obsolete overload.
            var cmds = CommandFactory.GetForceCmdsByPinName(pinNames, mode, startValue, iRange, vRange, false,
                (int)stepCount, (int)stepDelay, stepValue);

            Context.Communicator.Send(cmds);
        }
        /// <summary>
        /// Clamps are sent before the force commands, so the pins are already limited when the new
        /// level is applied.
        /// </summary>
        public virtual void Force
            (string[] pinNames, double startValue, PpmuMode mode, PpmuIRange iRange, VRange vRange,
             string clampH, string clampL,
             double stepCount = DEFAULT_STEP_COUNT, double stepDelay = DEFAULT_STEP_DELAY, double stepValue = DEFAULT_STEP_VALUE)
        {
            // Set clamp
            SetClamp(pinNames, mode, iRange, vRange, clampH, clampL);
            //void Force
            Force(pinNames, startValue, mode, iRange, vRange, stepCount, stepDelay, stepValue);
        }

        /// <summary>
        /// Builds and sends the clamp commands in one call; the factory receives clampH before
        /// clampL.
        /// </summary>
        public virtual void SetClamp(string[] pinNames, PpmuMode mode, PpmuIRange range, VRange vRange, string clampH, string clampL)
        {
            var cmds = CommandFactory.GetPPMUClampCmd(pinNames, mode, range, vRange, clampH, clampL);
            Context.Communicator.Send(cmds);
        }

        /// <summary>
        /// Sends a fixed temperature-read command, parses the reply into one value per sensor and
        /// logs them; the log text is built inside a delegate so the formatting is left to the
        /// logger.
        /// </summary>
        public virtual double[] ReadTemperature()
        {
            var cmds = Ixvotor.Core.Hardware.DefaultCmd.ReadPpmuTemperature;
            var response = Context.Communicator.Send(cmds);
            var temps = TemperatureUtils.GetTemperature(response);
            Context.Log.LogRawText(() =>
            {
                return TemperatureUtils.GetPPMUTemperatureString(temps);
            });
            return temps;
        }

        /// <summary>
        /// Looks the entry up by name in the flow catalog and returns its Clone() result instead of
        /// the catalog's instance; an unknown name throws KeyNotFoundException naming the PPMU.
        /// </summary>
        public PpmuInfo Clone(string name)
        {
            // Must get by name for initial data will be assignment.
            var ppmuInfo = Context.FlowCatalog.GetByName<PpmuInfo>(name);
            if (ppmuInfo == null)
                throw new KeyNotFoundException("Cannot find PPMU: [" + name + "]");
            return ppmuInfo.Clone();
        }

        #region IPPMU Implementation Member

        /// <summary>
        /// Resolves the binning for the test number first, so a test number with no binning reaches
        /// the judge with whatever the bin handler returns.
        /// </summary>
        public virtual List<SiteInfo> Measure(string[] pinNames, bool judge, PpmuMode mode, double force,
            PpmuIRange iRange, VRange vRange, PpmuSettingMeasureMode measureMode, double delayUs, uint testNo)
        {
            var binning = Context.BinHandler.GetBinningByTestNo(testNo);
            return Measure(pinNames, judge, mode, force, iRange, vRange, measureMode, delayUs, binning);
        }


        /// <summary>
        /// Full measure path that picks the command set from measureMode: pin-to-pin uses channel
        /// numbers, every other mode uses pin names.
        /// </summary>
        public virtual List<SiteInfo> Measure(string[] pinNames, bool judge, PpmuMode mode, double force,
            PpmuIRange iRange, VRange vRange, PpmuSettingMeasureMode measureMode, double delay, BinningInfo binning)
        {
            // Reset before any command is sent, so results from an earlier measure do not mix into
            // this one.
            Context.Judger.InitMeasurePin();
            // Recored start
            StartSlotResourceMultiples();

            // Channels are resolved as IO channels; the returned sequence is reused for commands,
            // result updates and judging below.
            IEnumerable<IOChannelInfo> channelInfos = GetChannelInfoByNames<IOChannelInfo>(pinNames);

            // With StopOnFail on, pin-to-pin measuring skips channels whose site's LastSiteState
            // is false; other modes still measure every named pin.
            var stopOnFail = Context.FlowConfiguration.StopOnFail;
            // Remove failed site.
            if (measureMode == PpmuSettingMeasureMode.MIMV_PinToPin && stopOnFail)
                channelInfos = channelInfos.OfType<IOChannelInfo>().Where((t) => t.SiteInfo.LastSiteState != false);

            // The delegate holds the whole exchange, so commands, parsing and judging all run
            // inside the slot resource scope opened here.
            StartSlotResourceMultiples(channelInfos, judge, () =>
            {
                byte[] response = new byte[0];
                // Calculation always uses VRANGE_7_5V whatever vRange was passed, so the
                // isHighVRange branch in CalcValueByPpmuStatusInfo is not taken from this path.
                PPMUStatusInfo ppmuStatusInfo = new PPMUStatusInfo
                {
                    PpmuMode = measureMode.GetMeasureMode(),
                    PpmuRange = iRange,
                    VRange = VRange.VRANGE_7_5V,
                    Force = force
                };

                if (measureMode == PpmuSettingMeasureMode.MIMV_PinToPin)
                {
                    // Pin-to-pin commands take channel numbers (after the StopOnFail filter), and
                    // this send's reply is the measurement data.
                    var cmds = CommandFactory.GetPinToPinPpmuSettingCmd(channelInfos.Select(t => t.No).ToArray(), mode, iRange,
                    force, delay).ToArray();
                    response = Context.Communicator.Send(cmds);
                }
                else
                {
                    // The mark command goes out first and its reply is discarded; only the reply
                    // to the setting commands that follow is parsed.
                    var cmds = CommandFactory.GetPpmuSettingMarkCmd();
                    Context.Communicator.Send(cmds.ToArray());
                    var cmds2 = CommandFactory.GetPpmuSettingCmd(pinNames, mode, force, iRange, measureMode, delay).ToArray();
                    response = Context.Communicator.Send(cmds2);
                }

                // Get Raw Data, filtering
                var rawData = Hardware.ParseMeasureRawData(response, false);

                // Calc PPMU value.
                var values = CalcValueByPpmuStatusInfo(rawData, ppmuStatusInfo);

                // Parse to channel result.
                Context.Judger.UpdateChannelResult(values, channelInfos);

                // Results are stored on the channels even when judge is false; only the pass/fail
                // judgement is skipped.
                if (judge)
                    Context.Judger.JudgeMeasure(channelInfos, binning);
            });

            // Last to make the whole each site.
            return Context.ChannelMapProvider.GetAllSiteInfos();
        }


        /// <summary>
        /// Measure with Clamp
        /// </summary>
        public List<SiteInfo> Measure(string[] pinNames, bool judge, PpmuMode mode, double force,
            PpmuIRange iRange, VRange vRange, PpmuSettingMeasureMode measureMode, double delayUs, string clampL, string clampH, BinningInfo binning)
        {
            // Set clamp
            if (measureMode == PpmuSettingMeasureMode.MIMV_PinToPin)
            {
                // Pin-to-pin measuring needs its own clamp command; every other measureMode goes
                // through SetClamp.
                var cmds = CommandFactory.GetPPMUOSPinToPinClampCmd(pinNames, mode, iRange, vRange, clampH, clampL);
                Context.Communicator.Send(cmds);
            }
            else
            {
                SetClamp(pinNames, mode, iRange, vRange, clampH, clampL);
            }

            // Ppmu Standard Measure
            return Measure(pinNames, judge, mode, force, iRange, vRange, measureMode, delayUs, binning);
        }



        /// <summary>
        /// Ppmu Measure
        /// <param name="pinNames">Pin Description, mutiple use ","</param>
        /// <param name="judge">Indicates whether measurement results are determined</param>
        /// <param name="mode">IMVI,V,VMI</param>
        /// <param name="iRange">Current Range</param>
        /// <param name="vRange">Voltage Range</param>
        /// <param name="force">Force value</param>
        /// <param name="delayUs">Measurement delay</param>
        /// <param name="binning">the binning which is the bin information to be measurement.</param>
        /// </summary>
        public virtual List<SiteInfo> Measure(string[] pinNames, bool judge, PpmuMode mode,
                                              PpmuIRange iRange, VRange vRange, double force, double delayUs, BinningInfo binning)
        {
            // Same sequence as the measureMode overload without its pin-to-pin branch or
            // StopOnFail filter; the calculation uses mode as given.
            Context.Judger.InitMeasurePin();
            //Recored start
            StartSlotResourceMultiples();

            IEnumerable<IOChannelInfo> channelInfos = GetChannelInfoByNames<IOChannelInfo>(pinNames);

            StartSlotResourceMultiples(channelInfos, judge, () =>
            {
                // The mark command must precede the setting commands; its reply is not used.
                var cmds = CommandFactory.GetPpmuSettingMarkCmd();
                Context.Communicator.Send(cmds.ToArray());

                var cmds2 = CommandFactory.GetPpmuSettingCmd(pinNames, mode, force, iRange, delayUs).ToArray();

                var response = Context.Communicator.Send(cmds2);

                var rawData = Hardware.ParseMeasureRawData(response, false);

                //组装PPMUStatusInfo
                PPMUStatusInfo ppmuStatusInfo = new PPMUStatusInfo();
                // Only mode, range and force come from the caller; VRange is fixed at VRANGE_7_5V,
                // so voltage uses the standard formula.
                ppmuStatusInfo.PpmuMode = mode;
                ppmuStatusInfo.PpmuRange = iRange;
                ppmuStatusInfo.VRange = VRange.VRANGE_7_5V;
                ppmuStatusInfo.Force = force;

                //根据PPMUStatusInfo参数进行计算
                var values = CalcValueByPpmuStatusInfo(rawData, ppmuStatusInfo);

                //保存到通道结果
                Context.Judger.UpdateChannelResult(values, channelInfos);

                // When judge is false, channel results are still updated and the returned sites
                // carry them unjudged.
                if (judge)
                    Context.Judger.JudgeMeasure(channelInfos, binning);
            });

            //制作Site列表
            return Context.ChannelMapProvider.GetAllSiteInfos();
        }

        /// <summary>
        /// Ppmu Measure with Clamp
        /// </summary>
        public virtual List<SiteInfo> Measure(string[] pinNames, bool judge, PpmuMode mode,
            PpmuIRange iRange, VRange vRange, double force, double delayUs, string clampL, string clampH, BinningInfo binning)
        {
            // Set clamp
            SetClamp(pinNames, mode, iRange, vRange, clampH, clampL);

            //Ppmu Standard Measure
            return Measure(pinNames, judge, mode, iRange, vRange, force, delayUs, binning);
        }

        /// <summary>
        /// Ppmu read nX analog data.
        /// </summary>
        /// <param name="numberOfSamples">
        /// The Number of Sampling.
        /// Note:The number range is related to the measurement interval time and delay time.
        /// </param>
        /// <param name="intervalTimeUs">
        /// The Time between samples.
        /// Note:If the value is 0, it means that continuous measurement is performed.
        /// </param>
        /// <param name="judgeType">The Judge Type.Such as Last or Sum.</param>
        /// <param name="measureType">The Type of Channel measure.Such as Voltage or Source.</param>
        /// <param name="binning">The Bin information</param>
        /// <returns>Channel Based Measure result information.</returns>
        public virtual List<SiteInfo> Measure(string[] pinNames, int numberOfSamples,
            int intervalTimeUs, JudgeType judgeType, MeasureType measureType, BinningInfo binning)
        {
            // Reads already-running analog values without forcing; judging is on unless judgeType
            // is NoJudge.
            Context.Judger.InitMeasurePin();
            // Recored start
            StartSlotResourceMultiples();

            IEnumerable<IOChannelInfo> channelInfos = GetChannelInfoByNames<IOChannelInfo>(pinNames);

            StartSlotResourceMultiples(channelInfos, judgeType != JudgeType.NoJudge, () =>
            {
                // The first channel's PPMUStatusInfo is used to convert every channel's data, so
                // all listed pins are calculated with one mode, range and force.
                var ioChannelInfo = channelInfos.FirstOrDefault();
                int[] pinNos = channelInfos.Select(t => t.No).ToArray();
                // The trailing 0 is passed as the factory's last argument unchanged.
                var cmds = CommandFactory.GetPPMUReadAnalogCmd(pinNos,
                    numberOfSamples, intervalTimeUs, measureType, 0);
                var response = Context.Communicator.Send(cmds);
                // The parser returns paired lists: Item1[i] is the raw byte data and Item2[i] the
                // measure type it belongs to, so one reply can carry several measure types.
                var pareseData = Hardware.ParserAnalogRawData(response, pinNos, measureType);
                // Each measure type's data goes through the same calculation and is stored under
                // that type, so a channel can hold several typed results before they are combined.
                for (int i = 0; i < pareseData.Item2.Count; i++)
                {
                    var rawData = pareseData.Item1[i];
                    var measureTp = pareseData.Item2[i];
                    // Calc PPMU value.
                    var values = CalcValueByPpmuStatusInfo(rawData, ioChannelInfo.PPMUStatusInfo);
                    // Parse to channel result.
                    Context.Judger.UpdateChannelResult(values, channelInfos, measureTp);
                }
                // Combines each channel's typed results by judgeType before judging, so
                // JudgeMeasure sees the combined value.
                channelInfos.OfType<ChannelInfo>().ToList().SetResultByMeasureType(judgeType);
                if (judgeType != JudgeType.NoJudge)
                    Context.Judger.JudgeMeasure(channelInfos, binning);
            });

            // Last to make the whole each site.
            return Context.ChannelMapProvider.GetAllSiteInfos();
        }

        /// <summary>
        /// Measures one pin and, when isOffset is set and the mode is FIMV, corrects the test pin's
        /// result with the IR value stored for the reference pin's channel.
        /// </summary>
        public virtual List<SiteInfo> Measure_FIMV_Offset
            (string testPin, string referencePin, bool judge,
             BinningInfo binning, bool isOffset,
             int stepCount = DEFAULT_STEP_COUNT, double interval = 0)
        {
            var pinNames = new string[] { testPin };
            List<SiteInfo> siteInfos = new List<SiteInfo>();
            if (!isOffset)
            {
                // Without offset correction this is a plain measure that judges according to
                // judge.
                siteInfos = Measure(pinNames, judge, binning, stepCount, interval);
                return siteInfos;
            }

            // Get ChannelInfos
            var channelinfo = GetChannelInfoByNames<IOChannelInfo>(pinNames);

            // The IR correction and the judge run inside the slot resource scope for the test
            // pin's channels only.
            StartSlotResourceMultiples(channelinfo, judge, () =>
            {
                StringPrint strPrint = new StringPrint(new StringBuilder());
                strPrint.AppendLine(() => "Measure referencePin offset:");

                // The mode and force used for the correction are taken from the test pin's first
                // channel, not from the inner measurement.
                var ppmuStatusInfo = channelinfo.FirstOrDefault().PPMUStatusInfo;

                // IR offsets are fetched for IO channels; the table is indexed by channel
                // position, not by pin name.
                IROffsetInfo[] tempOffsetInfos = Context.OffsetManager.GetIROffset(AllSignalType.IOChannel);

                // The inner measure never judges. Judging happens after the IR correction below,
                // when there is one.
                siteInfos = Measure(pinNames, false, binning, stepCount, interval);

                // Without FIMV mode or an IR table, the results from the inner Measure are
                // judged unchanged.
                if (ppmuStatusInfo.PpmuMode.IsFIMV() && tempOffsetInfos.Count() != 0)
                {
                    // Each site is corrected separately, since the test and reference pins map to
                    // different channels on each site.
                    foreach (var siteInfo in siteInfos)
                    {
                        var testChannelInfo = siteInfo[testPin];
                        var tempChannelInfo = siteInfo[referencePin];

                        // Channel numbers start at 1 and the table at 0, so reference channel 5
                        // uses the entry at index 4.
                        var irOffsetInfo = GetOffsetInfoByIndex(tempOffsetInfos, tempChannelInfo.No - 1);

                        strPrint.AppendLine(() =>
                            $"Site={siteInfo.No} testPin={testPin} testPinChannel={testChannelInfo.No} " +
                            $"referencePin={referencePin} testPinChannel={tempChannelInfo.No} testPin IR={irOffsetInfo.IR}");

                        // The test pin's result is overwritten in place, so the returned sites and
                        // the judge below both see the corrected value.
                        testChannelInfo.Result = ReadBackDataCalculator.GetIROffsetValue(
                           ppmuStatusInfo.Force, irOffsetInfo.IR, testChannelInfo.Result, strPrint.GetStringBuilder());
                    }

                    // The log is printed only when a correction ran; with no correction nothing is
                    // printed.
                    strPrint.PrintDebug();
                }
                if (judge)
                    Context.Judger.JudgeMeasure(channelinfo, binning);
            });
            // Returns the sites from the inner measure, whose test-pin results may have been
            // corrected above.
            return siteInfos;
        }

        /// <summary>
        /// Test-number form of the abstract sampling Measure: binning is looked up first and the
        /// step count and interval pass through unchanged.
        /// </summary>
        public virtual List<SiteInfo> Measure(string[] pinNames, bool judge, uint testNo, int stepCount = DEFAULT_STEP_COUNT, double intervalTime = 0d)
        {
            var binning = Context.BinHandler.GetBinningByTestNo(testNo);
            return Measure(pinNames, judge, binning, stepCount, intervalTime);
        }

        #endregion

        #region Protected Member

        /// <summary>
        /// Converts raw two-byte readings to values in three steps, in order: ADC to voltage or
        /// current using per-channel init data, DC gain/offset correction, then IR correction for
        /// FIMV modes only.
        /// </summary>
        protected double[] CalcValueByPpmuStatusInfo(byte[] data, PPMUStatusInfo ppmuStatusInfo)
        {
            try
            {
                // Both managers are taken from the context on each call, so calibration data
                // loaded later is picked up by the next measure.
                var offsetManager = Context.OffsetManager;
                var dataManager = Context.AllPinInitDataManager;

                var mode = ppmuStatusInfo.PpmuMode;
                var iRange = ppmuStatusInfo.PpmuRange;
                var vRange = ppmuStatusInfo.VRange;

                // The resistance depends only on the current range and is used only in the current
                // branch.
                int resistance = iRange.GetResistanceValue();

                // Init data, DC offsets and IR offsets are all indexed by channel position in
                // data, so each table needs at least as many entries as there are readings or an
                // index error is wrapped below.
                var initValues = dataManager.Get(mode, iRange, vRange);
                var dcOffsetInfos = offsetManager.GetDCOffsetInfos(mode, iRange, vRange);
                var irOffsetInfos = offsetManager.GetIROffset(AllSignalType.IOChannel);
                int dcOffsetCount = dcOffsetInfos.Length;
                int irOffsetCount = irOffsetInfos.Length;

                List<double> values = new List<double>();

                StringPrint strPrint = new StringPrint(new StringBuilder());

                // Only the 15V range switches voltage to the high-precision formula; current
                // conversion never depends on the voltage range.
                bool isHighVRange = vRange == VRange.VRANGE_15V;

                // Log lines are passed as delegates and collected in one builder, then printed
                // together after the loop.
                strPrint.AppendLine(() => $"Slot={Context.SlotNo} PPMU Measure Result:");
                strPrint.AppendLine(() => $"PpmuMode={mode} PpmuIRange={iRange} VRange={vRange} Force={ppmuStatusInfo.Force}");

                // Each channel's reading is two bytes, high byte first, so offsetIndex is i / 2.
                // For 3 channels, data holds 6 bytes and offsetIndex runs 0, 1, 2. An odd-length
                // buffer throws on data[i + 1] and is rethrown as IxvotorException.
                for (int i = 0, offsetIndex = 0; i < data.Length; i += 2, offsetIndex++)
                {
                    // i / 2 equals offsetIndex, so init data and offset tables share the same
                    // channel index.
                    double initValue = initValues[i / 2];
                    byte highByte = data[i];
                    byte lowByte = data[i + 1];
                    double tempValue = 0;

                    //機能Check
                    if (mode.IsMeasureVoltage())
                    {
                        //Measure Voltage
                        tempValue = isHighVRange ? ReadBackDataCalculator.CalcHighPrecisionVoltage(highByte, lowByte, initValue)
                                                                           : ReadBackDataCalculator.CalcVoltage(highByte, lowByte, initValue);
                        strPrint.AppendLine(() => $"{vRange.ToString()} CalcVoltage:" +
                                                  $"Channel={offsetIndex + 1} HighByte={highByte.ToString("X")} " +
                                                  $"LowByte={lowByte.ToString("X")} InitValue={initValue} Voltage={tempValue}");
                    }
                    else
                    {
                        //Measure Current Value
                        tempValue = ReadBackDataCalculator.CalcCurrent(highByte, lowByte, initValue, resistance);
                        strPrint.AppendLine(() => $"CalcCurrent:Channel={offsetIndex + 1} HighByte={highByte.ToString("X")} " +
                                                  $"LowByte={lowByte.ToString("X")} " +
                                                  $"InitValue={initValue} Resistance={resistance} Current={tempValue}");
                    }

                    //DcOffset
                    if (dcOffsetCount != 0)
                    {
                        // An empty DC offset table skips correction for all channels; a non-empty
                        // one must cover every channel.
                        DCOffsetInfo aPinOffset = GetOffsetInfoByIndex(dcOffsetInfos, offsetIndex);
                        tempValue = ReadBackDataCalculator.GetDCOffsetValue(aPinOffset.Gain, aPinOffset.Offset, tempValue, strPrint.GetStringBuilder());
                    }

                    //IROffset
                    if (mode.IsFIMV() && irOffsetCount != 0)
                    {
                        // IR correction takes the forced value and the channel's IR entry, and is
                        // skipped for non-FIMV modes even when the table has entries.
                        IROffsetInfo aPinOffset = GetOffsetInfoByIndex(irOffsetInfos, offsetIndex);
                        tempValue = ReadBackDataCalculator.GetIROffsetValue(ppmuStatusInfo.Force, aPinOffset.IR, tempValue, strPrint.GetStringBuilder());
                    }

                    // Values are added in reading order, so position n in the result is channel n
                    // + 1 of the reply.
                    values.Add(tempValue);
                }

                //Print calculate result
                strPrint.PrintDebug();

                return values.ToArray();
            }
            catch (Exception e)
            {
                // Any failure, including short tables or an odd-length buffer, is logged and
                // rethrown as IxvotorException with code _20010 and the mode name, keeping the
                // original exception as its inner.
                logger.Error(e.ToString());
                throw new IxvotorException(Ixvotor.Core.Globalization.Level.Error, Ixvotor.Core.Globalization.Module.Hardware,
                    "_20010", e, ppmuStatusInfo.PpmuMode.ToString());
            }
        }

        /// <summary>
        /// Same pipeline as the byte overload, but data holds one ADC sum per channel that is
        /// averaged before conversion.
        /// </summary>
        protected double[] CalcValueByPpmuStatusInfo(double[] data, int numberOfSamples, PPMUStatusInfo ppmuStatusInfo)
        {
            try
            {
                var offsetManager = Context.OffsetManager;
                var dataManager = Context.AllPinInitDataManager;

                var mode = ppmuStatusInfo.PpmuMode;
                var iRange = ppmuStatusInfo.PpmuRange;
                var vRange = ppmuStatusInfo.VRange;

                int resistance = iRange.GetResistanceValue();

                // As in the byte overload, init and offset tables are indexed by the channel's
                // position in data.
                var initValues = dataManager.Get(mode, iRange, vRange);
                var dcOffsetInfos = offsetManager.GetDCOffsetInfos(mode, iRange, vRange);
                var irOffsetInfos = offsetManager.GetIROffset(AllSignalType.IOChannel);
                int dcOffsetCount = dcOffsetInfos.Length;
                int irOffsetCount = irOffsetInfos.Length;

                List<double> values = new List<double>();

                StringPrint strPrint = new StringPrint(new StringBuilder());

                bool isHighVRange = vRange == VRange.VRANGE_15V;

                strPrint.AppendLine(() => $"Slot={Context.SlotNo} PPMU Measure Result:");
                strPrint.AppendLine(() => $"PpmuMode={mode} PpmuIRange={iRange} VRange={vRange} Force={ppmuStatusInfo.Force}");
                for (int channelIndex = 0; channelIndex < data.Length; channelIndex++)
                {
                    double initValue = initValues[channelIndex];
                    double adcValue = data[channelIndex];
                    // The sum is divided by the sample count, e.g. a sum of 4000 over 4 samples
                    // gives 2000; a count of 0 gives infinity or NaN in double division rather
                    // than an exception.
                    double averageAdcValue = adcValue / numberOfSamples;
                    double tempValue = 0;

                    //機能Check
                    if (mode.IsMeasureVoltage())
                    {
                        //Measure Voltage
                        tempValue = isHighVRange ? ReadBackDataCalculator.CalcHighPrecisionVoltage(averageAdcValue, initValue)
                                                                           : ReadBackDataCalculator.CalcVoltage(averageAdcValue, initValue);
                        strPrint.AppendLine(() => $"{vRange.ToString()} CalcVoltage:" +
                                              $"Channel={channelIndex + 1} adcSumValue={adcValue} numberOfSamples={numberOfSamples} " +
                                              $"adcAverageValue={averageAdcValue} InitValue={initValue} Voltage={tempValue}");
                    }
                    else
                    {
                        //Measure Current Value
                        tempValue = ReadBackDataCalculator.CalcCurrent(averageAdcValue, initValue, resistance);
                        strPrint.AppendLine(() => $"CalcCurrent:Channel={channelIndex + 1} adcSumValue={adcValue} " +
                                              $"numberOfSamples={numberOfSamples} adcAverageValue={averageAdcValue} " +
                                              $"InitValue={initValue} Resistance={resistance} Current={tempValue}");
                    }

                    //DcOffset
                    if (dcOffsetCount != 0)
                    {
                        // DC correction runs on the converted average, not on each sample.
                        DCOffsetInfo aPinOffset = GetOffsetInfoByIndex(dcOffsetInfos, channelIndex);
                        tempValue = ReadBackDataCalculator.GetDCOffsetValue(aPinOffset.Gain, aPinOffset.Offset, tempValue, strPrint.GetStringBuilder());
                    }

                    //IROffset
                    if (mode.IsFIMV() && irOffsetCount != 0)
                    {
                        // IR correction uses the force stored in the status info, applied after
                        // the DC step.
                        IROffsetInfo aPinOffset = GetOffsetInfoByIndex(irOffsetInfos, channelIndex);
                        tempValue = ReadBackDataCalculator.GetIROffsetValue(ppmuStatusInfo.Force, aPinOffset.IR, tempValue, strPrint.GetStringBuilder());
                    }

                    // One value per channel regardless of numberOfSamples.
                    values.Add(tempValue);
                }

                //Print calculate result
                strPrint.PrintDebug();

                return values.ToArray();
            }
            catch (Exception e)
            {
                // Failures are reported under the same _20010 code as the byte overload, so
                // callers cannot tell the two apart by code.
                logger.Error(e.ToString());
                throw new IxvotorException(Ixvotor.Core.Globalization.Level.Error, Ixvotor.Core.Globalization.Module.Hardware,
                    "_20010", e, ppmuStatusInfo.PpmuMode.ToString());
            }
        }

        /// <summary>
        /// Plain array indexing with no bounds mapping: an index past the table throws, and callers
        /// convert 1-based channel numbers to 0-based before calling.
        /// </summary>
        protected T GetOffsetInfoByIndex<T>(T[] offsetInfos, int index)
        {
            return offsetInfos[index];
        }
        #endregion
    }
}
