/*
 * Assembles the pattern command objects for one flow runner and chooses their implementations by
 * PatternVersion. The constructor stores the hardware and the timing and level factories, captures
 * the version, and then builds the RAM, read, order-info, trim, config-setting and execution
 * commands. OrderInfoDomain has to exist before TrimCommand because the trim command is
 * constructed with it. Every version switch throws an IxvotorException for versions outside
 * OriginPattern through K7_V4. StartPatternPage and GetAllPatternDirectionInstruction then use the
 * hardware to build start and direction order byte arrays.
 */
using NLog;
using System;
using System.Collections.Generic;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Service.Pattern.Execution;
using Ixvotor.Core.Primitives.Service.Pattern.PatternConfigSettingImpl;
using Ixvotor.Core.Primitives.Service.Pattern.PatternOrderInfoDomainImpl;
using Ixvotor.Core.Primitives.Service.Pattern.Read;
using Ixvotor.Core.Primitives.Service.Pattern.Trim;
using Ixvotor.Core.Primitives.Service.Ram;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    public class PatternCommandFactory : IPatternCommandFactory, ICommandFactory<IPatternHardware>
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public IPatternOrderInfoDomain OrderInfoDomain { get; set; }

        public IPatternConfigSettingDomain PatternConfigSettingDomain { get; set; }

        public IPatternHardware Hardware { get; }

        public IACTimingCommandFactory ACTiming { get; }

        public IDCLevelCommandFactory DCLevel { get; }

        public IRAMCommand RAMCommand { get; set; }

        public ITrimCommand TrimCommand { get; set; }
        public IReadCommand ReadCommand { get; set; }

        public IExecutionCommand ExecutionCommand { get; set; }

        /// <summary>
        /// Captured once in the constructor and used only for the order-info domain; the other
        /// Create methods read FlowConfiguration.PatternVersion each time they run.
        /// </summary>
        private PatternVersion Version { get; }

        public IFlowRunnerContext FlowRunnerContext { get; }

        public PatternCommandFactory(IPatternHardware hardware,
                                     IFlowRunnerContext flowRunnerContext,
                                     IACTimingCommandFactory acTiming,
                                     IDCLevelCommandFactory dcLevel)
        {
            FlowRunnerContext = flowRunnerContext;
            Hardware = hardware;
            Version = flowRunnerContext.FlowConfiguration.PatternVersion;
            ACTiming = acTiming;
            DCLevel = dcLevel;
            PatternK7SpeedFactroySet(hardware, flowRunnerContext);
        }

        private void PatternK7SpeedFactroySet(IPatternHardware hardware, IFlowRunnerContext flowRunnerContext)
        {
            // Each property with a public setter starts out holding one of these version-specific
            // instances, and callers may replace it afterwards.
            RAMCommand = new RAMCommand(flowRunnerContext, hardware);
            ReadCommand = new ReadCommand(flowRunnerContext);
            OrderInfoDomain = CreatePatternOrderInfoDomain(Version, hardware);
            TrimCommand = new TrimCommand(flowRunnerContext, hardware, OrderInfoDomain);
            PatternConfigSettingDomain = CreatePatternConfigSettingDomain();
            ExecutionCommand = CreateExecutionCommandDomain();
        }

        /// <summary>
        /// Static, so it can be used without a factory instance. Every K7 version from K7_V1 to
        /// K7_V4 maps to the same K7U1 implementation, and only OriginPattern differs.
        /// </summary>
        public static IPatternOrderInfoDomain CreatePatternOrderInfoDomain(PatternVersion version, IPatternHardware patternHardware)
        {
            switch (version)
            {
                case PatternVersion.OriginPattern:
                    return new PatternOrderInfoDomainForOrigin(patternHardware);
                case PatternVersion.K7_V1:
                case PatternVersion.K7_V2:
                    return new PatternOrderInfoDomainForK7U1(patternHardware);
                case PatternVersion.K7_V3:
                case PatternVersion.K7_V4:
                    return new PatternOrderInfoDomainForK7U1(patternHardware);
                default:
                    // The exception is logged before the throw, so the unsupported version is
                    // recorded whatever the caller does with it.
                    var msg = new IxvotorException(Level.Fatal, Module.EventMessage, "_70139", null, $"PatternVersion {version}", Module.NorPat);
                    logger.Error(msg);
                    throw msg;
            }
        }

        /// <summary>
        /// Splits three ways: OriginPattern, K7_V1/K7_V2 and K7_V3/K7_V4 each get their own
        /// settings domain.
        /// </summary>
        private IPatternConfigSettingDomain CreatePatternConfigSettingDomain()
        {
            switch (FlowRunnerContext.FlowConfiguration.PatternVersion)
            {
                case PatternVersion.OriginPattern:
                    return new PatternConfigSettingDomainForOrigin(FlowRunnerContext);
                case PatternVersion.K7_V1:
                case PatternVersion.K7_V2:
                    return new PatternConfigSettingDomainForK7U1(FlowRunnerContext);
                case PatternVersion.K7_V3:
                case PatternVersion.K7_V4:
                    return new PatternConfigSettingDomainForK7V2(FlowRunnerContext);
                default:
                    var msg = new IxvotorException(Level.Fatal, Module.EventMessage, "_70139", null, $"PatternVersion {FlowRunnerContext.FlowConfiguration.PatternVersion}", Module.NorPat);
                    logger.Error(msg);
                    throw msg;
            }
        }

        /// <summary>
        /// Has only two implementations: OriginPattern through K7_V2 share
        /// ExecutionCommandK7V2Before, and K7_V3/K7_V4 use ExecutionCommandK7V2.
        /// </summary>
        public IExecutionCommand CreateExecutionCommandDomain()
        {
            switch (FlowRunnerContext.FlowConfiguration.PatternVersion)
            {
                case PatternVersion.OriginPattern:
                case PatternVersion.K7_V1:
                case PatternVersion.K7_V2:
                    return new ExecutionCommandK7V2Before(FlowRunnerContext);
                case PatternVersion.K7_V3:
                case PatternVersion.K7_V4:
                    return new ExecutionCommandK7V2(FlowRunnerContext);
                default:
                    var msg = new IxvotorException(Level.Fatal, Module.EventMessage, "_70139", null, $"PatternVersion {FlowRunnerContext.FlowConfiguration.PatternVersion}", Module.NorPat);
                    logger.Error(msg);
                    throw msg;
            }
        }

        /// <summary>
        /// Fills PreSetting, StartPatternPage, StartPattern and Start on patternOrderInfo.
        /// PreSetting uses k7Type, while the page orders use startK7Type and Start always targets
        /// K7_0.
        /// </summary>
        public void StartPatternPage(PatternOrderInfo patternOrderInfo, K7Type startK7Type, int patternIndex, PatternType patternType, K7Type k7Type)
        {
            byte[] preSetting = Hardware.GetPatternPreSetting(k7Type, patternIndex);
            patternOrderInfo.PreSetting = preSetting;

            Hardware.GetReadId8(startK7Type, patternIndex);

            int start, amount;

            // ONE and ROW produce the same start 1 and amount 1. Any other type throws after
            // PreSetting has already been stored.
            switch (patternType)
            {
                case PatternType.ONE:
                    start = 1;
                    amount = 1;
                    break;

                case PatternType.ROW:
                    start = 1;
                    amount = 1;
                    break;

                default:
                    throw new NotSupportEnumException<PatternType>(Module.NorPat, patternType);
            }
            byte[] orders = Hardware.GetStartPatternPage(startK7Type, start, amount);
            // The second page order starts at patternIndex + 2 with amount 1; for example,
            // patternIndex 3 gives GetStartPatternPage(startK7Type, 5, 1).
            byte[] orders2 = Hardware.GetStartPatternPage(startK7Type, patternIndex + 2, 1);
            byte[] orders3 = Hardware.GetStart(K7Type.K7_0);
            patternOrderInfo.StartPatternPage = orders;
            patternOrderInfo.StartPattern = orders2;
            patternOrderInfo.Start = orders3;
        }

        /// <summary>
        /// Returns the direction instructions for all K7s of a slot as one list, with start orders
        /// appended only for versions before K7_V3.
        /// </summary>
        public LinkedList<byte[]> GetAllPatternDirectionInstruction(IFlowContext flowContext, int slotNo, IFlowCatalog catalog, PatternDirectionDomain domain)
        {
            if (flowContext.FlowConfiguration.PatternVersion >= PatternVersion.K7_V3)
            {
                LinkedList<byte[]> maxSocketPoll = new LinkedList<byte[]>();

                FlowConfiguration conf = catalog.Configuration;

                // The per-K7 lists from the splitting variant are concatenated in order into a new
                // list, and null entries are dropped.
                List<LinkedList<byte[]>> allK7DireactionInstList = domain.GetAllK7DireactionInstructionLinkedListSplit256(slotNo, conf.MAX_K7_COUNT);

                foreach (LinkedList<byte[]> list in allK7DireactionInstList)
                {
                    foreach (byte[] item in list)
                    {
                        if (item != null)
                        {
                            maxSocketPoll.AddLast(item);
                        }
                    }
                }
                return maxSocketPoll;
            }
            else
            {
                FlowConfiguration conf = catalog.Configuration;
                // For older versions, the domain's list is extended in place with a start-page
                // order (beginPar 0, blockDeep 1) and then a start order on K7_0, so these two run
                // last.
                LinkedList<byte[]> patInstList = domain.GetAllK7DireactionInstructionLinkedList(slotNo, conf.MAX_K7_COUNT);
                int beginPar = 0;
                int blockDeep = 1;
                byte[] StartPatternPage = Hardware.GetStartPatternPage(conf.StartK7Type, beginPar, blockDeep);

                byte[] Start = Hardware.GetStart(K7Type.K7_0);
                patInstList.AddLast(StartPatternPage);
                patInstList.AddLast(Start);

                return patInstList;
            }
        }
    }
}
