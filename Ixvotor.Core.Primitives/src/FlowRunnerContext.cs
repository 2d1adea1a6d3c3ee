using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Communicate.Tcp;
using Ixvotor.Core.Hardware.Dps;
using Ixvotor.Core.Hardware.Implementation;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Management;
using Ixvotor.Core.Primitives.Service;
using Ixvotor.Core.Primitives.Service.AcTiming;
using Ixvotor.Core.Primitives.Service.DcLevel;
using Ixvotor.Core.Primitives.Service.Dps;
using Ixvotor.Core.Primitives.Service.MixSignal;
using Ixvotor.Core.Primitives.Service.Pattern;
using Ixvotor.Core.Primitives.Service.Ppmu;
using Ixvotor.Core.Primitives.Service.Relay;
using Ixvotor.Core.Primitives.Service.Shmoo;
using Ixvotor.Core.Primitives.Service.System;

namespace Ixvotor.Core.Primitives
{
    /// <summary>
    /// Runner context of one slot. It connects to the slot's TcpInfo (on the first command) and
    /// creates the hardware encoders, the command factories and services that the
    /// FlowConfiguration versions select (see <see cref="CreateServices"/>, the one place of that
    /// choice), the log, judger, bin handler, datalog, channel map and the state managers.
    /// Dispose closes the connection.
    /// </summary>
    public class FlowRunnerContext : IFlowRunnerContext, IDisposable
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <param name="flowContext">The flow this slot runs in.</param>
        /// <param name="slotNo">Slot number, as in the channel map and the TcpInfo.</param>
        public FlowRunnerContext(IFlowContext flowContext, int slotNo)
        {
            // Everything below takes this context and reads it later, except where noted, so the
            // order only matters for what is read at once.
            FlowContext = flowContext;
            SlotNo = slotNo;
            var catalog = flowContext.FlowCatalog;
            var config = flowContext.FlowConfiguration;
            SlotInfo = catalog.GetSlotInfoByNo(slotNo);
            // The slot's TcpInfo with the retry and local settings of the flow configuration.
            Communicator = new TCPClient(MixSignalService.GetTcpConfig(this));
            ChannelMapProvider = new ChannelMapProvider(catalog, slotNo);
            Judger = new FlowRunnerJudger(this);
            BinHandler = new BinHandler(catalog, ChannelMapProvider);
            Datalog = new Datalog(this, Path.Combine(flowContext.AppSettings.RootPath, "Datalog", "Slot" + slotNo));
            Log = new LogService(this);
            LocalUserData = new UserDataManager();
            RelayStateRecorder = new RelayStateRecorder(slotNo, config.PpmuChannelRange);
            PpmuRegStatusManager = new PpmuRegStatusManager(slotNo, config.PpmuChannelRange);
            TrimUpdateCacheManager = new TrimUpdateCacheManager();
            OffsetManager = new OffsetManager(flowContext.AppSettings, SlotInfo?.DNA ?? SlotInfo.DEFAULT_DNA);
            AllPinInitDataManager = new AllPinInitDataManager(flowContext.AppSettings.InitValuePath, Math.Max(config.DpsChannelRange.Max, config.PpmuChannelRange.Max));
            FreeRunningStateManager = new FreeRunningStateManager(config.MAX_K7_COUNT);
            TDROFFSET = new Dictionary<int, Dictionary<TSRange, double>>();
            ComPareStrobeOffsetOFFSET = new Dictionary<ComPareStrobeOffset, string>();
            ACOffsetOFFSETAll = new Dictionary<ACOffsetKey, ACOffsetValue>(ACOffsetKeyComparer.Default);
            CreateServices(config);
            // The catalog's DC levels into this slot's preset tables (nothing when there are none).
            var dcLevelNames = catalog.GetEnumerable<DCLevelInfo>().Select(t => t.Name).ToList();
            if (dcLevelNames.Count > 0)
            {
                Communicator.Send(Pattern.DCLevel.CommandFactory.GetPreinstallCmdsByFunctionNames(dcLevelNames));
            }
            // The flow's loaded patterns into this slot (nothing when there are none): the flash
            // patterns, then the dynamic ones into the pattern RAM, then the configuration of both.
            new PatternLoadDomain(this).Load();
            new PatternLoadDomain(this).LoadRam();
            if (flowContext.PatternContext.PatternStorageService.GetAllPatternRecord().Count != 0)
            {
                Pattern.CommandFactory.PatternConfigSettingDomain.SendPatternConfigCmd();
            }
        }

