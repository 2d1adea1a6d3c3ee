/*
 * Builds the force-offset commands for the slot's loadboard from a CSV file named after the slot
 * DNA in the configured offset directory. The returned list holds the PPMU commands, then pmuInit
 * if requested, then the DPS commands, then dpsInit if requested.
 */
using System.Collections.Generic;
using System.IO;

using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Service.System;

namespace Ixvotor.Core.Primitives.Service.System
{
    /// <summary>
    /// 用于生成DCSetting的命令
    /// </summary>
    public class DCSettingCommandFactory : IDCSettingCommandFactory
    {
        #region private field

        private static readonly byte[] pmuInit = new byte[] { 0x0E, 0xE0, 0x0A, 0x63, 0x8E };
        private static readonly byte[] dpsInit = new byte[] { 0x0E, 0xE1, 0x0A, 0x63, 0x8E };

        #endregion

        public IFlowRunnerContext Context { get; }

        #region Constructor
        public DCSettingCommandFactory(IFlowRunnerContext context)
        {
            Context = context;
        }
        #endregion

        #region Public Method

        public List<byte[]> GetForceOffsetCmds(bool isAddInitCmd)
        {
            //获取loadboard dna,进而获取该path下的offset文件路径和名称
            //fileName根据Dna确认
            var dna = Context.SlotInfo.DNA;
            // For example, DNA value ABC gives the file name Dna_ABC.csv.
            var dnaFileName = "Dna_" + dna + ".csv";
            string offsetFilePath = Path.Combine(Context.FlowContext.AppSettings.DCOffsetPath, dnaFileName);
            //parser文件读取后的commucation的出来的命令
            ForceOffsetCmdParser parser = new ForceOffsetCmdParser();
            // If the file is missing, the parser logs a warning and both byte lists come back
            // empty. With isAddInitCmd true, the result then holds only the two init commands.
            parser.ReadOffsetFile(offsetFilePath);
            var ppmu = parser.GetPPMUBytes(dna);

            if (isAddInitCmd)
                ppmu.Add(pmuInit);

            var dps = parser.GetDPSBytes(dna);
            ppmu.AddRange(dps);

            if (isAddInitCmd)
                ppmu.Add(dpsInit);

            return ppmu;
        }
        #endregion
    }
}
