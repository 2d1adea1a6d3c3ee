/*
 * Holds the settings of one pin-margin sweep and turns them into sweep points and report text.
 * SpecFrom, SpecTo and SpecStep define SpecStep+1 evenly spaced values. GetCoef computes these one
 * at a time, optionally shifted by Roff and rounded to three decimals. BeginInfo and EndInfo
 * supply the header and footer that wrap a site's result rows, so a report is the BeginInfo text,
 * then the rows, then EndInfo.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ixvotor.Core.Model.Shmoo
{
    /// <summary>
    /// pinMargin测试需要的参数
    /// </summary>
    public class PinMarginParameters
    {
        /// <summary>
        /// pattern名
        /// </summary>
        public string PatternName { get; set; }
        /// <summary>
        /// ac时差名
        /// </summary>
        public string ACTimingName { get; set; }
        /// <summary>
        /// The site the sweep runs on.
        /// </summary>
        public int Site { get; set; }
        /// <summary>
        /// 规格起始值
        /// </summary>
        public double SpecFrom { get; set; }
        /// <summary>
        /// 规格终止值
        /// </summary>
        public double SpecTo { get; set; }
        /// <summary>
        /// 规格分割步数
        /// </summary>
        public int SpecStep { get; set; }
        /// <summary>
        /// 规格间隔值
        /// </summary>
        public double Interval
        {
            // The step size is never negative; GetCoef supplies the direction. For example, From
            // 2, To 0, Step 4 gives 0.5. With SpecStep 0 the double division yields Infinity or
            // NaN, but GetCoef then only reaches step 0, which returns SpecFrom without reading
            // Interval.
            get { return Math.Abs(this.SpecTo - this.SpecFrom) / this.SpecStep; }
        }

        /// <summary>
        /// 规格数量
        /// </summary>
        public int AxisCount
        {
            // Both ends are sweep points, so SpecStep 4 gives 5 points.
            get { return SpecStep + 1; }
        }

        /// <summary>
        /// 偏移值
        /// </summary>
        public double Roff { get; set; }

        /// <summary>
        /// 管脚名
        /// </summary>
        public string[] PinNames { get; set; }
        /// <summary>
        /// 规格名，用来打印该规格的实际值
        /// </summary>
        public string SpecName { get; set; } = "Spec";
        /// <summary>
        /// 规格的格式，可以是具体值，也可以是边沿值
        /// </summary>
        public YType SpecType { get; set; } = YType.CompareStrobe;
        /// <summary>
        /// 全局遍历延时步数
        /// </summary>
        public int CellDelay { get; set; } = 5;
        /// <summary>
        /// 测试套名称
        /// </summary>
        public string TestSuiteName { get; set; } = "FC_BSCAN_PM";
        /// <summary>
        /// 规格其实序号与类业务对象的CoefValue的完全对应表
        /// </summary>
        public Dictionary<int, List<int>> Points { get; } = new Dictionary<int, List<int>>();
        /// <summary>
        /// 该pinMargin测试流的打印的日志
        /// </summary>
        public string TestLog { get; set; }

        /// <summary>
        /// Hook delegates held for the sweep flow; this class never invokes them, so leaving them
        /// null has no effect here.
        /// </summary>
        public Action PreSetup { get; set; }
        public Action PrePoint { get; set; }
        public Action PostSetup { get; set; }
        public Action PostPoint { get; set; }

        /// <summary>
        /// 获取需要打印的实际值
        /// </summary>
        /// <param name="step">规格序号</param>
        /// <param name="isAdd">是否加上偏移值</param>
        /// <returns></returns>
        public double GetCoef(int step, bool isAdd)
        {
            // Equal ends or step 0 give SpecFrom directly; otherwise the value moves from SpecFrom
            // toward SpecTo. For example, From 2, To 0, Step 4, step 3 gives 2 - 3*0.5 = 0.5.
            // Steps above SpecStep are not clamped and go past SpecTo.
            var res = SpecFrom == SpecTo || step == 0
                ? SpecFrom : SpecFrom + (SpecFrom < SpecTo ? 1 : -1) * step * Interval;

            if (!isAdd)
            {
                // PinMarginSiteResult relies on this three-decimal rounding when it uses these
                // values as dictionary keys and prints them as 0.000.
                return Math.Round(res, 3);
            }
            else
            {
                // Roff is added before rounding, so with Roff 0.25 the example above gives 0.75.
                return Math.Round(res + Roff, 3);
            }
        }



        /// <summary>
        /// 开始打印的内容
        /// </summary>
        /// <returns></returns>
        public StringBuilder BeginInfo(int site)
        {
            // The site comes from the argument rather than the Site property, so one parameter
            // object can head reports for several sites.
            var sb = new StringBuilder();
            sb.AppendLine("PinMargin_test_begin");
            sb.AppendLine("Testsuite: " + TestSuiteName);
            sb.AppendLine("Pattern: " + PatternName);
            sb.AppendLine($"Site: {site}");

            sb.AppendLine();
            sb.AppendLine($"Roff: {Roff} ns");
            sb.AppendLine($"SpecFrom: {SpecFrom} ns");
            sb.AppendLine($"SpecTo: {SpecTo} ns");
            sb.AppendLine($"SpecStep: {SpecStep}");
            sb.AppendLine();
            // Opens the result-row block that EndInfo closes; the caller writes the rows in
            // between.
            sb.AppendLine("char_result_row_begin");
            return sb;
        }

        /// <summary>
        /// 结束打印的内容
        /// </summary>
        public StringBuilder EndInfo
        {
            get
            {
                // A new builder is made on every read, so each access returns separate text.
                var sbEnd = new StringBuilder();
                // The tab and label have no line break before them, so they end whatever line the
                // caller wrote last, which is the value row in PinMarginSiteResult.
                sbEnd.AppendLine("\t" + SpecName);
                sbEnd.AppendLine("char_result_row_end");
                sbEnd.AppendLine();
                sbEnd.AppendLine("PinMargin_test_end");

                return sbEnd;
            }
        }
    }
}
