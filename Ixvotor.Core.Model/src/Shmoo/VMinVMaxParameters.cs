/*
 * Holds the settings and result of a one-axis sweep that finds the widest passing range of a spec
 * value. GetCoef gives the rounded value at each step, and DicResult collects the error count per
 * value for each site. GetValue picks the longest run of passing values to set VMin and VMax.
 * EndInfo calls GetValue, so IsContinuous and the printed limits reflect DicResult only after it
 * has run.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace Ixvotor.Core.Model.Shmoo
{
    public class VMinVMaxParameters
    {
        /// <summary>
        /// PATTERN名称
        /// </summary>
        public string PatternName { get; set; }

        public string TestSuiteName { get; set; } = "FC_BSCAN_Vmin";
        /// <summary>
        /// spec
        /// </summary>
        public string SpecName { get; set; } = "Vcoef";
        /// <summary>
        /// spec项类型
        /// </summary>
        public YType SpecType { get; set; } = YType.DPS;
        public string ACTimingName { get; set; }
        /// <summary>
        /// The site the sweep runs on.
        /// </summary>
        public int Site { get; set; }
        /// <summary>
        /// spec起始值
        /// </summary>
        public double SpecFrom { get; set; }
        /// <summary>
        /// spec终止值
        /// </summary>
        public double SpecTo { get; set; }
        /// <summary>
        /// spec步进 1-127
        /// </summary>
        public int SpecStep { get; set; }
        public string[] DPSNames { get; set; }
        public double FloatCoef { get; set; }
        public int StepAgain { get; set; }
        /// <summary>
        /// 梯形的数目
        /// </summary>
        public int AxisCount { get { return SpecStep+1; } }
        public int CellDelay { get; set; } = 5;
        /// <summary>
        /// 测试完成|最终结果
        /// </summary>
        public Dictionary<int, Dictionary<double, uint>> DicResult { get; set; } = new Dictionary<int, Dictionary<double, uint>>();
        public Dictionary<int,List<int>> Points
        {
            get
            {
                // Maps each count to 1 when it is zero and to 0 otherwise, in the order each inner
                // dictionary yields its entries.
                return DicResult.ToDictionary(item =>item.Key,item=>item.Value.Select(x=>x.Value==0?1:0).ToList());
            }
        }

        public bool IsContinuous
        {
            get
            {
                // False when VMin and VMax cover the whole swept range, whichever way it runs;
                // otherwise true only if neither is zero. For example, From 0.8 To 1.2 in 4 steps
                // spans 0.8..1.2, so VMin 0.8 and VMax 1.2 give false, while 0.9 and 1.1 give
                // true.
                if ((VMin == Math.Min(GetCoef(0), GetCoef(SpecStep))) && (VMax == Math.Max(GetCoef(0), GetCoef(SpecStep))))
                {
                    return false;
                }
                if (VMin!=0&&VMax!=0)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// 超时分析需加这几行代码
        /// </summary>
        public string TestLog { get; set; }
        public Action PreSetup { get; set; }
        public Action PrePoint { get; set; }
        public Action PostSetup { get; set; }
        public Action PostPoint { get; set; }
        /// <summary>
        /// Vmin值
        /// </summary>
        public double VMin { get; set; }
        /// <summary>
        /// Vmax值
        /// </summary>
        public double VMax { get; set; }
        /// <summary>
        /// A SpecStep of 0 makes this infinite or NaN.
        /// </summary>
        public double Interval { get { return Math.Abs(SpecTo - SpecFrom) / SpecStep; } }

        /// <summary>
        /// Steps move from SpecFrom toward SpecTo; for example, from 1.2 to 0.8 in 4 steps, step 1
        /// gives 1.2 - 0.1, rounded to 1.1.
        /// </summary>
        public double GetCoef(int step)
        {
            //书上要求每个梯形小数点后精确到三位
            return Math.Round(SpecFrom == SpecTo || step == 0 ? SpecFrom : SpecFrom + (SpecFrom < SpecTo ? 1 : -1) * step * Interval, 3);
        }

        public StringBuilder BeginInfo(int site)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("VMinVMax_test_begin");
            sb.AppendLine("Testsuite: " + TestSuiteName);
            sb.AppendLine("Pattern: " + PatternName);
            sb.AppendLine(string.Format("Site: {0}", site));
            sb.AppendLine();
            // The current value is always written as 1, not read from any property.
            sb.AppendLine("Cur_V_SPEC_value: " + SpecName + "=1");
            sb.AppendLine(string.Format("SpecFrom: {0}", SpecFrom));
            sb.AppendLine(string.Format("SpecTo: {0}", SpecTo));
            sb.AppendLine(string.Format("SpecStep: {0}", SpecStep));
            sb.AppendLine();
            sb.AppendLine("char_result_row_begin");
            return sb;

        }

        public StringBuilder EndInfo(int site)
        {
            // Runs GetValue first, so writing the footer also updates VMin and VMax.
            GetValue(site);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("Vmin: {0}", VMin));
            sb.AppendLine(string.Format("Vmax: {0}", VMax));
            sb.AppendLine("char_result_row_end");
            sb.AppendLine();
            sb.AppendLine("VMinVMax_test_end");
            return sb;
        }

        /// <summary>
        /// Walks the site's results in ascending spec order and keeps the longest run of
        /// consecutive zero-error points, measured as last minus first value. A later run must be
        /// strictly longer to win, so ties keep the lower run. For example, 0.8:0, 0.9:0, 1.0:3,
        /// 1.1:0, 1.2:0, 1.3:0 gives VMin 1.1 and VMax 1.3. With no passing point both become 0.
        /// With an empty DicResult they keep their old values, and a site missing from a non-empty
        /// DicResult throws KeyNotFoundException.
        /// </summary>
        public void GetValue(int site)
        {
            if (DicResult.Count == 0)
            {
                return;
            }
            //先排序
            SortedDictionary<double, uint> sortedDic = new SortedDictionary<double, uint>(DicResult[site]);

            bool bIsBegin = false;
            double firstValue = 0;
            double lastValue = 0;


            double validfirstValue = 0;
            double validlastValue = 0;
            bool bFound = false;


            foreach (var p in sortedDic)
            {
                uint index = p.Value;
                if (index == 0)
                {
                    if (bIsBegin == false)
                    {
                        bIsBegin = true;
                        firstValue = p.Key;
                        lastValue = p.Key;
                    }
                    else
                    {
                        lastValue = p.Key;
                    }
                }
                else
                {
                    if (bIsBegin == true)
                    {
                        if (!bFound || lastValue - firstValue > validlastValue - validfirstValue)
                        {
                            bFound = true;
                            validfirstValue = firstValue;
                            validlastValue = lastValue;
                        }
                    }
                    bIsBegin = false;
                }
            }

            // Closes a run that reaches the highest value, since the loop only ends a run on a
            // failing point.
            if (bIsBegin == true)
            {
                if (!bFound || lastValue - firstValue > validlastValue - validfirstValue)
                {
                    bFound = true;
                    validfirstValue = firstValue;
                    validlastValue = lastValue;
                }
            }
            VMin = validfirstValue;
            VMax = validlastValue;
        }
    }
}
