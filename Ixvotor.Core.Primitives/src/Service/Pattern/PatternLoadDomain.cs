using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Management;
using Ixvotor.Core.Primitives.Service.Pattern.DownPatternNorDomainImpl;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    /// <summary>
    /// Loads the compiled patterns of a flow into the tester at the start. The compiler is not part
    /// of this product: its output in the pattern workspace (the records and order infos as
    /// PatternInfoRepository stores them, the K7 binaries "{pat}_K7{K7Type}_{slot}.bin") is the
    /// input. <see cref="LoadFlow"/> runs once per flow, <see cref="Load"/> once per slot.
    /// <para>Download domain by PatternVersion: Origin → ForOrigin, Origin_TTR (K7_V1) → ForK7U1,
    /// Origin_K7_Sync → ForK7Sync, K7_Sync_V2 (K7V2) and K7_Sync_V3 → ForK7V2, others → ForNone.</para>
    /// </summary>
    public class PatternLoadDomain : PatternDomainBase, IDomain
    {
        public PatternLoadDomain(IFlowRunnerContext context) : base(context)
        {
        }

        /// <summary>
        /// Flow part: the workspace (the catalog's WORKING_FOLDER, else the data root), which
        /// patterns are compiled for every K7 of each slot (BackFilling), the records and order
        /// infos of those into the load storages in catalog order, a pattern's "_Child_" parts right
        /// after it in name order (PipeToLoadNor / PipeToLoadRam), the K7 direction tables, and the
        /// pre-handle of the pattern sources. A flow without patterns only gets empty direction
        /// tables.
        /// </summary>
        public static void LoadFlow(IFlowContext flowContext, string workspace)
        {
            var patternContext = flowContext.PatternContext;
            var storage = patternContext.PatternStorageService;
            storage.SetWorkspaceFolder(workspace);
            var patterns = flowContext.FlowCatalog.GetAll<PatternInfo>();
            if (patterns.Count == 0)
            {
                patternContext.InitalEmptyK7Table();
                return;
            }
            string hint = patternContext.BackFillingDomain.BackFilling();
            if (!string.IsNullOrEmpty(hint))
            {
                logger.Warn(hint);
            }
            var compiled = patterns.Where(t => t.PrepareDown).ToList();
            var records = storage.GetAllPatternRecordCompile()
                .Select(t => (Record: t, Order: compiled.FindIndex(x => t.PatternName == x.PatternName || t.PatternName.StartsWith(x.PatternName + "_Child_"))))
                .Where(t => t.Order >= 0).OrderBy(t => t.Order).ThenBy(t => t.Record.PatternName, StringComparer.Ordinal).Select(t => t.Record).ToList();
            patternContext.PatternStatusMatianer.PipeToLoadNor(records.Where(t => !t.IsDynamic).ToList());
            patternContext.PatternStatusMatianer.PipeToLoadRam(records.Where(t => t.IsDynamic).ToList());
            patternContext.SaveAllDirection();
            storage.SaveLoadInfos();
            patternContext.StartAutoPrehandlePattern();
        }

        /// <summary>
        /// Slot part, for the patterns loaded into the flash (Nor): digital card power-up and
        /// check, flash id check, erase of the sectors they take, their pages (one after the other
        /// from FIRSTPAT_START_SECTOR_ADDR), their presetting and run instructions, the CRC check
        /// when IS_CHECK_PATTERN_LOADING is set (results "PatternCrc_Slot{slot}.txt", commands
        /// ".xml" in the workspace's Pattern/Summary folder).
        /// </summary>
        public void Load()
        {
            var config = FlowCatalog.Configuration;
            var records = PatternContext.PatternStorageService.GetAllPatternRecordNor().OrderBy(t => t.PatternIndex).ToList();
            if (records.Count == 0)
            {
                return;
            }
            var factory = FlowRunnerContext.Pattern.CommandFactory;
            int sectorCount = records.Sum(t => t.BlockDeep);
            new DigitalCardDomain(FlowRunnerContext).SendDigitalCard(config.StartK7Type);
            var down = CreateDownPatternNorDomain(config.PatternVersion);
            down.SetAndCheckID8();
            down.SendK7Map();
            down.SendK7Count();
            new EraseOnorDomain(FlowRunnerContext).ChipErase(config.StartK7Type, config.FIRSTPAT_START_SECTOR_ADDR, sectorCount);
            int sector = config.FIRSTPAT_START_SECTOR_ADDR;
            var crcContexts = PatternContext.ListPatternCrcContext[SlotNo - 1];
            var crcManager = new PatternCrcManager();
            foreach (var record in records)
            {
                int crcChecked = crcContexts.Count;
                record.StartAddr = sector;
                down.SendPatternPage(record, sector * config.PAR_SECTOR_HAVE_PAGE_COUNT, sector - config.FIRSTPAT_START_SECTOR_ADDR, sectorCount, records.Count);
                sector += record.BlockDeep;
                // With IS_CHECK_PATTERN_LOADING the download has read the pattern back into the
                // CRC engines and recorded one check per K7: their CRC registers against the
                // expected values.
                foreach (var context in crcContexts.Skip(crcChecked).ToList())
                {
                    CheckCrc(crcManager, context);
                }
                for (int k7 = 0; k7 < config.MAX_K7_COUNT; k7++)
                {
                    var orderInfo = PatternContext.PatternStorageService.GetAllPatternInfosWithSlot($"{record.PatternName}_K7{(K7Type)k7}_{SlotNo}", SlotNo);
                    if (orderInfo != null)
                    {
                        factory.StartPatternPage(orderInfo, config.StartK7Type, record.PatternIndex, orderInfo.PatternType, (K7Type)k7);
                        factory.OrderInfoDomain.GetPatternValidInstructionSet(orderInfo);
                        factory.OrderInfoDomain.GetPatternStartInstructionSet(orderInfo, record.PatternIndex);
                    }
                }
            }
            if (config.IS_CHECK_PATTERN_LOADING)
            {
                // The results and the checks' commands.
                string folder = Directory.CreateDirectory(Path.Combine(PatternContext.PatternStorageService.GetWorkPacePath(), "Pattern", "Summary")).FullName;
                crcManager.PrintResult(Path.Combine(folder, $"PatternCrc_Slot{SlotNo}.txt"));
                new PatternCRCDomain(FlowContext).WriteMemoryXml(Path.Combine(folder, $"PatternCrc_Slot{SlotNo}.xml"), SlotNo - 1);
            }
        }

        /// <summary>
        /// Slot part, for the dynamic patterns (RAM), in index order one after the other from RAM
        /// address 0 (StartAddr): per K7 their trim order's lines (RAMCommand.GetRAMOrders, which
        /// also gives each line's RAM address and line form for the trim calls) written into the
        /// pattern RAM, the RAM pattern table (RAMCommand.GetWriteBytes), and their presetting and
        /// run instructions (as the flash patterns').
        /// </summary>
        public void LoadRam()
        {
            var records = PatternContext.PatternStorageService.GetAllPatternRecord().Where(t => t.IsDynamic).OrderBy(t => t.PatternIndex).ToList();
            if (records.Count == 0)
            {
                return;
            }
            var factory = FlowRunnerContext.Pattern.CommandFactory;
            int address = 0;
            foreach (var record in records)
            {
                record.StartAddr = address;
                address += record.PatternDeep;
                for (int k7 = 0; k7 < FlowCatalog.Configuration.MAX_K7_COUNT; k7++)
                {
                    string key = $"{record.PatternName}_K7{(K7Type)k7}_{SlotNo}";
                    var trimInfo = PatternContext.TrimInfos[SlotNo - 1][key];
                    if (trimInfo != null)
                    {
                        factory.RAMCommand.GetRAMOrders(trimInfo, (K7Type)k7, record.StartAddr);
                        Communicator.Send(trimInfo.DicPatOrders.Values.ToList());
                    }
                    var orderInfo = PatternContext.PatternStorageService.GetAllPatternInfosWithSlot(key, SlotNo);
                    if (orderInfo != null)
                    {
                        factory.StartPatternPage(orderInfo, FlowCatalog.Configuration.StartK7Type, record.PatternIndex, orderInfo.PatternType, (K7Type)k7);
                        factory.OrderInfoDomain.GetPatternValidInstructionSet(orderInfo);
                        factory.OrderInfoDomain.GetPatternStartInstructionSet(orderInfo, record.PatternIndex);
                    }
                }
            }
            Communicator.Send(factory.RAMCommand.GetWriteBytes());
        }

        private IDownPatternNorDomain CreateDownPatternNorDomain(PatternVersion version)
        {
            switch (version)
            {
                case PatternVersion.Origin:
                    return new DownPatternNorDomainForOrigin(FlowRunnerContext);
                case PatternVersion.Origin_TTR:
                    return new DownPatternNorDomainForK7U1(FlowRunnerContext);
                case PatternVersion.Origin_K7_Sync:
                    return new DownPatternNorDomainForK7Sync(FlowRunnerContext);
                case PatternVersion.K7_Sync_V2:
                case PatternVersion.K7_Sync_V3:
                    return new DownPatternNorDomainForK7V2(FlowRunnerContext);
                default:
                    return new DownPatternNorDomainForNone(FlowRunnerContext);
            }
        }

        /// <summary>
        /// Reads the CRC register of the check's K7 (its last command; the CRCs of flash chips 0,
        /// 1, ... two bytes each) and adds each chip's CRC with the expected one.
        /// </summary>
        private void CheckCrc(PatternCrcManager crcManager, PatternCrcContext context)
        {
            byte[] reply = Communicator.Send(context.CRC.Last()) ?? new byte[0];
            for (int onor = 0; onor < context.Expected.Count && onor * 2 + 1 < reply.Length; onor++)
            {
                crcManager.Add(context.PatternName, new OnorCrcInfo(onor, reply.Skip(onor * 2).Take(2).ToArray(), context.Expected[onor]));
            }
        }
    }
}
