/*
 * Shared helpers for the shmoo commands: catalog name checks that log and throw an
 * IxvotorException, fixed-width table cells, re-sending of AC timing and FPGA commands after a
 * sweep, and conversion of sweep coefficients into the values applied at each point. All helpers
 * read the catalog, command factories, communicator and channel map from the context given to the
 * constructor. FilterErrorCount rewrites the error counts of slice results that were already
 * collected.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Model.Shmoo;

namespace Ixvotor.Core.Primitives.Service.Shmoo
{
    public class ShmooCommandBase
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Width that PadStr pads every table cell to, so the labels and the results line up in
        /// columns.
        /// </summary>
        protected const int PAD_COUNT = 8;

        protected IFlowRunnerContext Context { get; }

        public ShmooCommandBase(IFlowRunnerContext context)
        {
            this.Context = context;
        }

        /// <summary>
        /// Throws on the first name the catalog cannot resolve, and the names after it are not
        /// checked; an empty array passes.
        /// </summary>
        protected void CheckDPSNames(string[] DPSNames)
        {
            foreach (var dps in DPSNames)
            {
                if (this.Context.FlowCatalog.GetByName<Ixvotor.Core.Model.Dps.DpsInfo>(dps) == null)
                {
                    IxvotorException ex = new IxvotorException(Level.ERROR, Module.TEST_FLOW, $"_70127", null, dps);
                    logger.Error(ex);
                    throw ex;
                }
            }
        }

        protected void CheckACTimingName(string actimingName)
        {
            if (this.Context.FlowCatalog.GetByName<ACTimingInfo>(actimingName) == null)
            {
                IxvotorException ex = new IxvotorException(Level.ERROR, Module.TEST_FLOW, $"_70128", null, actimingName);
                logger.Error(ex);
                throw ex;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected string PadStr(object obj)
        {
            // Text that parses as a number is reformatted to three decimals, and any other text is
            // kept as it is; both are right-aligned to PAD_COUNT characters. For example, 1.5
            // becomes "   1.500" and "P" becomes "       P". An error count such as "3" also
            // parses, so it prints as "   3.000".
            return !decimal.TryParse(obj.ToString(), out _) ? obj.ToString().PadLeft(PAD_COUNT, ' ') : Convert.ToDouble(obj).ToString("0.000").PadLeft(PAD_COUNT, ' ');
        }

        protected void ResetACTimings(string actimingName)
        {
            // The AC timing commands for the name come first, then the FPGA commands for the same
            // name used as a function name. They are sent one at a time in that order.
            List<byte[]> cmds = Context.Pattern.ACTiming.CommandFactory.GetACTimingCmdByName(actimingName).Select(x => x.ToArray()).ToList();
            LinkedList<byte[]> cmdsFC = Context.Pattern.ACTiming.CommandFactory.GetFPGACmdsByFunctionName(actimingName, null);
            cmds.AddRange(cmdsFC.ToArray());
            for (int i = 0; i < cmds.Count; i++)
            {
                Context.Communicator.Send(cmds[i]);
            }
        }

        protected double GetXActualValue(ShmooParameters shmooParameters, double xCoef)
        {
            // The first AC timing entry and the DC level are both looked up before the switch,
            // whatever the X type is.
            ACTimingInfo aCTimingInfo = Context.FlowCatalog.GetByName<ACTimingInfo>(shmooParameters.ACTimingNames.FirstOrDefault().Key);
            DCLevelInfo dCLevelInfo = Context.FlowCatalog.GetByName<DCLevelInfo>(shmooParameters.DCLevelName);
            // A coefficient scales a catalog value: with VIH 1.8 and xCoef 0.9 the applied value
            // is 1.62. DCDPSLevel uses the coefficient itself as the level.
            switch (shmooParameters.XType)
            {
                case XType.ACPeriod:
                    return aCTimingInfo.Period * xCoef;
                case XType.DCDPSLevel:
                    return xCoef;
                case XType.DCVIH:
                    return dCLevelInfo.VIH * xCoef;
                case XType.DCVIL:
                    return dCLevelInfo.VIL * xCoef;
                case XType.DCVOH:
                    return dCLevelInfo.VOH * xCoef;
                case XType.DCVOL:
                    return dCLevelInfo.VOL * xCoef;
                default:
                    NotSupportEnumException<XType> ex = new NotSupportEnumException<XType>(Module.ALGORITHM, shmooParameters.XType);
                    logger.Error(ex);
                    throw ex;
            }
        }

        protected double GetYActualValue(ShmooParameters shmooParameters, double yCoef)
        {
            ACTimingInfo aCTimingInfo = Context.FlowCatalog.GetByName<ACTimingInfo>(shmooParameters.ACTimingNames.FirstOrDefault().Key);
            DCLevelInfo dCLevelInfo = Context.FlowCatalog.GetByName<DCLevelInfo>(shmooParameters.DCLevelName);
            // Uses the same mapping as the X axis, plus RCRatio, PPMCoef, ZScptr and Range, which
            // pass the coefficient through unscaled.
            switch (shmooParameters.YType)
            {
                case YType.ACPeriod:
                    return aCTimingInfo.Period * yCoef;
                case YType.DCDPSLevel:
                    return yCoef;
                case YType.DCVIH:
                    return dCLevelInfo.VIH * yCoef;
                case YType.DCVIL:
                    return dCLevelInfo.VIL * yCoef;
                case YType.DCVOH:
                    return dCLevelInfo.VOH * yCoef;
                case YType.DCVOL:
                    return dCLevelInfo.VOL * yCoef;
                //PE专用乘数因子
                case YType.RCRatio:
                    return yCoef;
                case YType.PPMCoef:
                    return yCoef;
                //IO扫描的时候专用扫描乘数因子
                case YType.ZScptr:
                    return yCoef;
                case YType.Range:
                    return yCoef;
                default:
                    NotSupportEnumException<YType> ex = new NotSupportEnumException<YType>(Module.ALGORITHM, shmooParameters.YType);
                    logger.Error(ex);
                    throw ex;
            }
        }

        /// <summary>
        /// Recounts each slice's errors keeping only channels of the given pins on the given site;
        /// a slice without read error messages gets zero. The list is updated in place and returned.
        /// </summary>
        public List<ShmooToolSliceResult> FilterErrorCount(int site, string[] pinNames, List<ShmooToolSliceResult> sourceResults, CancellationToken token)
        {
            // Channel numbers of the given pins, limited to the requested site. The set lets each
            // message be tested quickly inside the parallel loop.
            HashSet<int> channelNoSet = Context.ChannelMapProvider.GetChannelInfos(pinNames, false).Where(t => t.SiteNo == site).Select(t => t.No).ToHashSet();
            sourceResults.AsParallel().WithCancellation(token).ForAll(x =>
            {
                token.ThrowIfCancellationRequested();
                // Only read error messages on channels in the set are counted, and a slice with
                // null ReadErrorMsgs gets 0. Cancellation surfaces as an
                // OperationCanceledException, either from the query or from the explicit check.
                x.ErrorCount = (uint)(x?.ReadErrorMsgs?.Count(t => channelNoSet.Contains(t.ChannelInfo.No)) ?? 0);
            });
            return sourceResults;
        }
    }
}
