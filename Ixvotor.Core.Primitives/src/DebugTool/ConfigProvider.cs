/*
 * Loads one .NET configuration file from a caller-given path and serves its appSettings values by
 * key. The constructor opens the file once and keeps the resulting Configuration, so each GetValue
 * reads that snapshot. A missing file fails at construction, and a missing key fails at lookup.
 */
using NLog;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;

namespace Ixvotor.Core.Primitives.DebugTool
{
    public class ConfigProvider
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private Configuration _config;
        private string _xmlFilePath = "";

        public ConfigProvider(string path)
        {
            _xmlFilePath = path;
            _config = InitializeConfig(path);
        }

        /// <summary>
        /// Maps the path as the exe configuration file with user level None, so values come from
        /// this file rather than the running program's own config.
        /// </summary>
        private Configuration InitializeConfig(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File Not Exist! Path=" + path);
            }

            var configFileMap = new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            };
            return ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
        }


        public string GetValue(string key)
        {
            // On a miss, the logged text and the thrown text both list every existing key, one per
            // line.
            if (!_config.AppSettings.Settings.AllKeys.Contains(key))
            {
                string log = "Key not Exist! [Settings Key:" + key + "  FilePath: " + _xmlFilePath + "]\n";
                StringBuilder stringBuilder = new StringBuilder("DebugToolConfig Keys=");
                foreach (var xmlKey in _config.AppSettings.Settings.AllKeys)
                {
                    stringBuilder.Append(xmlKey).Append("\n");
                }
                logger.Error(log + stringBuilder.ToString());
                throw new SettingsPropertyNotFoundException(log + stringBuilder.ToString());
            }
            // Found values are trimmed of surrounding whitespace.
            return _config.AppSettings.Settings[key].Value.Trim();
        }

    }
}
