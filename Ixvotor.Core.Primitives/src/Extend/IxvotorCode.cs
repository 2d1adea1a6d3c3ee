/*
 * Base class for user test code that runs inside a flow runner. The runner hands it a context
 * through Inject, and every instrument property and shortcut method then reads from that context.
 * The instrument properties return the context's members on each access, and the load board relay
 * and site manager are reached through the system instrument. The shortcut methods pass logging,
 * CSV output and delays to LOG and SYSTEM unchanged, and two helpers build BinningInfo records
 * from a test number, a suite name and a pin expression.
 */
using NLog;
using System.Collections.Generic;
using Ixvotor.Core.Common;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Extend
{
    public abstract class IxvotorCode
    {
        /// <summary>
        /// The logger is static, so every subclass shares one logger, and since it is created here
        /// it is named after this base class.
        /// </summary>
        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null until Inject runs; each property below reads it on every access, so using any of
        /// them earlier throws NullReferenceException.
        /// </summary>
        public IFlowRunnerContext FlowRunnerContext { get; private set; }

        /// <summary>
        /// Instrument Group,Just For Simple
        /// </summary>
        public IPattern PATTERN { get { return FlowRunnerContext.Pattern; } }
        public IDPS DPS { get { return FlowRunnerContext.DPS; } }
        public IPPMU PPMU { get { return FlowRunnerContext.PPMU; } }
        public IRelay RELAY { get { return FlowRunnerContext.Relay; } }
        public IMixSignal MIXSIGNAl { get { return FlowRunnerContext.MixSignal; } }
        public ISystem SYSTEM { get { return FlowRunnerContext.System; } }
        public ILog LOG { get { return FlowRunnerContext.Log; } }
        public IJudger JUDGER { get { return FlowRunnerContext.Judger; } }
        /// <summary>
        /// Reached through SYSTEM rather than through the context directly, as is SITEMANAGER.
        /// </summary>
        public ILoadBoardRelay LOADBOARDRELAY { get { return SYSTEM.LoadBoardRelay; } }
        public IShmoo SHMOO { get { return FlowRunnerContext.Shmoo; } }
        public ISiteManager SITEMANAGER { get { return SYSTEM.SiteManager; } }




        /// <summary>
        /// Replaces the context on each call; the properties read it live, so a second Inject
        /// redirects all instruments at once.
        /// </summary>
        public void Inject(IFlowRunnerContext context)
        {
            FlowRunnerContext = context;
        }
        #region Shortcut APIs

        /// <summary>
        /// Each shortcut below is a direct call to the member of the same name on LOG, adding no
        /// checks or state.
        /// </summary>
        protected List<SiteInfo> LogBoolean(Result result, BinningInfo binningInfo)
        {
            return LOG.LogBoolean(result, binningInfo);
        }
        protected bool LogBoolean(ChannelInfo channelInfo, BinningInfo binningInfo, string patternName, bool resultPF,string resultInfo="")
        {
            return LOG.LogBoolean(channelInfo, binningInfo, patternName, resultPF, resultInfo);
        }

        protected List<SiteInfo> LogBoolean(IEnumerable<SiteInfo> siteInfos, BinningInfo binningInfo, string patternName)
        {
            return LOG.LogBoolean(siteInfos, binningInfo, patternName);
        }
        protected bool LogNumeric(ChannelInfo channelInfo, BinningInfo binningInfo, double resultValue)
        {
            return LOG.LogNumeric(channelInfo, binningInfo, resultValue);
        }

        protected bool LogNumeric(int site, string signal, BinningInfo binningInfo, double resultValue)
        {
            return LOG.LogNumeric(site, signal, binningInfo, resultValue);
        }
        protected bool LogNumeric(int site, BinningInfo binningInfo, double resultValue)
        {
            return LOG.LogNumeric(site, binningInfo, resultValue);
        }

        protected void LogRawText(string text)
        {
            LOG.LogRawText(text);
        }
        protected void LogRawText(Result result)
        {
            LOG.LogRawText(result);
        }
        protected void LogRawText(Result result, BinningInfo binningInfo)
        {
            LOG.LogRawText(result, binningInfo);
        }
        protected void LogRawText(ChannelInfo channelInfo, BinningInfo binningInfo, double resultValue)
        {
            LOG.LogRawText(channelInfo, binningInfo, resultValue);
        }

        protected void LogRawText(int site, string signal, BinningInfo binningInfo, double resultValue)
        {
            LOG.LogRawText(site, signal, binningInfo, resultValue);
        }

        protected void LogRawText(int site, BinningInfo binningInfo, double resultValue)
        {
            LOG.LogRawText(site, binningInfo, resultValue);
        }

        protected void LogReportText(string text)
        {
            LOG.LogReportText(text);
        }


        protected void PostCsvHeader(List<string> header)
        {
            LOG.PostCsvHeader(header);
        }
        protected void PostCsvBody(int site, BinningInfo binningInfo, string value)
        {
            LOG.PostCsvBody(site, binningInfo, value);
        }
        protected void PostCsvFoot(List<string> foot)
        {
            LOG.PostCsvFoot(foot);
        }
        /// <summary>
        /// Delays go to SYSTEM rather than LOG, and the mode overload passes its DelayMode through
        /// unchanged.
        /// </summary>
        protected void Delay(int milliseconds)
        {
            SYSTEM.Delay(milliseconds);
        }
        protected void Delay(int milliseconds, DelayMode mode)
        {
            SYSTEM.Delay(milliseconds, mode);
        }

        /// <summary>
        /// Builds a pass/fail binning record. The channel map provider parses the pin expression
        /// into pin names, which are wrapped in a dummy signal group; the test name copies the
        /// suite name, and failBinMap becomes the fail soft bin.
        /// </summary>
        protected BinningInfo CreateBooleanBinningInfo(uint testNo, string testSuite, string pinExpression,
            SoftBinMapInfo failBinMap)
        {
            var dummyPins = FlowRunnerContext.ChannelMapProvider.ParsePinExpression(pinExpression);
            var binningInfo = new BinningInfo
            {
                Type = BinningType.BOOLEAN,
                TestNo = testNo,
                TestSuite = testSuite,
                TestName = testSuite,
                SignalGroup = FlowRunnerContext.FlowCatalog.CreateDummySignalGroup(dummyPins),
                FailSoftBin = failBinMap
            };

            // Each helper calls BuildTestNoMap last, after the initializer has assigned every
            // field.
            binningInfo.BuildTestNoMap();
            return binningInfo;
        }

        // need for creating a binninginfo for private binning
        protected BinningInfo CreateNumericalBinningInfo(uint testNo, string testSuite, string pinExpression,  RangeFloat range,string unit,
            SoftBinMapInfo failBinMap)
        {
            // Works like the boolean helper but uses the RANGE_VALUE type, wraps the range minimum
            // and maximum as the low and high limits, and records the unit; a range of 0.5 to 1.5
            // gives limits of 0.5 and 1.5.
            var dummyPins = FlowRunnerContext.ChannelMapProvider.ParsePinExpression(pinExpression);
            var binningInfo = new BinningInfo
            {
                Type = BinningType.RANGE_VALUE,
                TestNo = testNo,
                TestSuite = testSuite,
                TestName = testSuite,
                SignalGroup = FlowRunnerContext.FlowCatalog.CreateDummySignalGroup(dummyPins),
                LowLimit =new Expressionable<float>(range.Min),
                HighLimit = new Expressionable<float>(range.Max),
                Unit =unit,
                FailSoftBin = failBinMap
            };

            binningInfo.BuildTestNoMap();
            return binningInfo;
        }



        #endregion
    }
}
