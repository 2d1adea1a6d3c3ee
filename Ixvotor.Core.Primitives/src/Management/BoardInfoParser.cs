/*
 * Reads board information lines of the form "header: value" and records a voltage gain pair, a
 * part number and a VT resistance mode from them. The constructor fills the part-number table
 * first and then parses the lines, so GetDCVersion can look up the DPS and PPMU versions for the
 * part number that was read. A line that does not split into exactly two parts on ':' makes the
 * constructor log and throw. State set by earlier lines stays set when that happens.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixvotor.Core.Globalization;
using Module = Ixvotor.Core.Globalization.Module;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.VT;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// 卡槽信息解析定义类
    /// </summary>
    public class BoardInfoParser
    {
        #region private variable 

        private const int DEFAULT_DATA_LENGTH = 2;

        /// <summary>
        /// 电压VIH增益
        /// </summary>
        public double VIHGain { get { return this._VIHGain; } }

        /// <summary>
        /// 电压VIL增益
        /// </summary>
        public double VILGain { get { return this._VILGain; } }

        /// <summary>
        /// Keeps the enum's default value unless a vtresistancemode line is parsed.
        /// </summary>
        public VTResistanceMode VTResistanceMode;

        /// <summary>
        /// Set to true only when a voltageversion line was parsed, which tells callers the gains
        /// came from the text rather than the 1.0 defaults.
        /// </summary>
        public bool IsUpdate { get; set; }

        /// <summary>
        /// True only when the last vtresistancemode line named 100K or 10K.
        /// </summary>
        public bool IsUpdateVTResistanceMode { get; set; }

        /// <summary>
        /// 电压VIH增益
        /// </summary>
        private double _VIHGain { get; set; } = 1.0;

        /// <summary>
        /// 电压VIL增益
        /// </summary>
        private double _VILGain { get; set; } = 1.0;

        /// <summary>
        /// 解析到的板卡信息
        /// </summary>
        /// <param name="parserMsg"></param>
        public BoardInfoParser(string[] parserMsg)
        {
            // Initialize must run before GetDCVersion can be called, because it builds the
            // part-number table that GetDCVersion reads.
            Initialize();          
            Parser(parserMsg);
        }

        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private const string VOLTAGE_VERSION_FLAG = "voltageversion";


        /// <summary>
        /// 获取DC相关版本信息
        /// </summary>
        /// <returns></returns>
        public (DpsVersion, PpmuVersion) GetDCVersion()
        {
            (DpsVersion, PpmuVersion) HarwareVersions;
            // The part number is upper-cased before the lookup, so "sc523m009" finds the
            // "SC523M009" entry. An unknown or absent part number falls through to the defaults
            // below.
            if (_DPSAndPPMUVersionByPNDic.TryGetValue(_PartNumber.ToUpper(), out HarwareVersions))
            {
                logger.Info("Part Number=" + this._PartNumber + ","
                    + "DPS version=" + HarwareVersions.Item1.ToString() + ","
                    + "PPMU version=" + HarwareVersions.Item2.ToString() + ".");
                return HarwareVersions;
            }
            (DpsVersion, PpmuVersion) DefaultHarwareVersions = (DpsVersion.HXSE_128UA, PpmuVersion.VI_Low_Low);
            logger.Info("Part Number=" + this._PartNumber + ","
                    + "default DPS version=" + DefaultHarwareVersions.Item1.ToString() + ","
                    + "default PPMU version=" + DefaultHarwareVersions.Item2.ToString() + " "
                    + "support part number=" + String.Join(",", this._DPSAndPPMUVersionByPNDic.Keys) + ".");
            return DefaultHarwareVersions;
        }

        /// <summary>
        ///  Read Workcard TXT 
        /// </summary>
        const string DCVERSION_HEAD = "partnumber", VT_RESISTANCE_MODE_HEAD = "vtresistancemode";
        /// <summary>
        /// PartNumber
        /// </summary>
        string _PartNumber = "";
        /// <summary>
        /// 解析卡信息
        /// </summary>
        /// <param name="parserMsg"></param>
        private void Parser(string[] parserMsg)
        {
            foreach (var lineText in parserMsg)
            {
                if (string.IsNullOrEmpty(lineText))
                    continue;
                // A value that itself contains ':' gives more than two parts, and a line with no
                // ':' gives one part. Both cases reach the exception branch.
                var resource = lineText.Split(':');
                // Spaces are removed and the header is lower-cased, so "Voltage Version" and
                // "VOLTAGEVERSION" both match "voltageversion".
                var header = resource[0].Replace(" ", "").ToLower();
                if (resource.Length == 2)
                {
                    // Two-part lines with any other header are ignored.
                    if (header == VOLTAGE_VERSION_FLAG)
                    {
                        var voltageScheme = resource[1].Trim().ToLower();
                        // "5.8V" in any letter case sets both gains to 0.89, and any other scheme
                        // resets them to 1.0. A later voltageversion line overrides an earlier
                        // one.
                        this._VIHGain = (voltageScheme == "5.8v") ? 0.89 : 1.0;
                        this._VILGain = (voltageScheme == "5.8v") ? 0.89 : 1.0;
                        this.IsUpdate = true;
                    }
                    else if (header == DCVERSION_HEAD)
                    {
                        _PartNumber = resource[1].Trim();
                    }
                    else if (header == VT_RESISTANCE_MODE_HEAD)
                    {
                        var content = resource[1].Trim();
                        SetVTResistanceMode(content);
                    }
                }
                else
                {
                    // Stops at the first malformed line. Lines parsed before it have already
                    // changed the gains, part number and mode.
                    IxvotorException ex = new IxvotorException(Level.Error, Module.HardwareInstrumentManagement, "_00097", message: lineText);
                    logger.Error(ex);
                    throw ex;
                }
            }
        }

        private void SetVTResistanceMode(string para)
        {
            if (para == null)
                return;
            // Matching is case-insensitive, so "100k" and "100K" choose the same mode.
            switch (para.ToUpper())
            {
                case "100K":
                    VTResistanceMode = VTResistanceMode.HighResistance_100K;
                    IsUpdateVTResistanceMode = true;
                    break;
                case "10K":
                    VTResistanceMode = VTResistanceMode.LowResistance_10K;
                    IsUpdateVTResistanceMode = true;
                    break;
                // An unrecognised value still sets the mode to 10K, but the update flag is false.
                // This lets callers tell it apart from an explicit "10K".
                default:
                    IsUpdateVTResistanceMode = false;
                    VTResistanceMode = VTResistanceMode.LowResistance_10K;
                    break;
            }

        }

        /// <summary>
        ///  Part Number and Board version
        /// </summary>
        private Dictionary<string, (DpsVersion, PpmuVersion)> _DPSAndPPMUVersionByPNDic;

        /// <summary>
        /// Initialize Part Number Dictionary
        /// </summary>
        private void Initialize()
        {
            // Four part numbers are mapped to their DPS and PPMU versions. Keys are stored in
            // upper case to match the upper-cased lookup in GetDCVersion.
            this._DPSAndPPMUVersionByPNDic = new Dictionary<string, (DpsVersion, PpmuVersion)>();
            this._DPSAndPPMUVersionByPNDic["SC524M001"] = (DpsVersion.HXSE_32UA, PpmuVersion.VI_High_PC0);
            this._DPSAndPPMUVersionByPNDic["SC523M009"] = (DpsVersion.HXSE_32UA, PpmuVersion.VI_Low_Low);
            this._DPSAndPPMUVersionByPNDic["SC523M012"] = (DpsVersion.HXSE_128UA, PpmuVersion.VI_High_PC0);
            this._DPSAndPPMUVersionByPNDic["SC523M008"] = (DpsVersion.HXSE_128UA, PpmuVersion.VI_Low_Low);
        }
        #endregion
    }
}
