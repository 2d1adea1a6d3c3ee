/*
 * One point of a shmoo sweep: its site, X and Y values, error count and read error messages.
 */
using Newtonsoft.Json;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Model.Shmoo
{
    public class ShmooToolSliceResult
    {
        public ShmooToolSliceResult()
        {

        }

        /// <summary>
        /// rowIndex becomes XAxis and columnIndex becomes YAxis; ShmooSiteResult passes the X and Y
        /// values themselves.
        /// </summary>
        public ShmooToolSliceResult(int site,double rowIndex,double columnIndex, uint count,ReadErrorMsgs readErrorMsgs)
        {
            this.Site = site;
            this.XAxis = rowIndex;
            this.YAxis = columnIndex;
            this.ErrorCount=count;
            this.ReadErrorMsgs = readErrorMsgs;
        }

        public int Site { get; set; }

        /// <summary>
        /// 沿X轴递增
        /// </summary>
        public double XAxis { get; set; }
        /// <summary>
        /// 沿Y轴递增
        /// </summary>
        public double YAxis { get; set; }

        public uint ErrorCount { get; set; }

        public ReadErrorMsgs ReadErrorMsgs { get; set; }


    }
}
