using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using NLog;
using Ixvotor.Core.Common;
using Ixvotor.Core.Data.Flow;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Xml;
using Ixvotor.Core.Primitives.DebugTool;
using Ixvotor.Core.Primitives.Management;
using Ixvotor.Core.Primitives.Service.CoreApi;
using Ixvotor.Core.Primitives.Service.Pattern;
using Ixvotor.Core.Primitives.Service.Shmoo;

namespace Ixvotor.Core.Primitives
{
    /// <summary>
    /// Flow-wide state over a filled (queried and evaluated) FlowCatalog and the AppSettings. The
    /// caller creates it after filling the catalog, then one <see cref="FlowRunnerContext"/> per
    /// slot, and disposes it when the flow ends.
    /// </summary>
    public class FlowContext : IFlowContext
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <param name="flowCatalog">The filled catalog.</param>
        /// <param name="appSettings">Settings, for example from AppSettings.Resolve().</param>
        /// <param name="rootPath">Data root (Frequence.xml, DebugToolConfig.xml, SelfCalibration,
        /// DPSPPMUParam, Datalog) in place of the application data folder; null keeps the root of
        /// the settings.</param>
        public FlowContext(FlowCatalog flowCatalog, AppSettings appSettings, string rootPath = null)
        {
            if (rootPath != null)
            {
                appSettings.RootPath = rootPath;
            }
            AppSettings = appSettings;
            FlowCatalog = flowCatalog;
            GlobalUserData = new UserDataManager();
            WaitHandler = new WaitHandler(flowCatalog.GetAvailableSlotInfos().Count);
            FrequenceXmlInfos = LoadFrequenceXmlInfos(appSettings.FreqXmlFile, FlowConfiguration.FrequencyVersion);
            EnableWordMap = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            // Both read this context at once: the pattern context the catalog, the debug tool the
            // settings.
            PatternContext = new PatternContext(this);
            ShmooDebugTool = new ShmooDebugTool(this);
            // The flow's compiled patterns, from its workspace; each runner context loads them
            // into its slot.
            PatternLoadDomain.LoadFlow(this, flowCatalog.GetObject<string>(FlowCatalogObject.WORKING_FOLDER) ?? appSettings.RootPath);
        }

        public AppSettings AppSettings { get; }

        public FlowCatalog FlowCatalog { get; }

        public FlowConfiguration FlowConfiguration => FlowCatalog.Configuration;

        /// <summary>
        /// No calibration station: null unless the caller sets one.
        /// </summary>
        public HWCalibrationConnection HWCalibrationConnection { get; set; }

        /// <summary>
        /// No slot sync clock: null unless the caller sets one; disposed with this context.
        /// </summary>
        public ISlotSyncClockConnection SlotSyncClockConnection { get; set; }

        public ChannelMapType ChannelMapType { get; set; } = ChannelMapType.DEFAULT;

        public PatternContext PatternContext { get; }

        public IShmooDebugTool ShmooDebugTool { get; }

        public IObjectProvider GlobalUserData { get; }

        public WaitHandler WaitHandler { get; }

        /// <summary>
        /// The frequency bands of the configured FrequencyVersion from Frequence.xml; empty when
        /// the file is missing.
        /// </summary>
        public List<FrequenceXmlInfo> FrequenceXmlInfos { get; }

        public SoftBinMapInfo PassSoftBin => FlowCatalog.GetDefaultPassSoftBin();

        public int FlowCurrentLoop { get; set; }

        public Dictionary<string, bool> EnableWordMap { get; }

        public void Dispose()
        {
            PatternContext.StopAutoPrehandlePattern();
            SlotSyncClockConnection?.Dispose();
            ((UserDataManager)GlobalUserData).ClearAll();
        }

        /// <summary>
        /// Reads the &lt;Version version=".."&gt; elements under the root of the file and takes
        /// the Levels of the one naming the version (by member or alias name), else of the first.
        /// </summary>
        private static List<FrequenceXmlInfo> LoadFrequenceXmlInfos(string path, FrequencyVersion version)
        {
            if (!File.Exists(path))
            {
                logger.Warn("No frequency table {0}; AC timing periods cannot be set.", path);
                return new List<FrequenceXmlInfo>();
            }
            var serializer = new XmlSerializer(typeof(FrequenceByVersionXmlInfo));
            var versions = XDocument.Load(path).Root.Elements("Version")
                .Select(t => (FrequenceByVersionXmlInfo)serializer.Deserialize(t.CreateReader()))
                .ToList();
            var match = versions.FirstOrDefault(t => IsVersion(t.Version, version)) ?? versions.FirstOrDefault();
            return match?.FrequenceXmlInfos ?? new List<FrequenceXmlInfo>();
        }

        private static bool IsVersion(string text, FrequencyVersion version)
        {
            try
            {
                return EnumEx.Parse<FrequencyVersion>(text, true) == version;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
