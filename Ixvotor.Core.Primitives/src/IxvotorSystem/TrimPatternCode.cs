/*
 * Forwards trim and pattern-start requests to the TrimCommand and ExecutionCommand of
 * context.Pattern.CommandFactory. Unlike the other helpers it takes no tcpEnable and makes no
 * Communicator call itself. SendTrimInfo and StartPattern return the factory's command lists, and
 * TrimChangeSingleColumn returns nothing.
 */
using NLog;
using System;
using System.Collections.Generic;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.IxvotorSystem
{
    [Obsolete]
    public static class TrimPatternCode
    {
        public static void TrimChangeSingleColumn(string patternName, string signalName, int site, int[] numberLine, long trimValue, IFlowRunnerContext context)
        {
            context.Pattern.CommandFactory.TrimCommand.TrimChangeSingleColumn(patternName, signalName, site, numberLine, trimValue);
        }

        public static List<List<byte>> SendTrimInfo(string patternName, int[] numberLine, IFlowRunnerContext context)
        {
            return context.Pattern.CommandFactory.TrimCommand.SendTrimInfo(patternName, numberLine);
        }

        public static List<List<byte>> StartPattern(string patternName, IFlowRunnerContext context)
        {
            return context.Pattern.CommandFactory.ExecutionCommand.StartPattern(patternName);
        }
    }
}
