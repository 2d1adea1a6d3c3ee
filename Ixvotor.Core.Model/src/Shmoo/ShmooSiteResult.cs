/*
 * Keeps the error count of every point in one site's shmoo sweep and writes it as a text grid.
 * InitializeDic must run first: it stores the ShmooParameters, builds a row per Y value with a
 * zero count per X value, and adds a matching ShmooToolSliceResult for each point. Set then
 * records counts and messages per point, and ToString prints the grid between the parameters'
 * BeginInfo and EndInfo blocks.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Ixvotor.Core.Model.Pattern;
namespace Ixvotor.Core.Model.Shmoo
{
    public class ShmooSiteResult
    {
        private ShmooParameters _shmooParameters;
        private const int PAD_COUNT = 8;
        
        public ShmooSiteResult()
        {

        }

        public List<ShmooToolSliceResult> SliceResults { get; set; }
        public Dictionary<double, Dictionary<double, uint>> PointsErrorCount { get; set; }

        public void Set(int site, double xValue, double yValue, uint errorCount,ReadErrorMsgs readErrorMsgs)
        {
            // yValue must already be a row key, or this read throws KeyNotFoundException; an
            // unknown xValue adds a new cell to that row. The point must also exist in
            // SliceResults for Find to return it. The first messages are stored as given, and
            // later ones are appended to that same object.
            PointsErrorCount[yValue][xValue] = errorCount;
            var res = SliceResults.Find(x => x.Site == site && x.XAxis == xValue && x.YAxis == yValue);
            res.ErrorCount = errorCount;
            if (res.ReadErrorMsgs == null)
            {
                res.ReadErrorMsgs = readErrorMsgs;
            }
            else
            {
                res.ReadErrorMsgs.AddRange(readErrorMsgs);
            }
        }

        public void InitializeDic(int site,ShmooParameters shmooParameters,CancellationToken token=new CancellationToken())
        {
            _shmooParameters = shmooParameters;
            PointsErrorCount = new Dictionary<double, Dictionary<double, uint>>();
            SliceResults = new List<ShmooToolSliceResult>();
            // Rows are added from the last Y step down to step 0, and ToString walks the
            // dictionary in its order. Steps that round to the same value, as when YSpecFrom
            // equals YSpecTo, share one key, while SliceResults still gets one entry per step. A
            // cancelled token stops the build with OperationCanceledException.
            for (int j = _shmooParameters.YSpecStep; j >=0; j--)
            {
                if (token.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                double yCoef = _shmooParameters.GetYCoef(j);
                if (!PointsErrorCount.ContainsKey(yCoef))
                {
                    PointsErrorCount.Add(yCoef, new Dictionary<double, uint>());
                }
                for (int i = 0; i<=_shmooParameters.XSpecStep; i++)
                {
                    if (token.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }

                    double xCoef = _shmooParameters.GetXCoef(i);
                    if (!PointsErrorCount[yCoef].ContainsKey(xCoef))
                    {
                        PointsErrorCount[yCoef].Add(xCoef, 0);
                    }
                    else
                    {
                        PointsErrorCount[yCoef][xCoef] = 0;
                    }

                    SliceResults.Add(new ShmooToolSliceResult(site, xCoef, yCoef, 0,null));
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
        public string ToString(int site,CancellationToken token)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(_shmooParameters.BeginInfo(site));

            foreach (var item in PointsErrorCount)
            {
                var yCoef = item.Key;
                var dic=item.Value;
                sb.Append(PadStr(yCoef));
                foreach (var item2 in dic)
                {
                    var xCoef = item2.Key;
                    var errorCount = item2.Value;
                    //当前cell
                    if (xCoef == _shmooParameters.XCurValue && yCoef == _shmooParameters.YCurValue)
                    {
                        sb.Append(PadStr(errorCount == 0 ? "*" : "#"));
                        continue;
                    }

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
            }

            // An empty eight-wide cell under the row labels, so the X values line up with the grid
            // columns.
            sb.Append(string.Format("{0,8}", ""));
            for (int j = 0; j <= _shmooParameters.XSpecStep; j++)
            {
                if (token.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                sb.Append(PadStr(_shmooParameters.GetXCoef(j)) ?? "");
            }

            sb.Append(_shmooParameters.EndInfo);
            sb.AppendLine();

            return sb.ToString();
        }

    }
}
