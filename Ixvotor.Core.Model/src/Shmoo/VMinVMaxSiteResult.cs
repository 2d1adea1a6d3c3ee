/*
 * Keeps the error count for each spec value of one site's VMin/VMax sweep and writes it as two
 * aligned text lines. InitializeDic stores the parameters and sets a zero count for every step
 * value. Set records counts, and ToString needs InitializeDic to have run first.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Ixvotor.Core.Model.Shmoo
{
    public class VMinVMaxSiteResult
    {
        private VMinVMaxParameters _vMinVMaxParameters;
        private const int PAD_COUNT = 8;
        public VMinVMaxSiteResult()
        {

        }
        public Dictionary<double, uint> PointsResults { get; set; }

        public void Set(double xValue, uint res)
        {
            // The indexer adds the value if it is not yet a key, so values outside the initialized
            // steps become extra cells.
            PointsResults[xValue] = res;
        }

        public void InitializeDic(VMinVMaxParameters vMinVMaxParameters,CancellationToken token = new CancellationToken())
        {
            _vMinVMaxParameters=vMinVMaxParameters;
            PointsResults = new Dictionary<double, uint>();
            for (int i = 0; i <=vMinVMaxParameters.SpecStep; i++)
            {
                if (token.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                // Steps that round to the same value share one key, so the dictionary can hold
                // fewer entries than SpecStep + 1.
                double xCoef =vMinVMaxParameters.GetCoef(i);
                if (!PointsResults.ContainsKey(xCoef))
                {
                    PointsResults.Add(xCoef, 0);
                }
                else
                {
                    PointsResults[xCoef] = 0;
                }
            }
        }

        /// <summary>
        /// 用于对齐
        /// </summary>
        string PadStr(object obj)
        {
            if (decimal.TryParse(obj.ToString(), out _))
            {
                return Convert.ToDouble(obj).ToString("0.000").PadLeft(PAD_COUNT, ' ');
            }

            return obj.ToString().PadLeft(PAD_COUNT, ' ');
        }
        /// <summary>
        /// 写入文件
        /// </summary>
        public string ToString(CancellationToken token)
        {
            StringBuilder sb = new StringBuilder();
            // First line: P for zero errors and . otherwise, in dictionary order. Second line: the
            // value of each step, followed by a tab and SpecName.
            foreach (var item in PointsResults)
            {
                var errorCount = item.Value;
                if (errorCount == 0)
                {
                    sb.Append(PadStr("P"));
                }
                else
                {
                    sb.Append(PadStr("."));
                }
            }

            sb.AppendLine();

            for (int i = 0; i <= _vMinVMaxParameters.SpecStep; i++)
            {
                if (token.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                sb.Append(PadStr(_vMinVMaxParameters.GetCoef(i)));
            }

            sb.AppendLine("\t" + _vMinVMaxParameters.SpecName);

            return sb.ToString();
        }

    }
}
