/*
 * Parses a force-offset CSV into byte commands per DNA. The first ten lines are key/value header
 * rows, of which DNA, SNID and IP are used. Rows from index 11 onward are channel, gain, offset,
 * range and mode. Rows whose channel contains PS go to DPS groups and the others to PPMU groups,
 * grouped by range and mode. After parsing, each group builds its bytes, which GetPPMUBytes and
 * GetDPSBytes then read. ReadOffsetFile must run first.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;

using Ixvotor.Core.Common;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Offset;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Core.Primitives.Service.System
{
    /// <summary>
    /// 强制偏移文件解析处理类
    /// </summary>
    public class ForceOffsetCmdParser
    {
        #region private  field

        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private const string SUPPLY_FLAG = "PS";
        private const int SLOT_INFO_START = 0;
        /// <summary>
        /// Exclusive bound: header rows are indexes 0 to 9, and index 10 is read by neither loop.
        /// </summary>
        private const int SLOT_INFO_END = 10;
        private const int SLOT_OFFSET_START = 11;
        /// <summary>
        /// Keyed by DNA value; ReadOffsetFile clears it before each parse of an existing file.
        /// </summary>
        private Dictionary<string, ForceOffsetInfo> _dicOffsetData = new Dictionary<string, ForceOffsetInfo>();

        #endregion

        #region Ctor
        public ForceOffsetCmdParser()
        {

        }
        #endregion

        #region Private Methods

        /// <summary>
        /// 获取DNA码信息
        /// </summary>
        /// <param name="dataMsg"></param>
        /// <returns></returns>
        private string GetSlotInfo(string[] dataMsg)
        {
            // Until a DNA row adds an entry, SNID and IP rows find no entry and are dropped.
            string tempKey = "";
            for (int i = SLOT_INFO_START; i < SLOT_INFO_END; i++)
            {
                // Each of the first ten lines needs a comma; a shorter line or file throws
                // IndexOutOfRangeException.
                string[] items = dataMsg[i].Split(',');
                string value = items[1].Trim();
                // Keys match case-insensitively, and unknown keys are ignored.
                switch (items[0].Trim().ToUpper())
                {
                    case "DNA":
                        tempKey = value;
                        if (!_dicOffsetData.ContainsKey(tempKey))
                        {
                            _dicOffsetData.Add(tempKey, new ForceOffsetInfo());
                        }
                        break;

                    case "SNID":
                        if (_dicOffsetData.ContainsKey(tempKey))
                        {
                            _dicOffsetData[tempKey].SnId = value;
                        }
                        break;

                    case "IP":
                        if (_dicOffsetData.ContainsKey(tempKey))
                        {
                            _dicOffsetData[tempKey].IP = value;
                        }
                        break;
                }
            }
            // If several DNA rows appear, the last one is returned, while earlier entries remain
            // in the dictionary.
            return tempKey;
        }

        /// <summary>
        /// 获取偏移量
        /// </summary>
        /// <param name="dataMsg"></param>
        /// <param name="dnaKey"></param>
        private void GetOffsetInfo(string[] dataMsg, string dnaKey)
        {
            // Each row needs five comma-separated fields, or indexing throws.
            for (int i = SLOT_OFFSET_START; i < dataMsg.Length; i++)
            {
                string[] items = dataMsg[i].Split(',');
                string channelInfo = items[0].Trim().ToUpper();
                string gainInfo = items[1].Trim();
                string offsetInof = items[2].Trim();
                // The range text gets a leading underscore before being converted to the range
                // enum.
                string rangeInfo = "_" + items[3].Trim();
                string modeInfo = items[4].Trim();
                OffsetValueData offsetValuedata = new OffsetValueData();
                // Invariant culture makes the dot the decimal separator regardless of machine
                // locale.
                offsetValuedata.Gain = Convert.ToDouble(gainInfo, CultureInfo.InvariantCulture);
                offsetValuedata.Offset = Convert.ToDouble(offsetInof, CultureInfo.InvariantCulture);
                // The match uses Contains on the upper-cased text, so ps3 and PS3 both count as
                // DPS channel 3.
                if (channelInfo.Contains(SUPPLY_FLAG))
                {
                    //DPS
                    offsetValuedata.Channel = Convert.ToInt32(channelInfo.Replace(SUPPLY_FLAG, ""));
                    DpsIRange dpsRange = rangeInfo.ToEnum<DpsIRange>();
                    DPSOffsetMode offsetMode = modeInfo.ToEnum<DPSOffsetMode>();
                    // Rows with an existing range and mode pair join that group; a new pair
                    // creates a group, so group order follows first appearance in the file.
                    int dpsDataIndex = _dicOffsetData[dnaKey].DPSRangeDatas.FindIndex(t => t.Range.Equals(dpsRange) && t.Mode.Equals(offsetMode));
                    if (dpsDataIndex >= 0)
                    {
                        _dicOffsetData[dnaKey].DPSRangeDatas[dpsDataIndex].OffsetValueDatas.Add(offsetValuedata);
                    }
                    else
                    {
                        DPSRangeData dpsRangeData = new DPSRangeData();
                        dpsRangeData.Range = dpsRange;
                        dpsRangeData.Mode = offsetMode;
                        dpsRangeData.OffsetValueDatas.Add(offsetValuedata);
                        _dicOffsetData[dnaKey].DPSRangeDatas.Add(dpsRangeData);
                    }
                }
                else
                {
                    //PPMU
                    offsetValuedata.Channel = Convert.ToInt32(channelInfo);
                    PpmuIRange ppmuRange = rangeInfo.ToEnum<PpmuIRange>();
                    PPMUOffsetMode offsetMode = modeInfo.ToEnum<PPMUOffsetMode>();
                    // Same grouping as the DPS branch, applied to PPMU range and mode pairs.
                    int ppmuDataIndex = _dicOffsetData[dnaKey].PPMURangeDatas.FindIndex(t => t.Range.Equals(ppmuRange) && t.Mode.Equals(offsetMode));
                    if (ppmuDataIndex >= 0)
                    {
                        _dicOffsetData[dnaKey].PPMURangeDatas[ppmuDataIndex].OffsetValueDatas.Add(offsetValuedata);

                    }
                    else
                    {
                        PPMURangeData ppmuRangeData = new PPMURangeData();
                        ppmuRangeData.Range = ppmuRange;
                        ppmuRangeData.Mode = offsetMode;
                        ppmuRangeData.OffsetValueDatas.Add(offsetValuedata);
                        _dicOffsetData[dnaKey].PPMURangeDatas.Add(ppmuRangeData);
                    }
                }
            }
        }

        /// <summary>
        /// 通讯格式组装
        /// </summary>
        /// <param name="dnaKey"></param>
        private void SetOffsetValueBytes(string dnaKey)
        {
            foreach (var item in _dicOffsetData[dnaKey].PPMURangeDatas)
            {
                // Called on every group before the getters read OffsetValueBytes; the return value
                // is not used.
                item.GetOffsetValueBytes();
            }
            foreach (var item in _dicOffsetData[dnaKey].DPSRangeDatas)
            {
                item.GetOffsetValueBytes();
            }
        }

        #endregion

        #region Public Methods

        public void ReadOffsetFile(string path)
        {
            // A missing file returns before Clear, so data from an earlier read stays available.
            if (!File.Exists(path))
            {
                logger.Warn("ReadOffsetFile:该文件或路径不存在，Path=" + path);
                return;
            }
            _dicOffsetData.Clear();
            string[] offsetMsg = File.ReadAllLines(path);
            string dnaKey = GetSlotInfo(offsetMsg);
            GetOffsetInfo(offsetMsg, dnaKey);
            // Indexes the dictionary directly, so a file without a DNA row throws
            // KeyNotFoundException here.
            SetOffsetValueBytes(dnaKey);
            if (logger.IsDebugEnabled && _dicOffsetData.ContainsKey(dnaKey))
            {
                logger.Debug(_dicOffsetData[dnaKey].LogMsg);
            }
        }

        public bool IsExistDna(string dnaKey)
        {
            if (_dicOffsetData.ContainsKey(dnaKey))
            {
                return true;
            }
            return false;
        }

        public List<byte[]> GetPPMUBytes(string dnaKey)
        {
            List<byte[]> ppmuBytes = new List<byte[]>();
            // An unknown DNA yields an empty list. A new list is built on each call, so callers
            // can append to it, as DCSettingCommandFactory does.
            if (_dicOffsetData.ContainsKey(dnaKey))
            {
                foreach (var item in _dicOffsetData[dnaKey].PPMURangeDatas)
                {
                    ppmuBytes.Add(item.OffsetValueBytes);
                }
            }
            return ppmuBytes;
        }

        public List<byte[]> GetDPSBytes(string dnaKey)
        {
            List<byte[]> dpsBytes = new List<byte[]>();
            if (_dicOffsetData.ContainsKey(dnaKey))
            {
                foreach (var item in _dicOffsetData[dnaKey].DPSRangeDatas)
                {
                    dpsBytes.Add(item.OffsetValueBytes);
                }
            }
            return dpsBytes;
        }

        public Dictionary<string, ForceOffsetInfo> GetDicOffsetData()
        {
            // Returns the parser's own dictionary, so changes made by the caller affect later
            // getter calls.
            return _dicOffsetData;
        }

        #endregion
    }
}
