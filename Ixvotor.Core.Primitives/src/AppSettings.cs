/*
 * Holds application-wide settings and stores them as indented JSON in AppSettings.json under the
 * settings folder. Resolve loads that file when it exists; otherwise it returns defaults and can
 * write them out. Save and Load are the plain serialize and deserialize steps that Resolve uses.
 * The XML and parameter file paths are not stored; each read derives them from RootPath, so
 * changing the root moves all of them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;
using System;
using System.IO;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Primitives
{
    [DocBrowsable(DocBrowsableState.Never)]
    public class AppSettings
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Override for RootPath. While it is null, the getter falls back to the application data
        /// root. It is never written to JSON.
        /// </summary>
        [JsonIgnore]
        private string _RootPath = null;

        /// <summary>
        /// 数据log中读取Error的行
        /// </summary>
        public bool DatalogReadErrorLine { get; set; } = false;

        public int SlotSyncClockPort { get; set; } = 0;

        /// <summary>
        /// Ixvotor文件数据根目录
        /// </summary>
        [JsonIgnore]
        internal string RootPath
        {
            get
            {
                if (_RootPath != null)
                    return _RootPath;
                return ApplicationDataPath.RootPath;
            }
            set { _RootPath = value; }
        }


        /// <summary>
        /// 持久化通道, default, etc
        /// </summary>
        public string PersistenceChannel { get; set; } = "default";

        /// <summary>
        /// 持久化测试项目名称分隔符
        /// </summary>
        public string DatalogTestNameSeparator { get; set; } = "@";

        /// <summary>
        /// socket保存目录
        /// </summary>
        [JsonProperty("OfflineRecorderPath")]
        public string SocketDumpFolder { get; set; } = "";

        /// <summary>
        /// Because of JsonIgnore, a loaded file always leaves RDP here; only UpdateFrom or direct
        /// assignment changes it at runtime.
        /// </summary>
        [JsonIgnore]
        [JsonConverter(typeof(StringEnumConverter))]
        public SocketDumpMode SocketDumpMode { get; set; } = SocketDumpMode.RDP;

        [JsonConverter(typeof(StringEnumConverter))]
        public SocketDumpData SocketDumpData { get; set; } = SocketDumpData.RAW;

        public string SlotSyncClockIp { get; set; } = "";
        public string Language { get; set; }  = "en-US";
        /// <summary>
        /// Each derived path is recomputed on every access: with root R this gives R/Frequence.xml,
        /// and FPGADelayInfoPath goes one level deeper to R/DPSPPMUParam/FPGADelayConfig.csv.
        /// </summary>
        [JsonIgnore]
        public string FreqXmlFile { get { return Path.Combine(RootPath, "Frequence.xml"); } }
        [JsonIgnore]
        public string CalibrationXmlFile { get { return Path.Combine(RootPath, "Calibration.xml"); } }
        [JsonIgnore]
        public string DebugToolXmlParamPath { get { return Path.Combine(RootPath, "DebugToolConfig.xml"); } }

        [JsonIgnore]
        public string FirmWareVersionConfigPath { get { return Path.Combine(RootPath, "FirmWareVersionConfig.xml"); } }

        /// <summary>
        /// 自检存储DC offset目录
        /// </summary>
        [JsonIgnore]
        public string DCOffsetPath { get { return Path.Combine(RootPath, "SelfCalibration"); } }
        [JsonIgnore]
        public string InitValuePath { get { return Path.Combine(RootPath, "DPSPPMUParam"); } }
        [JsonIgnore]
        public string FPGADelayInfoPath { get { return Path.Combine(RootPath, "DPSPPMUParam", "FPGADelayConfig.csv"); } }
        [JsonIgnore]
        public string ACTimingOffsetInfoPath { get { return Path.Combine(RootPath, "DPSPPMUParam"); } }

        /// <summary>
        /// Copies the stored settings but not the derived paths, which follow from RootPath anyway.
        /// SocketDumpMode is copied even though JSON ignores it.
        /// </summary>
        public void UpdateFrom(AppSettings settings)
        {
            // Reads the source's effective root, so if the source had no override, the fallback
            // root it returned becomes this instance's fixed override.
            RootPath = settings.RootPath;
            PersistenceChannel = settings.PersistenceChannel;
            DatalogReadErrorLine = settings.DatalogReadErrorLine;
            DatalogTestNameSeparator = settings.DatalogTestNameSeparator;
            SocketDumpFolder = settings.SocketDumpFolder;
            SocketDumpMode = settings.SocketDumpMode;
            SocketDumpData = settings.SocketDumpData;
            SlotSyncClockIp = settings.SlotSyncClockIp;
            SlotSyncClockPort = settings.SlotSyncClockPort;
            Language = settings.Language;
        }

        public void Save() => Save(this, GetConfigPath());

        /// <summary>
        /// Creates the settings folder when it is missing, so even a read through Resolve can
        /// create a directory.
        /// </summary>
        static private string GetConfigPath()
        {
            var jsonName = "AppSettings.json";
            var dir = ApplicationDataPath.Settings;
            if (!Directory.Exists(ApplicationDataPath.Settings))
            {
                Directory.CreateDirectory(dir);
            }

            var path = Path.Combine(dir, jsonName);
            return path;
        }

        /// <summary>
        /// A missing file without createIfNotExist returns defaults and writes nothing. Any failure
        /// while locating, reading, parsing or writing is logged and rethrown wrapped in
        /// IxvotorException.
        /// </summary>
        public static AppSettings Resolve(bool createIfNotExist = false)
        {
            var settings = new AppSettings { };

            try
            {
                var configPath = GetConfigPath();
                if (File.Exists(configPath))
                {
                    logger.Info("Load AppSettings from: " + configPath);
                    settings = Load(configPath);
                }
                else if (createIfNotExist)
                {
                    Save(settings, configPath);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Save AppSettings Error!");
                throw new IxvotorException(Level.ERROR, Module.SW, "_00079",ex);
            }

            return settings;

        }

        public static void Save(AppSettings config, string jsonPath)
        {
            // Members marked JsonIgnore, including RootPath, SocketDumpMode and the derived paths,
            // are left out of the written JSON.
            var json = JsonConvert.SerializeObject(config, Formatting.Indented);
            File.WriteAllText(jsonPath,json);
        }

        public static AppSettings Load(string jsonPath)
        {
            var json = File.ReadAllText(jsonPath);
            return JsonConvert.DeserializeObject<AppSettings>(json);
        }
    }
}
