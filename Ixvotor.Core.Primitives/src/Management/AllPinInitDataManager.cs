using System;
using System.Globalization;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// Init values of every pin: the ADC code that reads as zero, one value per channel (index 0 is
    /// channel 1), kept under a key. A DPS or PPMU measure key is "DPS_{mode}_{iRange}_{vRange}" or
    /// "PPMU_{mode}_{iRange}_{vRange}"; other keys are named by their user (DPSInitValue,
    /// DPSGainInitValue).
    /// <para>Read once from <see cref="AppSettings.InitValuePath"/>: each file "{key}.csv" holds
    /// lines "channel,value"; other lines (a header) are skipped. A key without data reads as
    /// <see cref="DEFAULT_INIT_VALUE"/> for every channel.</para>
    /// </summary>
    public class AllPinInitDataManager
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Init value of a channel without data, the one the DPS measure uses when it has none
        /// (22.412 V keeps the subtraction from going negative).
        /// </summary>
        public const double DEFAULT_INIT_VALUE = 22412;

        private const string FILE_EXTENSION = ".csv";

        private readonly ConcurrentDictionary<string, double[]> _initValues = new ConcurrentDictionary<string, double[]>();

        /// <summary>
        /// Number of channels of a key without data: the largest channel number of the slot.
        /// </summary>
        public int ChannelCount { get; }

        public AllPinInitDataManager(string initValuePath, int channelCount)
        {
            ChannelCount = channelCount;
            Load(initValuePath);
        }

        #region Public Methods

        public double[] Get(DpsMode mode, DpsIRange iRange, VRange vRange)
        {
            return Get(GetKey("DPS", mode, iRange, vRange));
        }

        public double[] Get(PpmuMode mode, PpmuIRange iRange, VRange vRange)
        {
            return Get(GetKey("PPMU", mode, iRange, vRange));
        }

        /// <summary>
        /// The values stored under key, or <see cref="DEFAULT_INIT_VALUE"/> for every channel.
        /// </summary>
        public double[] Get(string key)
        {
            if (_initValues.TryGetValue(key, out var values))
            {
                return values;
            }
            return Enumerable.Repeat(DEFAULT_INIT_VALUE, ChannelCount).ToArray();
        }

        public double GetInitValueByChannelNo(DpsMode mode, DpsIRange iRange, VRange vRange, int channelNo)
        {
            return GetByChannelNo(Get(mode, iRange, vRange), channelNo);
        }

        public double GetInitValueByChannelNo(PpmuMode mode, PpmuIRange iRange, VRange vRange, int channelNo)
        {
            return GetByChannelNo(Get(mode, iRange, vRange), channelNo);
        }

        public void Update(string key, double[] values)
        {
            _initValues[key] = values;
        }

        /// <summary>
        /// Removes and returns the values stored under key; null when there are none.
        /// </summary>
        public double[] TryRemove(string key)
        {
            _initValues.TryRemove(key, out var values);
            return values;
        }

        #endregion

        #region Private Methods

        private static string GetKey(string instrument, Enum mode, Enum iRange, VRange vRange)
        {
            return $"{instrument}_{mode}_{iRange}_{vRange}";
        }

        private static double GetByChannelNo(double[] values, int channelNo)
        {
            return channelNo >= 1 && channelNo <= values.Length ? values[channelNo - 1] : DEFAULT_INIT_VALUE;
        }

        private void Load(string initValuePath)
        {
            if (!Directory.Exists(initValuePath))
            {
                logger.Debug("AllPinInitDataManager: no init value folder {0}", initValuePath);
                return;
            }
            foreach (var file in Directory.GetFiles(initValuePath, "*" + FILE_EXTENSION))
            {
                var channelValues = new SortedDictionary<int, double>();
                foreach (var line in File.ReadAllLines(file))
                {
                    var items = line.Split(',');
                    if (items.Length >= 2 && int.TryParse(items[0].Trim(), out int channel) && channel >= 1
                        && double.TryParse(items[1].Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double value))
                    {
                        channelValues[channel] = value;
                    }
                }
                // Files of other tables in the same folder (FPGADelayConfig) have no such lines.
                if (channelValues.Count == 0)
                {
                    continue;
                }
                var values = Enumerable.Repeat(DEFAULT_INIT_VALUE, Math.Max(ChannelCount, channelValues.Keys.Max())).ToArray();
                foreach (var item in channelValues)
                {
                    values[item.Key - 1] = item.Value;
                }
                _initValues[Path.GetFileNameWithoutExtension(file)] = values;
                logger.Debug("AllPinInitDataManager: {0} init values from {1}", channelValues.Count, file);
            }
        }

        #endregion
    }
}
