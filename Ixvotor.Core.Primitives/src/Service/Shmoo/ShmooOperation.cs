/*
 * Runs shmoo measurements for one site by creating a ShmooHandle for each point and reading its
 * result. The two single-point entry points log any exception and rethrow it wrapped with the site
 * and point values. The grid entry point walks Y rows and, inside each row, X columns, collecting
 * every (X, Y, Result) triple. It also builds a text table that goes to both the class logger and
 * the flow's raw log. Each row and column step checks again whether the debug tool is running,
 * stops when it is not, and returns what was measured so far.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Shmoo;

namespace Ixvotor.Core.Primitives.Service.Shmoo
{
    /// <summary>
    /// Runs a shmoo for one site. Every failure is wrapped in a IxvotorException with the point or
    /// the coefficient attached.
    /// </summary>
    public class ShmooOperation
    {
        #region ==Fields==
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly ShmooData _shmooData;
        #endregion

        #region ==Properties==
        /// <summary>
        /// Read on every access, so stopping the debug tool ends the grid loops at their next
        /// check.
        /// </summary>
        private bool _isDebugToolRunning { get { return _shmooData.FlowRunnerContext.FlowContext.ShmooDebugTool.IsRunning; } }
        #endregion

        #region  ==Constructor==
        public ShmooOperation(ShmooData data)
        {
            _shmooData = data;
        }
        #endregion

        #region ==Public Method==
        /// <summary>
        /// get a pass value from shmoo;this is used by debug tool;
        /// </summary>
        /// <param name="xValue">Debug Tool X value</param>
        /// <param name="yValue">Debug Tool Y value</param>
        /// <param name="site">Debug Tool test site</param>
        /// <param name="isDebugTool">this is debug tool, or not </param>
        /// <returns>fail flag and fail channel</returns>
        public (uint Result, Core.Model.Pattern.Result Detail) GetResult(
            double xValue,
            double yValue,
            int site,
            bool isDebugTool)
        {
            try
            {
                ShmooHandle handler = new ShmooHandle(_shmooData, site, xValue, yValue, isDebugTool);
                return handler.GetResult();
            }
            catch (Exception excep)
            {
                logger.Error(excep, "Shmoo Execution error.");
                // The caught exception becomes the inner exception, and site, x and y are passed
                // as message arguments.
                throw new IxvotorException(Globalization.Level.错误, Module.Shmoo, $"_{(int)AppMsg.SHMOO_80024}", excep, site, xValue, yValue);
            }
        }

        /// <summary>
        /// get a single result from shmoo in PinMargin condiction or VminVmax Condiction
        /// get a single result from shmoo;this is used by debug tool;
        /// </summary>
        /// <param name="site">Debug Tool test site</param>
        /// <param name="yCoef">Debug Tool Y value</param>
        /// <param name="isPinMargin">is pinmargin or vminvmax</param>
        /// <returns>fail flag and fail channel</returns>
        public (uint Result, Core.Model.Pattern.Result Detail) GetResult(
            int site,
            double yCoef,
            bool isPinMargin)
        {
            try
            {
                ShmooHandle handler = new ShmooHandle(_shmooData, site, yCoef, isPinMargin);
                return handler.GetXResult();
            }
            catch (Exception excep)
            {
                // The flag picks both the log text and the message code: SHMOO_80025 for pin
                // margin, SHMOO_80026 for VMinVMax.
                string msg = isPinMargin ? "PinMargin" : "VMinVMax";
                string appMsg = isPinMargin ? $"_{(int)AppMsg.SHMOO_80025}" : $"_{(int)AppMsg.SHMOO_80026}";
                logger.Error(excep, msg + " Execute Error!");
                throw new IxvotorException(Level.错误, Module.Shmoo, appMsg, excep, site, yCoef);
            }
        }

        /// <summary>
        /// Handle Shomoo Test
        /// </summary>
        /// <param name="xFrom">XFrom</param>
        /// <param name="xTo">XTo</param>
        /// <param name="xStep">XStep</param>
        /// <param name="yFrom">YFrom</param>
        /// <param name="yTo">YTo</param>
        /// <param name="yStep">YStep</param>
        /// <param name="site">site</param>
        public List<(double X, double Y, uint Result)> GetResult(
            double xFrom,
            double xTo,
            int xStep,
            double yFrom,
            double yTo,
            int yStep,
            int site)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("-------------------------------------------------------------------------------------------------------");
            sb.AppendLine($"Site:{site}");
            sb.AppendLine($"Slot:{_shmooData.FlowRunnerContext.SlotNo}");
            sb.AppendLine("Pattern:" + _shmooData.PatternName);
            sb.AppendLine();
            sb.AppendLine($"XType:{_shmooData.XType.Format()} \t XBegin:{xFrom} \t XEnd:{xTo} \t XStep:{xStep}");
            sb.AppendLine($"YType:{_shmooData.YType.Format()} \t YBegin:{yFrom} \t YEnd:{yTo} \t YStep:{yStep}");
            sb.AppendLine();
            sb.AppendLine("Result:");
            sb.AppendLine();
            sb.AppendLine($"Y:{_shmooData.YType.Format()}");
            List<(double X, double Y, uint Result)> resultList = new List<(double X, double Y, uint Result)>();

            // Steps count intervals, so each axis has step + 1 points; with xStep 0 this double
            // division gives infinity or NaN and does not throw. For xFrom 1.0, xTo 2.0 and xStep
            // 4 the interval is 0.25, giving points 1.0, 1.25, 1.5, 1.75 and 2.0.
            double xInterval = (xTo - xFrom) / xStep;
            double yInterval = (yTo - yFrom) / yStep;
            // Rows are measured from yFrom upward; the last index, yStep, gives yFrom + yStep *
            // yInterval, which equals yTo apart from rounding.
            for (int intervalYIndex = 0; intervalYIndex < yStep + 1; intervalYIndex++)
            {
                if (!_isDebugToolRunning)
                {
                    break;
                }
                double y;
                if (intervalYIndex == (yStep + 1))
                {
                    y = yTo;
                }
                else
                {
                    y = yFrom + (intervalYIndex * yInterval);
                }
                (List<(double X, double Y, uint Result)> Data1, string Data2) = GetYStepInfo(
                    site, xFrom, xTo, xStep, xInterval, y);
                // A row's results are added before the next row starts, so an early stop leaves
                // the complete rows plus at most one partial row.
                resultList.AddRange(Data1);
                sb.AppendLine(Data2);
            }
            //x column
            sb.Append("\t");
            // The X header line is written after all rows and recomputes the X values used in
            // GetYStepInfo; it also stops when the debug tool stops.
            for (int intervalXIndex = 0; intervalXIndex < xStep + 1; intervalXIndex++)
            {
                if (!_isDebugToolRunning)
                {
                    break;
                }
                double x;
                if (intervalXIndex == (xStep + 1))
                {
                    x = xTo;
                }
                else
                {
                    x = xFrom + (intervalXIndex * xInterval);
                }
                sb.Append($"{x:0.000}\t");
            }
            sb.Append($"X:{_shmooData.XType.Format()}");
            sb.Append("-------------------------------------------------------------------------------------------------------");
            // The whole table goes to the NLog logger at Info level and, through a deferred
            // lambda, to the flow's raw text log.
            logger.Info(sb);
            _shmooData.FlowRunnerContext.Log.LogRawText(() => sb);
            return resultList;
        }

        /// <summary>
        /// Measures one Y row across all X points and returns both the triples and a tab-separated
        /// text line that begins with y to three decimals.
        /// </summary>
        private (List<(double X, double Y, uint Result)> Data1, string Data2) GetYStepInfo(
            int site,
            double xFrom,
            double xTo,
            int xStep,
            double xInterval,
            double y)
        {
            List<(double X, double Y, uint Result)> info = new List<(double X, double Y, uint Result)>();
            StringBuilder sb = new StringBuilder();
            sb.Append($"{y:0.000}\t");

            for (int intervalXIndex = 0; intervalXIndex < xStep + 1; intervalXIndex++)
            {
                if (!_isDebugToolRunning)
                {
                    break;
                }
                double x;
                if (intervalXIndex == (xStep + 1))
                {
                    x = xTo;
                }
                else
                {
                    x = xFrom + (intervalXIndex * xInterval);
                }
                // Uses the four-argument ShmooHandle constructor, unlike the single-point entry
                // points, which pass the debug-tool or pin-margin flags.
                ShmooHandle handler = new ShmooHandle(_shmooData, site, x, y);
                (uint Result, Core.Model.Pattern.Result Detail) result = handler.GetResult();
                info.Add((x, y, result.Result));
                // Each cell is the text of the whole returned tuple, result and detail together,
                // not only the result number.
                sb.Append($"{result}\t");
            }

            return (info, sb.ToString());
        }

        #endregion
    }
}
