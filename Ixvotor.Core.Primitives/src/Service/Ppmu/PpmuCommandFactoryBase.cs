/*
 * Provides the shared base for PPMU command builders. It keeps the flow-runner context and PPMU
 * hardware passed in at construction and leaves the building of every command byte sequence to
 * derived classes. Its one concrete member resolves pin names to their IO channels through the
 * context's channel map and sorts them by channel number, an order that PpmuTrigger relies on when
 * it pairs channels with reply bytes.
 */
using System.Collections.Generic;
using System.Linq;

using NLog;

using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Management;
using Ixvotor.Core.Primitives.Utils;

namespace Ixvotor.Core.Primitives.Service.Ppmu
{
    public abstract class PpmuCommandFactoryBase : IPpmuCommandFactory
    {
        #region Fields

        /// <summary>
        /// Static, so every derived factory shares this one logger, which NLog names after this
        /// base class because the initializer runs here.
        /// </summary>
        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Both arguments are stored as given, with no null check; a null context only shows up
        /// later, when a member reads its ChannelMapProvider.
        /// </summary>
        public PpmuCommandFactoryBase(IFlowRunnerContext context,
            IPpmuHardware hardware)
        {
            this.Context = context;
            this.Hardware = hardware;
        }

        #endregion Constructors

        #region Properties

        public IFlowRunnerContext Context { get; }

        public IPpmuHardware Hardware { get; }

        /// <summary>
        /// Read from Hardware on every access rather than cached.
        /// </summary>
        protected IPpmuAnalogHardware _PpmuAnalogHardware => this.Hardware.PpmuAnalogHardware;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Keeps only the IOChannelInfo entries for the pins and sorts them by No; other channel
        /// kinds are dropped. The order matters because PpmuTrigger reads the i-th two-byte reading
        /// of a reply into the i-th entry: channels 5, 2, 9 become 2, 5, 9, so the first reading
        /// lands on channel 2.
        /// </summary>
        public virtual List<IOChannelInfo> GetAllStatusChannelInfoByPinNames(string[] pinNames)
        {
            return this.Context.ChannelMapProvider.GetChannelInfos(pinNames, false)
                .OfType<IOChannelInfo>().OrderBy(t => t.No).ToList();
        }

        public abstract List<List<byte>> GetClampCmds(PpmuClampMode clampMode,
            double clampValue);

        public abstract List<byte> GetFigureCollectionStatisticCmd(int channel);

        public abstract List<byte> GetFigureCollectionValueCmd(int channel, int groupId);

        public abstract List<byte> GetForceCmdByAll(PpmuMode mode, double force,
            PpmuIRange range, VRange voltageRange, bool offset = false);

        /// <summary>
        /// C# binds optional values to the static type at the call site. Defaults such as
        /// delayNanoSec = 1920 therefore come from this declaration only when the caller holds a
        /// PpmuCommandFactoryBase reference.
        /// </summary>
        public abstract List<List<byte>> GetForceCmdsByChannel(int[] channels, PpmuMode mode,
            double force, PpmuIRange range,
            VRange voltageRange, bool offset = false,
            int repeatCount = 1,
            int delayNanoSec = 1920,
            double repeatOffset = 0.0);

        public abstract List<List<byte>> GetForceCmdsByPinName(string[] pinName,
            PpmuMode mode,
            double force, PpmuIRange range, VRange voltageRange,
            bool offset = false,
            int repeatCount = 1,
            int delayNanoSec = 1920,
            double repeatOffset = 0.0);

        public abstract List<byte> GetPinToPinPpmuSettingCmd(int[] channels, PpmuMode ppmuMode,
            PpmuIRange ppmuRange, double value, double delayUs);

        public abstract List<List<byte>> GetPPMUClampCmd(string[] pinNames, PpmuMode mode,
            PpmuIRange iRange, VRange vRange, string clampH, string clampL);

        public abstract List<List<byte>> GetPpmuCmdsByFunctionName(string functionName,
            bool offset);

        public abstract List<List<byte>> GetPpmuCmdsByInfo(PpmuInfo ppmuInfo, bool offset);

        public abstract List<byte> GetPPMUReadAnalogCmd(int[] channels, int readTimes,
            int readInterval, MeasureType measureType, int readGroup = 0);

        public abstract List<byte> GetPPMUReadCmd();

        public abstract byte GetPpmuRegFlag(int[] channels, PpmuMode mode, PpmuIRange range,
            VRange voltageRange, double force);

        public abstract List<byte> GetPpmuSettingMarkCmd();

        public abstract List<byte> GetReadAverageCmd(int times, double intervalTime, bool updateAPI);

        public abstract List<byte> GetStartFigureCollectionCmd(int channel,
            int numberOfSamples, int sampleInterval);

        public abstract List<byte> GetStartSignalGenneratorConfigCmd(SignalType signalType,
            double frequency, double amplitude, double offset,
            double dutyRatio, int channel);

        public abstract List<byte> GetStopSignalGenneratorCmd(int channel);

        /// <summary>
        /// PpmuTrigger.Measure sends the result as one frame and splits the reply into two bytes
        /// per IO channel of the requested pins.
        /// </summary>
        public abstract List<byte> GetTriggerReadCmd(IFlowRunnerContext context);

        /// <summary>
        /// PpmuTrigger.Setting sends the returned bytes unchanged.
        /// </summary>
        public abstract List<byte> GetTriggerSettingCmd(string[] pinNames,
            int averageCount, int delay);

        public abstract List<List<byte>> GetArmForceOffsetParaCmd();

        public abstract List<List<byte>> GetPPMUOSPinToPinClampCmd(string[] pinNames,
            PpmuMode mode, PpmuIRange iRange,
            VRange vRange, string clampH, string clampL);

        /// <summary>
        /// GetPPMUSettingCmd and the two GetPpmuSettingCmd overloads differ only in letter case,
        /// which C# treats as separate members, so an override must match the exact spelling and
        /// parameter list.
        /// </summary>
        public abstract List<byte> GetPPMUSettingCmd(string[] pinNames, PpmuMode mode,
            double force, PpmuIRange range, VRange vRange,
            double delayUs, TestMode testMode,
            double otherPinVoltage);

        public abstract List<byte> GetPpmuSettingCmd(string[] pinNames, PpmuMode mode,
            double force, PpmuIRange range,
            PpmuSettingMeasureMode measureMode,
            double delay);

        public abstract List<byte> GetPpmuSettingCmd(string[] pinNames, PpmuMode ppmuMode,
            double value, PpmuIRange ppmuRange, double delayUs);

        #endregion Methods
    }
}
