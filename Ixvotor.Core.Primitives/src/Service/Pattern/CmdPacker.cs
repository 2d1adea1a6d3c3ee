/*
 * Frames a set of function commands, groups them into bags under a two-byte head, checks each
 * bag's size, sends the bags through the communicator and returns them. The constructor fixes the
 * head bytes and the command lists. Each GetPackagedCmds call frames them afresh, so sequence
 * numbers restart at 1. StartTrimFlow sends a fixed two-byte command only when TTR_TRIM is off in
 * the configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;
using NLog;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    class CmdPacker
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The largest bag length allowed. All bags are checked before any send, so one oversize
        /// bag aborts the whole send.
        /// </summary>
        private const int TCP_MAX_CMD_LEN = 65535;
        private readonly byte _highCmdHead;
        private readonly byte _lowCmdHead;
        private IFlowRunnerContext Context;
        /// <summary>
        /// TTR8102 IP包大小优化 发送Function命令适配函数
        /// </summary>
        private List<List<byte>> _functionCmds;

        public CmdPacker(IFlowRunnerContext context, byte highCmdHead, byte lowCmdHead,List<List<byte>> functionCmds) {
            Context = context;
            _highCmdHead = highCmdHead;
            _lowCmdHead = lowCmdHead;
            _functionCmds = functionCmds;
        }

        

        /// <summary>
        /// TTR8102 20180720 Group 发送命令转换为指定模式
        /// </summary>
        /// <param name="allCommand"></param>
        /// <param name="functionCmds"></param>
        /// <param name="sequenceByteCount"></param>
        private void ConvertFunctionCmd(List<List<byte>> allCommand , List<List<byte>> functionCmds, int sequenceByteCount = 2)
        {
            // Restarts at 0 on each call, so the first framed command carries sequence 1.
            int sequence = 0;
            // A null command list produces no framed commands.
            if (functionCmds != null)
            {
                for (int i = 0; i < functionCmds.Count; i++)
                {
                    List<byte> listNum = new List<byte>();
                    // The length covers the command plus the sequence bytes but not the length
                    // bytes themselves. A 10-byte third command gives length bytes 0x00 0x0C and
                    // sequence bytes 0x00 0x03, both big-endian. Values above 65535 lose their
                    // high bits.
                    int num = functionCmds[i].Count + sequenceByteCount;
                    listNum.Add((byte)(num / 256));
                    listNum.Add((byte)(num % 256));
                    sequence++;
                    listNum.Add((byte)(sequence / 256));
                    listNum.Add((byte)(sequence % 256));
                    listNum.AddRange(functionCmds[i]);
                    allCommand.Add(listNum);
                }
            }
        }

        public List<List<byte>> GetPackagedCmds()
        {
            List<List<byte>> allCommand = new List<List<byte>>();
            ConvertFunctionCmd(allCommand, _functionCmds, 2);
            byte[] byteHead = { _highCmdHead, _lowCmdHead };
            // The bag size limit comes from the flow configuration. The overload below takes it as
            // an argument instead.
            var packedCommands = FunctionHandler.GetPackCmdBagsByMaxCmdCount(allCommand, Context.FlowConfiguration.MaxFlowBagCmdCount, byteHead);
            for (int i = 0; i < packedCommands.Count; i++)
            {
                if (packedCommands[i].Count > TCP_MAX_CMD_LEN)
                {
                    throw new IxvotorException(Level.Fatal, Module.Primitives, MessageDictionaryKeyHandler.MSGID70094, null, Context.Communicator.SlotNo,
                        packedCommands[i].Count, TCP_MAX_CMD_LEN);
                }
            }
            // Sending happens before returning, so the returned bags are exactly what was sent.
            Context.Communicator.Send(packedCommands);
            return packedCommands;
        }

        public List<List<byte>> GetPackagedCmds(int maxCmds)
        {
            List<List<byte>> allCommand = new List<List<byte>>();
            ConvertFunctionCmd(allCommand, _functionCmds, 2);
            byte[] byteHead = { _highCmdHead, _lowCmdHead };
            var packedCommands = FunctionHandler.GetPackCmdBagsByMaxCmdCount(allCommand, maxCmds, byteHead);
            for (int i = 0; i < packedCommands.Count; i++)
            {
                if (packedCommands[i].Count > TCP_MAX_CMD_LEN)
                {
                    throw new IxvotorException(Level.Fatal, Module.Primitives, MessageDictionaryKeyHandler.MSGID70094, null, Context.Communicator.SlotNo,
                        packedCommands[i].Count, TCP_MAX_CMD_LEN);
                }
            }
            Context.Communicator.Send(packedCommands);
            return packedCommands;
        }

        public void StartTrimFlow()
        {
            // The ready command is sent only when TTR_TRIM is false.
            if (!Context.FlowCatalog.Configuration.TTR_TRIM)
            {
                var _READY_FOR_START_TRIM_BYTES = new byte[] { 0x0e, 0x94 };
                Context.Communicator.Send(_READY_FOR_START_TRIM_BYTES);
            }
        }
    }
}
