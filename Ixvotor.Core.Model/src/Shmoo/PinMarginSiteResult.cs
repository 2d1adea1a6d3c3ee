/*
 * Records a pass/fail value for each sweep point of one site and renders the results as a text
 * shmoo row. InitializeDic must run first: it keeps the parameters and seeds one zero entry per
 * distinct Roff-shifted sweep value. Set then overwrites entries by that value. ToString wraps a
 * symbol row and a value row in the parameters' begin and end text. Both InitializeDic and
 * ToString throw OperationCanceledException if the token is cancelled during their step loops.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Ixvotor.Core.Model.Shmoo
{
    public class PinMarginSiteResult
    {
        /// <summary>
        /// Set by InitializeDic and read by ToString, so ToString must come after InitializeDic.
        /// </summary>
        PinMarginParameters _pinMarginParameters;

        /// <summary>
        /// 打印时左边填充的空格数
        /// </summary>
        const int PAD_COUNT = 8;

        /// <summary>
        /// 初始化 PinMarginSiteResult
        /// </summary>
        public PinMarginSiteResult()
        {
        }

        /// <summary>
        /// 坐标点的结果
        /// </summary>
        public Dictionary<double, uint> PointsResults { get; set; }

        /// <summary>
        /// 设置结果
        /// 正常是*，Fail是#
        /// </summary>
        /// <param name="xValue"></param>
        /// <param name="res"></param>
        public void Set(double xValue, uint res)
        {
            // Keys are the Roff-shifted, rounded values from GetCoef(step, true). A key that
            // InitializeDic did not seed is added rather than rejected, and it gets its own symbol
            // column in ToString.
            PointsResults[xValue] = res;
        }

        /// <summary>
        /// 初始化字典，要添加所有点的key
        /// 如果key已存在，则重置value
        /// </summary>
        /// <param name="pinMarginParameters"></param>
        /// <param name="token"></param>
        public void InitializeDic(PinMarginParameters pinMarginParameters, CancellationToken token = default)
        {
            this._pinMarginParameters = pinMarginParameters;
            // A fresh dictionary on every call, so results from an earlier sweep are dropped.
            PointsResults = new Dictionary<double, uint>();

            for (int i = 0; i <= pinMarginParameters.SpecStep; i++)
            {
                if (token.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                // Keys include Roff and are rounded, so steps that round to the same value share
                // one entry. With SpecFrom equal to SpecTo, every step maps to SpecFrom + Roff and
                // the dictionary holds a single key.
                double x = pinMarginParameters.GetCoef(i, true);
                if (!PointsResults.ContainsKey(x))
                {
                    PointsResults.Add(x, 0);
                }
                else
                {
                    // Reached only for such repeated keys, which stay at zero.
                    PointsResults[x] = 0;
                }
            }
        }

        /// <summary>
        /// 填充空格
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private string PadStr(object obj)
        {
            decimal d;
            string value;

            // Any value whose text parses as a decimal is reprinted with three decimals, so 0.5
            // becomes 0.500; the symbol strings from ToString pass through unchanged.
            if (decimal.TryParse(obj.ToString(), out d))
            {
                // 如果是数值类型
                value = Convert.ToDouble(obj).ToString("0.000");
            }
            else
            {
                value = obj.ToString();
            }

            // Each column is at least eight characters wide; longer text is kept whole and widens
            // its column.
            return value.PadLeft(PAD_COUNT, ' ');
        }


        public string ToString(int site, CancellationToken token)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(_pinMarginParameters.BeginInfo(site));
            sb.AppendLine();

            // Symbols are written in the dictionary's enumeration order and are meant to line up
            // with the value columns printed below them.
            foreach (var item in PointsResults)
            {
                var x = item.Key;
                var res = item.Value;
                // The point whose key equals Roff exactly shows * for result 0 and # otherwise;
                // every other point shows P for 0 and . otherwise. For example, From -1, To 1,
                // Step 2, Roff 0 gives keys -1, 0, 1; results 1, 0, 1 print as . * .
                string value = x == _pinMarginParameters.Roff ? (res == 0 ? "*" : "#") : (res == 0 ? "P" : ".");
                sb.Append(PadStr(value));
            }

            sb.AppendLine();

            for (int i = 0; i <= _pinMarginParameters.SpecStep; i++)
            {
                if (token.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                // Values are printed without Roff for all SpecStep+1 steps, so this row can have
                // more columns than the symbol row when keys were merged.
                sb.Append(PadStr(_pinMarginParameters.GetCoef(i, false)));
            }

            // The footer begins with a tab and the spec name, which ends the value row's line.
            sb.Append(_pinMarginParameters.EndInfo);
            return sb.ToString();
        }
    }
}
