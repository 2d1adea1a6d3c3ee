/*
 * Starts patterns on a slot, estimates how long a pattern runs, and clears error memory through
 * the hardware abstraction. To start a pattern, it reads stored instruction lists from the slot's
 * pattern order table, using keys of the form pattern_K7type_slot at index SlotNo - 1, so slot
 * numbers are 1-based. It takes the valid instructions of every K7 and the start instructions of
 * K7U1, merges them through the hardware, and packs them with CmdPacker. A missing order entry or
 * a null instruction list raises a fatal IxvotorException with code _10108. Execution time comes
 * from the AC timing period multiplied by the pattern's cycle count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Common;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Pattern.Execution
{
    public abstract class ExecutionCommandBase : PatternDomainBase
    {
        public const byte IDELFLAG = 0;
        public const int STATUSFLAGINDEX = 3;
        public const int BURST_CHECK_BUSY_DADA_LENGTH = 2;
        public const byte PATTERN_EXCUTE_TIMEOUT_FLAG = 1;

        /// <summary>
        /// Set from the same context that is passed to the base constructor; Hardware reads the
        /// base member instead of this field.
        /// </summary>
        public IFlowRunnerContext FlowRunnerContext;

        public IPatternHardware Hardware { get { return base.FlowRunnerContext.Pattern.Hardware; } }

        protected ExecutionCommandBase(IFlowRunnerContext context) : base(context)
        {
            FlowRunnerContext = context;
        }

        public List<List<byte>> StartPattern(string patternName)
        {
            // One instruction list per K7 index from 0 to MAX_K7_COUNT - 1; each index is cast to
            // K7Type to build the lookup key, so the enum values must line up with these indexes.
            LinkedList<byte[]>[] k7Cmds = new LinkedList<byte[]>[FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT];

            for (int i = 0; i < k7Cmds.Length; i++)
            {
                k7Cmds[i] = GetPatternValidInstruction(patternName, (K7Type)i);
            }

            // Start instructions are read only from the K7U1 entry of the pattern, whatever the K7
            // count.
            LinkedList<byte[]> unionCmds = GetPatternStartInstruction(patternName);



            LinkedList<byte[]> cmds = new LinkedList<byte[]>();
            // The merged per-K7 valid instructions are added first and the start instructions
            // after them, so the output keeps that order.
            foreach (byte[] item in Hardware.GetUnionK7Cmd(k7Cmds))
            {
                cmds.AddLast(item);
            }

            foreach (byte[] item in Hardware.GetLindK7Cmd(unionCmds))
            {
                cmds.AddLast(item);
            }

            List<List<byte>> ret = cmds.Select(x => x.ToList()).ToList();
            // The packaged commands are read before StartTrimFlow runs, and that earlier result is
            // the one returned.
            var ret2 = new CmdPacker(FlowRunnerContext, 0xFF, 0xEE, ret);
            var ret3 = ret2.GetPackagedCmds();
            ret2.StartTrimFlow();
            return ret3;
        }

        public double GetExecutionTime(string actimingName, string patternName)
        {
            ACTimingInfo actInfo = FlowRunnerContext.FlowCatalog.GetByName<ACTimingInfo>(actimingName);
            // An AC timing name that is not in the catalog is fatal (_50000) and is reported with
            // the slot number.
            if (actInfo == null)
            {
                IxvotorException ex = new IxvotorException(Level.FATAL, Module.SYSTEM, "_50000", null, FlowRunnerContext.Communicator.SlotNo, actimingName);
                logger.Error(ex);
                throw ex;
            }

            return GetExecutionTime(patternName, (double)actInfo.Period);
        }

        private double GetExecutionTime(string patternName, double period)
        {
            // Uses the first record whose name matches. A missing record and a record with zero
            // cycles both yield 0, which throws _50001 below.
            int numOfCycles = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetAllPatternRecord().FirstOrDefault(x => x.PatternName.Equals(patternName))?.Cycle ?? 0;
            if (numOfCycles == 0)
            {
                IxvotorException ixvotorException = new IxvotorException(Level.FATAL, Module.SYSTEM, "_50001", null, FlowRunnerContext.Communicator.SlotNo, patternName);
                logger.Error(ixvotorException);
                throw ixvotorException;
            }

            double executionTime = 0;
            // A period of 0 uses the TCP timeout, converted to ms, in place of a computed time.
            if (period == 0)
            {
                executionTime = IxvotorUnit.ConvertFrom(FlowRunnerContext.SlotInfo.TcpInfo.Timeout, "ms");
            }
            else
            {
                // period × cycles / 1,000,000; for example, a period of 20000 with 5000 cycles
                // gives 100, which is logged as ms.
                executionTime = (double)period * numOfCycles / 1000000;
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug($"PatternName={patternName} rowCount={numOfCycles} period={period} executionTime={executionTime}(ms)(When the period is equal to 0,executionTime = TCPTimeout)");
            }
            return executionTime;
        }

        /// <summary>
        /// Skips the catalog lookup, so a caller can pass a period it built itself, as the K7V2
        /// status check does.
        /// </summary>
        public double GetExecutionTime(ACTimingInfo aCTimingInfo, string patternName)
        {
            return GetExecutionTime(patternName, (double)aCTimingInfo.Period);
        }

        private LinkedList<byte[]> GetPatternValidInstruction(string patName, K7Type k7Type)
        {
            // For example, pattern P1 on slot 2 gives P1_K7<type>_2, which is looked up in
            // DicPatternOrders[1].
            string key = $"{patName}_K7{k7Type}_{FlowRunnerContext.SlotNo}";

            if (!FlowRunnerContext.FlowContext.PatternContext.DicPatternOrders[FlowRunnerContext.SlotNo - 1].ContainsKey(key))
            {
                throw new IxvotorException(Level.FATAL, Module.PATTERN, "_10108", null, key);
            }
            LinkedList<byte[]> out_put = FlowRunnerContext.FlowContext.PatternContext.DicPatternOrders[FlowRunnerContext.SlotNo - 1][key].ListPatternValidInstruction;
            if (out_put == null)
            {
                throw new IxvotorException(Level.FATAL, Module.PATTERN, "_10108", null, key);
            }
            return out_put;
        }

        private LinkedList<byte[]> GetPatternStartInstruction(string patName)
        {
            string key = $"{patName}_K7{K7Type.K7U1}_{FlowRunnerContext.SlotNo}";

            if (!FlowRunnerContext.FlowContext.PatternContext.DicPatternOrders[FlowRunnerContext.SlotNo - 1].ContainsKey(key))
            {
                throw new IxvotorException(Level.FATAL, Module.PATTERN, "_10108", null, key);
            }
            LinkedList<byte[]> out_put = FlowRunnerContext.FlowContext.PatternContext.DicPatternOrders[FlowRunnerContext.SlotNo - 1][key].ListPatternStartInstruction;
            if (out_put == null)
            {
                throw new IxvotorException(Level.FATAL, Module.PATTERN, "_10108", null, key);
            }
            return out_put;
        }

        public void ClearErrorMemory()
        {
            // Both clear methods pass MAX_K7_COUNT and send the result directly; they differ only
            // in which hardware command they build.
            var cmds = Hardware.ClearErrorMemoryCMD(FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT);
            FlowRunnerContext.Communicator.Send(cmds);
        }

        public void ClearAllErrorMemory()
        {
            var cmds = Hardware.ClearErrorMemoryAllCMD(FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT);
            FlowRunnerContext.Communicator.Send(cmds);
        }
    }
}