        #region Properties

        public int SlotNo { get; }

        public SlotInfo SlotInfo { get; }

        public IFlowContext FlowContext { get; }

        public IFlowCatalog FlowCatalog => FlowContext.FlowCatalog;

        public IFlowConfiguration FlowConfiguration => FlowContext.FlowConfiguration;

        public IChannelMapProvider ChannelMapProvider { get; }

        public ILog Log { get; }

        public IDatalog Datalog { get; }

        public IBinHandler BinHandler { get; }

        public IFlowRunnerJudger Judger { get; }

        public ICommunicate Communicator { get; }

        public IObjectProvider LocalUserData { get; }

        public RelayStateRecorder RelayStateRecorder { get; }

        public OffsetManager OffsetManager { get; }

        public Dictionary<int, Dictionary<TSRange, double>> TDROFFSET { get; set; }

        public Dictionary<ComPareStrobeOffset, string> ComPareStrobeOffsetOFFSET { get; set; }

        public Dictionary<ACOffsetKey, ACOffsetValue> ACOffsetOFFSETAll { get; set; }

        public PpmuRegStatusManager PpmuRegStatusManager { get; }

        public AllPinInitDataManager AllPinInitDataManager { get; }

        public TrimUpdateCacheManager TrimUpdateCacheManager { get; }

        public FreeRunningStateManager FreeRunningStateManager { get; }

        public IPattern Pattern { get; private set; }

        public IDPS DPS { get; private set; }

        public IPPMU PPMU { get; private set; }

        public IRelay Relay { get; private set; }

        public IMixSignal MixSignal { get; private set; }

        public IShmoo Shmoo { get; private set; }

        public ISystem System { get; private set; }

        /// <summary>
        /// The flow item and function now running; set by whoever runs the flow.
        /// </summary>
        public FlowItemNodeInfo TestItemInfo { get; set; }

        public FlowFunctionNodeInfo TestFunctionInfo { get; set; }

        #endregion

        public void Dispose()
        {
            Communicator.Dispose();
        }

