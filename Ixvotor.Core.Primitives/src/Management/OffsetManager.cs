using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Offset;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Primitives.Service.System;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// Calibration offsets of one slot, read once when created.
    /// <para>DC measure offsets: the measure rows (mode MI or MV) of the slot's self-calibration
    /// file "Dna_{DNA}.csv" in <see cref="AppSettings.DCOffsetPath"/>, the file whose rows the
    /// DC setting loads into the boards (see <see cref="ForceOffsetCmdParser"/>). A mode and range
    /// without rows reads as no correction (an empty table).</para>
    /// <para>AC timing offsets by frequency: lines "minFrequency,maxFrequency,delay" of
    /// <see cref="AC_TIMING_OFFSET_FILE"/> in <see cref="AppSettings.ACTimingOffsetInfoPath"/>
    /// (see <see cref="ACTimingByPeriodRangeOffsetPaser"/>); a frequency outside every row has no
    /// delay.</para>
    /// <para>IR (line resistance) offsets: no source; every table is empty, so no IR correction is
    /// applied.</para>
    /// </summary>
    public class OffsetManager
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public const string AC_TIMING_OFFSET_FILE = "ACTimingByFrequencyRangeOffset.csv";

        private readonly List<DPSRangeData> _dpsRangeDatas = new List<DPSRangeData>();
        private readonly List<PPMURangeData> _ppmuRangeDatas = new List<PPMURangeData>();
        private readonly List<ACTimingByFrequencyRangeOffsetInfo> _acTimingOffsetInfos = new List<ACTimingByFrequencyRangeOffsetInfo>();

        public OffsetManager(AppSettings appSettings, string dna)
        {
            LoadDCOffset(Path.Combine(appSettings.DCOffsetPath, "Dna_" + dna + ".csv"), dna);
            LoadACTimingOffset(Path.Combine(appSettings.ACTimingOffsetInfoPath, AC_TIMING_OFFSET_FILE));
        }

        #region Public Methods

        /// <summary>
        /// Gain and offset of the measure in this mode and range, index 0 is channel 1; empty when
        /// there is no calibration for them.
        /// </summary>
        public DCOffsetInfo[] GetDCOffsetInfos(DpsMode mode, DpsIRange iRange, VRange vRange)
        {
            var offsetMode = mode.IsMeasureVoltage() ? DPSOffsetMode.MV : DPSOffsetMode.MI;
            var rangeData = _dpsRangeDatas.FirstOrDefault(t => t.Range == iRange && t.Mode == offsetMode);
            return ToChannelArray(rangeData?.OffsetValueDatas, () => new DPSDCOffsetInfo(), AllSignalType.Power, offsetMode.ToString(), vRange, iRange);
        }

        /// <summary>
        /// The PPMU form of <see cref="GetDCOffsetInfos(DpsMode, DpsIRange, VRange)"/>.
        /// </summary>
        public DCOffsetInfo[] GetDCOffsetInfos(PpmuMode mode, PpmuIRange iRange, VRange vRange)
        {
            var offsetMode = mode.IsMeasureVoltage() ? PPMUOffsetMode.MV : PPMUOffsetMode.MI;
            var rangeData = _ppmuRangeDatas.FirstOrDefault(t => t.Range == iRange && t.Mode == offsetMode);
            return ToChannelArray(rangeData?.OffsetValueDatas, () => new PPMUDCOffsetInfo(), AllSignalType.IO, offsetMode.ToString(), vRange, iRange);
        }

        /// <summary>
        /// Line resistance of every channel of this signal type; empty, as there is no source.
        /// </summary>
        public IROffsetInfo[] GetIROffset(AllSignalType allSignalType)
        {
            return new IROffsetInfo[0];
        }

        /// <summary>
        /// Delay of the first row whose range holds frequency (bounds included), else 0.
        /// </summary>
        public double GetACTimingOffsetByFrequency(double frequency)
        {
            var info = _acTimingOffsetInfos.FirstOrDefault(t => t.MinFrequency <= frequency && frequency <= t.MaxFrequency);
            return info == null ? 0d : info.Delay;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// One entry per channel from 1 to the largest channel with data, none without a table; a
        /// channel without data gets gain 1 and offset 0.
        /// </summary>
        private static DCOffsetInfo[] ToChannelArray<T>(List<OffsetValueData> datas, Func<DCOffsetInfo<T>> create,
            AllSignalType allSignalType, string mode, VRange vRange, T range)
        {
            if (datas == null)
            {
                return new DCOffsetInfo[0];
            }
            DCOffsetInfo ToInfo(OffsetValueData data)
            {
                var info = create();
                info.Channel = data.Channel;
                info.Gain = data.Gain;
                info.Offset = data.Offset;
                info.AllSignalType = allSignalType;
                info.Mode = mode;
                info.Precision = vRange.ToString();
                info.Range = range;
                return info;
            }
            int count = datas.Count == 0 ? 0 : datas.Max(t => t.Channel);
            var result = new DCOffsetInfo[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = ToInfo(new OffsetValueData { Channel = i + 1, Gain = 1d, Offset = 0d });
            }
            foreach (var data in datas.Where(t => t.Channel >= 1))
            {
                result[data.Channel - 1] = ToInfo(data);
            }
            return result;
        }

        private void LoadDCOffset(string path, string dna)
        {
            if (!File.Exists(path))
            {
                logger.Debug("OffsetManager: no DC offset file {0}", path);
                return;
            }
            var parser = new ForceOffsetCmdParser();
            parser.ReadOffsetFile(path);
            if (!parser.IsExistDna(dna))
            {
                return;
            }
            var offsetInfo = parser.GetDicOffsetData()[dna];
            _dpsRangeDatas.AddRange(offsetInfo.DPSRangeDatas.Where(t => t.Mode == DPSOffsetMode.MI || t.Mode == DPSOffsetMode.MV));
            _ppmuRangeDatas.AddRange(offsetInfo.PPMURangeDatas.Where(t => t.Mode == PPMUOffsetMode.MI || t.Mode == PPMUOffsetMode.MV));
            logger.Debug("OffsetManager: {0} DPS and {1} PPMU measure offset tables from {2}", _dpsRangeDatas.Count, _ppmuRangeDatas.Count, path);
        }

        private void LoadACTimingOffset(string path)
        {
            if (!File.Exists(path))
            {
                logger.Debug("OffsetManager: no AC timing offset file {0}", path);
                return;
            }
            _acTimingOffsetInfos.AddRange(new ACTimingByPeriodRangeOffsetPaser().ParseToListObj(File.ReadAllLines(path)));
        }

        #endregion
    }
}
