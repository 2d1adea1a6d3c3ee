/*
 * Holds the settings for a two-axis shmoo sweep, with helpers that turn step indices into axis
 * values and write the text log around the result grid. X and Y each sweep from a From value to a
 * To value in a given number of steps, so each axis has steps plus one points. GetXCoef and
 * GetYCoef give the rounded value at a step. ShmooSiteResult reads these settings to build and
 * print its grid, placing BeginInfo before the rows and EndInfo after the X axis line.
 * CheckShmooData gathers every missing or invalid setting and throws once.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ixvotor.Core.Model.Shmoo
{
    public class ShmooParameters
    {
        #region 老版本项目数据的向前兼容
        #region DPSNames
        /// <summary>
        /// Plain backing fields with no checks; CheckShmooData requires DPSNames when either axis
        /// is of type DPS.
        /// </summary>
        private string[] dpsNames;
        public string[] DPSNames
        {
            get
            {

                return dpsNames;
            }
            set
            {
                dpsNames = value;
            }
        }
        #endregion
        #region DCLevelName
        private string dCLevelName;
        public string DCLevelName
        {
            get
            {

                return dCLevelName;
            }
            set
            {
                dCLevelName = value;
            }
        }
        #endregion
        #region IsDebugTool
        private bool isDebugTool;
        public bool IsDebugTool
        {
            get
            {

                return isDebugTool;
            }
            set
            {
                isDebugTool = value;
            }
        }
        #endregion
        #region SelectPins
        private string[] selectPins;
        public string[] SelectPins
        {
            get
            {

                return selectPins;
            }
            set
            {
                selectPins = value;
            }
        }
        #endregion
        #region StilPath
        private string stilPath;
        public string StilPath
        {
            get
            {

                return stilPath;
            }
            set
            {
                stilPath = value;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Keyed by name; only the keys and the count are read here, by BeginInfo and
        /// CheckShmooData.
        /// </summary>
        public Dictionary<string, (double FromVddCore, double Vddcore_to)> PatternNames { get; set; } = new Dictionary<string, (double FromVddCore, double Vddcore_to)>();
        public Dictionary<string, (double FromVddCore, double Vddcore_to)> ACTimingNames { get; set; } = new Dictionary<string, (double FromVddCore, double Vddcore_to)>();
        /// <summary>
        /// The site the sweep runs on.
        /// </summary>
        public int Site { get; set; }
        public Dictionary<int, List<List<int>>> Points
        {
            get
            {
                // Rebuilt on every read: each site's flat list in PointsAll is cut into
                // consecutive chunks of YSpecStep + 1 items, by integer division of the index. For
                // example, with YSpecStep 2 a list of seven values becomes items 0–2, 3–5 and 6,
                // so a short last chunk is kept as is.
                return PointsAll.ToDictionary(pair => pair.Key, pair => pair.Value
                    .Select((value, index) => new { value, index })
                    .GroupBy(x => x.index / (YSpecStep + 1))
                    .Select(g => g.Select(x => x.value).ToList()).ToList());
            }
        }
        /// <summary>
        /// Get-only and never replaced, so callers fill it per site through the dictionary itself.
        /// </summary>
        public Dictionary<int,List<int>> PointsAll { get; } = new Dictionary<int, List<int>>() ;

        /// <summary>
        /// shmoo查找方式：
        /// X:沿X轴从左至右寻找；
        /// Y:沿Y轴自下而上寻找；
        /// XY:先沿X轴，找到一个通过值后，一直测下去，直到Y范围结束,然后在继续沿X轴寻找，知道通过值已经全面寻找到边界点
        /// </summary>
        public PatternSearchMode PatternSearchMode { get; set; } = PatternSearchMode.Y;
        public int CellDelay { get; set; } = 5;
        /// <summary>
        /// Both ends of the range are points, so 32 steps give 33 points.
        /// </summary>
        public int XAxisCount { get { return XSpecStep + 1; } }
        public int YAxisCount { get { return YSpecStep + 1; } }
        public string TestLog { get; set; }
        /// <summary>
        /// JsonIgnore keeps this handler, like the Pre/Post delegates below, out of Json.NET
        /// serialization.
        /// </summary>
        [JsonIgnore]
        public EventHandler<List<ShmooToolSliceResult>> EventResult { get; set; }
        public string TestSuiteName { get; set; } = "FC_BSCAN_SHM";
        public string XSpecName { get; set; }
        public XType XType { get; set; }

        [Obsolete]
        public double XSpecValue { get; set; }
        public double XSpecFrom { get; set; }
        public double XSpecTo { get; set; } = 3;
        /// <summary>
        /// X轴步正值
        /// </summary>
        public int XSpecStep { get; set; } = 32;
        public string[] X_DUT_PinNames { get; set; }
        /// <summary>
        /// Width of one step, taken from the absolute span so direction does not matter; with From
        /// 0, To 3 and Step 32 it is 0.09375. A Step of 0 makes this infinite or NaN.
        /// </summary>
        public double XInterval { get { return Math.Abs(XSpecTo - XSpecFrom) / XSpecStep; } }
        /// <summary>
        /// 当前X值
        /// </summary>
        public double XCurValue { get; set; } = 1;

        /// <summary>
        ///  y的oc值，仅仅为了兼容，实际使用 ySpecFrom
        /// </summary>

        [Obsolete]
        public double YSpecValue { get; set; }
        public string YSpecName { get; set; }
        public YType YType { get; set; }


        /// <summary>
        /// Holds the value as set. The getter rounds to three decimals, so YSpecFrom, YInterval and
        /// GetYCoef all use the rounded value, whereas the X bounds are not rounded.
        /// </summary>
        private double ySpecForm;
        /// <summary>
        /// Y轴开始值
        /// </summary>
        public double YSpecFrom
        {
            get
            {
                return Math.Round(this.ySpecForm, 3);
            }
            set
            {
                this.ySpecForm = value;
            }
        }
        private double ySpecTo = 5000;
        public double YSpecTo
        {
            get
            {
                return Math.Round(this.ySpecTo, 3);
            }
            set
            {
                this.ySpecTo = value;
            }
        }
        /// <summary>
        /// Y轴步正值
        /// </summary>
        public int YSpecStep { get; set; } = 50;
        public string[] Y_DUT_PinNames { get; set; }
        /// <summary>
        /// Uses the rounded Y bounds; with the defaults 0 to 5000 in 50 steps it is 100.
        /// </summary>
        public double YInterval { get { return Math.Abs(YSpecTo - YSpecFrom) / YSpecStep; } }
        /// <summary>
        /// 当前Y值
        /// </summary>
        public double YCurValue { get; set; } = 1;

        public List<ShmooToolSliceResult> ShmooToolSliceResult = new List<ShmooToolSliceResult>();
        [JsonIgnore]
        public Action PreSetup { get; set; }
        [JsonIgnore]
        public Action PrePoint { get; set; }
        [JsonIgnore]
        public Action PostSetup { get; set; }
        [JsonIgnore]
        public Action PostPoint { get; set; }

        public double GetXCoef(int step)
        {
            return GetCoef(XSpecFrom, XSpecTo, XInterval, step);
        }

        public double GetYCoef(int step)
        {
            return GetCoef(YSpecFrom, YSpecTo, YInterval, step);
        }


        double GetCoef(double form, double to,double interval,int step)
        {
            return Math.Round(form == to || step == 0 ? form : form + (form < to ? 1 : -1) * step * interval, 3);
        }

        public StringBuilder BeginInfo(int site)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("shmoo_test_begin");
            sb.AppendLine("Testsuite: " + TestSuiteName);
            sb.AppendLine("Pattern: "+ PatternNames.Keys?.ToArray()?.FirstOrDefault());
            sb.AppendLine(string.Format("Site: {0}", site));
            sb.AppendLine();
            sb.AppendLine(string.Format("Cur_X_SPEC_value: {0}={1}", XSpecName, XCurValue));
            sb.AppendLine(string.Format("XSpecFrom: {0}", XSpecFrom));
            sb.AppendLine(string.Format("XSpecTo: {0}", XSpecTo));
            sb.AppendLine(string.Format("XSpecStep: {0}", XSpecStep));
            sb.AppendLine();
            sb.AppendLine(string.Format("Cur_Y_SPEC_value: {0}={1}", YSpecName, YCurValue));
            sb.AppendLine(string.Format("YSpecFrom: {0}", YSpecFrom));
            sb.AppendLine(string.Format("YSpecTo: {0}", YSpecTo));
            sb.AppendLine(string.Format("YSpecStep: {0}", YSpecStep));
            sb.AppendLine();
            sb.AppendLine("shmoo_matrix_begin");
            sb.AppendLine(YSpecName??"");
            return sb;
        }

        [JsonIgnore]
        public StringBuilder EndInfo
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("\t" + XSpecName);
                sb.AppendLine("shmoo_matrix_end");
                sb.AppendLine();
                sb.AppendLine("shmoo_test_end");
                return sb;
            }
        }

        /// <summary>
        /// 判断ShmooData数据是否合规
        /// </summary>
        /// <exception cref="FormatException"></exception>
        public void CheckShmooData()
        {
            // All checks run before throwing, so one FormatException lists every problem, one per
            // line. Pins are required for any axis type other than DC or DPS, and DPSNames for any
            // DPS axis; for example, a DPS X axis with null DPSNames and zero Y steps yields two
            // lines.
            bool ok = true;
            StringBuilder sb = new StringBuilder();
            if (PatternNames == null || PatternNames.Count == 0)
            {
                ok = false;
                sb.AppendLine("Shmoo please enter the pattern!");
            }
            if (ACTimingNames == null || ACTimingNames.Count == 0)
            {
                ok = false;
                sb.AppendLine("Shmoo please enter the ACTiming!");
            }
            if (XSpecStep <= 0 || YSpecStep <= 0)
            {
                ok = false;
                sb.AppendLine("Step must be greater than 0!");
            }

            if (XType != XType.DC && XType != XType.DPS&&X_DUT_PinNames==null)
            {
                ok = false;
                sb.AppendLine(string.Format("XType:{0}needs to select pins, please enter the parameter: X_DUT_PinNames!", XType));
            }
            if (YType != YType.DC && YType != YType.DPS && Y_DUT_PinNames == null)
            {
                ok = false;
                sb.AppendLine(string.Format("YType:{0}needs to select pins, please enter the parameter: Y_DUT_PinNames!", YType));
            }
            if (XType==XType.DPS && DPSNames == null)
            {
                ok = false;
                sb.AppendLine(string.Format("XType:{0}, please enter the parameter: DPSNames!", XType));
            }
            if (YType == YType.DPS && DPSNames == null)
            {
                ok = false;
                sb.AppendLine(string.Format("YType:{0}, please enter the parameter: DPSNames!", YType));
            }
            if (!ok)
            {
                throw new FormatException(sb.ToString());
            }

        }
    }
}