        /// <summary>
        /// Version → class, the one place of this choice:
        /// <list type="bullet">
        /// <item>DpsVersion Dps12 (the burn-in profile V170) → DpsCommandFactoryBurnin, else DpsCommandFactory; DPSService.</item>
        /// <item>PpmuVersion None → NonePpmuCommandFactory + NonePPMUService; PPMU256 → PpmuCommandFactory + PPMU256Service;
        /// else PpmuCommandFactory + PPMUOriginService.</item>
        /// <item>RelayVersion None → NoneRelayCommandFactory + NoneRelayService; TTR → TTRRelayCommandFactory + RelayService;
        /// else RelayCommandFactory + RelayService.</item>
        /// <item>VTVersion VT88C_A / VT88D_A / None → VTCommandFactory_88C_A / _88D_A / _None; VTService.</item>
        /// <item>DCLevelVersion V_1_1_1_1 → DCLevelCommandFactoryV1; V_1_1_1_2 (the TTR profile V120) → DCLevelTTRCommandFactory;
        /// else DCLevelCommandFactory; DCLevelService.</item>
        /// <item>PatternVersion Origin → ACTimingCommandFactory; Origin_TTR, Origin_K7_Sync (K7_V1, K7_V2) → ACTimingCommandFactoryNew;
        /// K7_Sync_V2 (K7_V3) → ACTimingCommandFactoryV3; K7_Sync_V3 (K7_V4) → ACTimingCommandFactoryV4; other → ACTimingCommandFactoryNone;
        /// ACTimingService.</item>
        /// <item>Pattern download at the start (<see cref="PatternLoadDomain"/>): Origin → DownPatternNorDomainForOrigin,
        /// Origin_TTR (K7_V1) → ForK7U1, Origin_K7_Sync → ForK7Sync, K7_Sync_V2 / K7_Sync_V3 → ForK7V2, other → ForNone.</item>
        /// <item>PatternCommandFactory picks its own domains by PatternVersion; PatternService, SystemService,
        /// MixSignalService and ShmooService have one class each.</item>
        /// </list>
        /// The AC timing channel caches are built here (in memory only); nothing is sent.
        /// </summary>
        private void CreateServices(FlowConfiguration config)
        {
            int pinChannelCount = config.PpmuChannelRange.Max;

            var dpsHardware = new DpsHardware(config.DpsChannelRange.Max);
            DPS = new DPSService(config.DpsVersion == DpsVersion.Dps12
                ? new DpsCommandFactoryBurnin(this, dpsHardware)
                : new DpsCommandFactory(this, dpsHardware));

            var ppmuHardware = new PpmuHardware();
            switch (config.PpmuVersion)
            {
                case PpmuVersion.None:
                    PPMU = new NonePPMUService(new NonePpmuCommandFactory(this, ppmuHardware));
                    break;
                case PpmuVersion.PPMU256:
                    PPMU = new PPMU256Service(new PpmuCommandFactory(this, ppmuHardware));
                    break;
                default:
                    PPMU = new PPMUOriginService(new PpmuCommandFactory(this, ppmuHardware));
                    break;
            }

            var relayHardware = new RelayHardware(pinChannelCount);
            switch (config.RelayVersion)
            {
                case RelayVersion.None:
                    Relay = new NoneRelayService(new NoneRelayCommandFactory(this, relayHardware));
                    break;
                case RelayVersion.TTR:
                    Relay = new RelayService(new TTRRelayCommandFactory(this, relayHardware));
                    break;
                default:
                    Relay = new RelayService(new RelayCommandFactory(this, relayHardware));
                    break;
            }

            var vtHardware = new VTHardware(pinChannelCount);
            IVTCommandFactory vtFactory;
            switch (config.VTVersion)
            {
                case VTVersion.VT88C_A:
                    vtFactory = new VTCommandFactory_88C_A(vtHardware);
                    break;
                case VTVersion.VT88D_A:
                    vtFactory = new VTCommandFactory_88D_A(vtHardware);
                    break;
                default:
                    vtFactory = new VTCommandFactory_None(vtHardware);
                    break;
            }
            var vt = new VTService(this, vtFactory);

            var dcLevelHardware = new DCLevelHardware();
            IDCLevelCommandFactory dcLevelFactory;
            switch (config.DCLevelVersion)
            {
                case DCLevelVersion.V_1_1_1_1:
                    dcLevelFactory = new DCLevelCommandFactoryV1(this, dcLevelHardware, vtFactory);
                    break;
                case DCLevelVersion.V_1_1_1_2:
                    dcLevelFactory = new DCLevelTTRCommandFactory(this, dcLevelHardware, vtFactory);
                    break;
                default:
                    dcLevelFactory = new DCLevelCommandFactory(this, dcLevelHardware, vtFactory);
                    break;
            }
            var dcLevel = new DCLevelService(this, vt, dcLevelFactory);

            var acTimingHardware = new ActimingHardware();
            IACTimingCommandFactory acTimingFactory;
            switch (config.PatternVersion)
            {
                case PatternVersion.Origin:
                    acTimingFactory = new ACTimingCommandFactory(acTimingHardware, this);
                    break;
                case PatternVersion.Origin_TTR:
                case PatternVersion.Origin_K7_Sync:
                    acTimingFactory = new ACTimingCommandFactoryNew(acTimingHardware, this);
                    break;
                case PatternVersion.K7_Sync_V2:
                    acTimingFactory = new ACTimingCommandFactoryV3(acTimingHardware, this);
                    break;
                case PatternVersion.K7_Sync_V3:
                    acTimingFactory = new ACTimingCommandFactoryV4(acTimingHardware, this);
                    break;
                default:
                    acTimingFactory = new ACTimingCommandFactoryNone(acTimingHardware, this);
                    break;
            }
            // Every AC timing command is compared with these per-channel caches.
            acTimingFactory.Initialize();
            acTimingFactory.InitializeFPGAChannel();
            var acTiming = new ACTimingService(this, acTimingFactory);

            // Reads PatternVersion at once.
            var patternFactory = new PatternCommandFactory(new PatternHardware(config.PatternVersion), this, acTimingFactory, dcLevelFactory);
            Pattern = new PatternService(this, acTiming, dcLevel, patternFactory);

            System = new SystemService(new SystemCommandFactory(this));
            MixSignal = new MixSignalService(new MixSignalCommandFactory(this, new MixSignalHardware()));
            Shmoo = new ShmooService(new ShmooCommandFactory(this));
            logger.Debug("Slot {0}: {1}, {2}, {3}, {4}, {5}", SlotNo, DPS.GetType().Name, PPMU.GetType().Name, Relay.GetType().Name,
                acTimingFactory.GetType().Name, dcLevelFactory.GetType().Name);
        }
    }
}
