/*
 * Builds and sends the per-slot pattern configuration for K7 V2-family hardware. The default
 * commands go out first: a fixed channel block before Fpga_V2, preset data for each pattern, a DDS
 * setting on Fpga_V4, and the hardware defaults. After them come the direction instructions for
 * all patterns. Preset data takes one of two forms. If there are no more pattern records than the
 * configured page count, it is one packed command; otherwise it is paged commands from
 * PatternPresettingNew. Both forms walk the records in PatternIndex order and, for each pattern,
 * use only the first K7 type that has orders on this slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;


namespace Ixvotor.Core.Primitives.Service.Pattern.PatternConfigSettingImpl
{
    public class PatternConfigSettingDomainForK7V2 : PatternConfigSettingBase, IPatternConfigSettingDomain
    {
        private IFlowRunnerContext FlowRunnerContext { get; set; }

        /// <summary>
        /// A fixed command block, added only when PatternVersion is below Fpga_V2.
        /// </summary>
        private readonly byte[] channelVOHVOL128 = new byte[]
        {
            0x0E, 0xE6, 0x01, 0xA0, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x20, 0xFF, 0xFF, 0xFF, 0xFF, 0x80,
            0x01, 0x08, 0x00, 0xA0, 0x01, 0x00, 0x00, 0x00, 0x40, 0x00, 0x20, 0xFF, 0xFF, 0xFF, 0xFF, 0x00,
            0xC0, 0x00, 0xC0
        };

        public PatternConfigSettingDomainForK7V2(IFlowRunnerContext context)
             : base(context)
        {
            FlowRunnerContext = context;
        }

        /// <summary>
        /// Sends in list order and skips a null list or null entries.
        /// </summary>
        private void SendDefaultCmd(LinkedList<byte[]> orgin)
        {
            if (orgin != null)
            {
                foreach (var item in orgin)
                {
                    if (item != null)
                    {
                        FlowRunnerContext.Communicator.Send(item);
                    }
                }
            }
        }

        private void SendDirectionCmd(LinkedList<byte[]> orgin)
        {

            // Direction commands are sent only when at least one pattern record exists; from
            // Fpga_V3 on, each send is followed by a 100 delay.
            if (FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetAllPatternRecord().Any())
            {
                if (orgin != null)
                {
                    foreach (var item in orgin)
                    {
                        if (item != null)
                        {
                            FlowRunnerContext.Communicator.Send(item);
                            if (FlowContext.FlowConfiguration.PatternVersion >= PatternVersion.Fpga_V3)
                            {
                                FlowRunnerContext.System.Delay(100);
                            }
                        }
                    }
                }
            }
        }

        public LinkedList<byte[]> GetPatternDefault(K7Type k7Type)
        {
            LinkedList<byte[]> localCmd = new LinkedList<byte[]>();


            if (FlowContext.FlowConfiguration.PatternVersion < PatternVersion.Fpga_V2)
                localCmd.AddLast(channelVOHVOL128);

            // Preset commands precede the DDS setting and the hardware defaults in the sent
            // sequence.
            foreach (var item in GetPreSettingStartAddrNew())
                localCmd.AddLast(item);


            if (FlowContext.FlowConfiguration.PatternVersion == PatternVersion.Fpga_V4)
            {
                // Added only for Fpga_V4.
                localCmd.AddLast(FlowRunnerContext.Pattern.CommandFactory.Hardware.DDS_Set(14, 125));
            }
            // Appends the hardware's default configuration to the end of the same list.
            FlowRunnerContext.Pattern.CommandFactory.Hardware.GetDefaultConfig(k7Type, localCmd);

            return localCmd;
        }

        public void SendPatternConfigCmd()
        {
            // Default configuration always uses the configured StartK7Type, and it is sent before
            // any direction instruction.
            SendDefaultCmd(GetPatternDefault(FlowCatalog.Configuration.StartK7Type));
            SendDirectionCmd(FlowRunnerContext.Pattern.CommandFactory.GetAllPatternDirectionInstruction(FlowContext, FlowRunnerContext.Communicator.SlotNo, FlowCatalog, new PatternDirectionDomain(FlowContext.PatternContext, FlowRunnerContext.Pattern.Hardware)));
        }

        /// <summary>
        /// Builds a single preset command: a three-byte header, a big-endian count equal to twice
        /// the number of patterns with orders on this slot, and then the presetting and driver data of each pattern with
        /// their first 5 bytes dropped. Returns null when the slot has no pattern orders.
        /// </summary>
        private byte[] GetPreSettingStartAddr()
        {
            // Runs before the order table is read.
            CheckPatternPresetting();
            List<PatternRecordLoad> patternInfos = FlowContext.PatternContext.PatternStorageService.GetAllPatternRecord().OrderBy(x => x.PatternIndex).ToList();
            InfoStorageWithSlotPerName<PatternOrderInfo> dicPatternInstruction = this.PatternContext.DicPatternOrders;

            List<byte> patternPresettingbt = null;
            var startAddr = FlowCatalog.Configuration.FIRSTPAT_START_SECTOR_ADDR;
            if (dicPatternInstruction[SlotNo - 1].Count != 0)
            {
                var patternCount = 0;
                patternPresettingbt = new List<byte>();
                byte[] startBt = new byte[] { 0x0E, 0xE6, 0X06 };
                patternPresettingbt.AddRange(startBt);
                // Each pattern with orders on this slot adds two entries, so 3 such patterns give
                // a count of 6, sent as 0x00 0x06.
                patternPresettingbt.AddRange(GetBytesCount((short)(patternInfos.Count() * 2)));

                // For each record, the K7 indexes are tried in order. The first key found adds the
                // PreSetting and PatDriver bytes, minus their first 5 bytes, and the return leaves
                // only this pattern's lambda, which moves on to the next record.
                patternInfos.ForEach(x =>
                {
                    for (int i = 0; i < FlowCatalog.Configuration.MAX_K7_COUNT; i++)
                    {
                        string name = $"{x.PatternName}_K7{(K7Type)i}_{SlotNo}";
                        if (dicPatternInstruction[SlotNo - 1].ContainsKey(name))
                        {
                            patternCount++;
                            patternPresettingbt.AddRange(dicPatternInstruction[SlotNo - 1][name].PreSetting.Skip(5));
                            // Burst and RealTime patterns add their driver bytes; any other type
                            // contributes only its presetting bytes.
                            switch (dicPatternInstruction[SlotNo - 1][name].PatternType)
                            {
                                case PatternType.Burst:
                                    patternPresettingbt.AddRange(dicPatternInstruction[SlotNo - 1][name].PatDriver.Skip(5));
                                    break;
                                case PatternType.RealTime:
                                    patternPresettingbt.AddRange(dicPatternInstruction[SlotNo - 1][name].PatDriver.Skip(5));
                                    break;
                            }
                            return;
                        }
                    }
                }
                );

                // Replaces the placeholder count with one based on the patterns that actually had
                // orders. For example, 4 records with 3 found gives 8, overwritten with 6 at bytes
                // 3 and 4.
                byte[] byteCount = GetBytesCount((short)(patternCount * 2));
                patternPresettingbt[startBt.Length] = byteCount[0];
                patternPresettingbt[startBt.Length + 1] = byteCount[1];
            }
            // Null when the slot has no orders.
            return patternPresettingbt?.ToArray();
        }

        private List<byte[]> GetPreSettingStartAddrNew()
        {
            List<byte[]> out_put = new List<byte[]>();
            List<PatternRecordLoad> patternInfos = FlowContext.PatternContext.PatternStorageService.GetAllPatternRecord().OrderBy(x => x.PatternIndex).ToList();
            // Paging starts only when the record count is strictly greater than the page count;
            // with a page count of 16, 17 records are paged and 16 use the single command.
            if (patternInfos.Count > FlowContext.FlowConfiguration.PatternPreSettingPageCount)
            {
                CheckPatternPresetting();
                InfoStorageWithSlotPerName<PatternOrderInfo> dicPatternInstruction = this.PatternContext.DicPatternOrders;
                Hardware.Model.RegListClassNew.PatternPresettingNew patternPresettingNew = new Hardware.Model.RegListClassNew.PatternPresettingNew(FlowContext.FlowConfiguration.PatternPreSettingPageCount);

                var startAddr = FlowCatalog.Configuration.FIRSTPAT_START_SECTOR_ADDR;
                if (dicPatternInstruction[SlotNo - 1].Count != 0)
                {
                    BuildPresettingCmd(patternInfos, dicPatternInstruction, patternPresettingNew);
                }
                // GetCmd runs even when the slot has no orders, so the result then depends only on
                // the empty builder.
                out_put = patternPresettingNew.GetCmd();
            }
            else
            {
                byte[] cmdData = GetPreSettingStartAddr();
                // A null result adds nothing, so an empty list sends no preset command.
                if (cmdData != null)
                {
                    out_put.Add(cmdData);
                }
            }
            return out_put;
        }

        /// <summary>
        /// Selects patterns the same way as the single-command path, but turns each Burst or
        /// RealTime pattern into one PatternPresettingCmdItem of presetting and driver bytes, each
        /// minus its first 5 bytes; other types add no item.
        /// </summary>
        private void BuildPresettingCmd(List<PatternRecordLoad> patternInfos, InfoStorageWithSlotPerName<PatternOrderInfo> dicPatternInstruction, Hardware.Model.RegListClassNew.PatternPresettingNew patternPresettingNew)
        {
            patternInfos.ForEach(x =>
            {
                for (int i = 0; i < FlowCatalog.Configuration.MAX_K7_COUNT; i++)
                {
                    string name = $"{x.PatternName}_K7{(K7Type)i}_{SlotNo}";
                    if (dicPatternInstruction[SlotNo - 1].ContainsKey(name))
                    {
                        switch (dicPatternInstruction[SlotNo - 1][name].PatternType)
                        {
                            case PatternType.Burst:
                                Hardware.Model.RegListClassNew.PatternPresettingCmdItem presettingData = new Hardware.Model.RegListClassNew.PatternPresettingCmdItem(dicPatternInstruction[SlotNo - 1][name].PreSetting.Skip(5).ToArray(),
                            dicPatternInstruction[SlotNo - 1][name].PatDriver.Skip(5).ToArray());
                                patternPresettingNew.SetkPatternItem(presettingData);
                                break;
                            case PatternType.RealTime:
                                Hardware.Model.RegListClassNew.PatternPresettingCmdItem realTimePIPresettingData = new Hardware.Model.RegListClassNew.PatternPresettingCmdItem(dicPatternInstruction[SlotNo - 1][name].PreSetting.Skip(5).ToArray(),
                            dicPatternInstruction[SlotNo - 1][name].PatDriver.Skip(5).ToArray());
                                patternPresettingNew.SetkPatternItem(realTimePIPresettingData);
                                break;
                        }
                        // Leaves only the current pattern's lambda, so at most one K7 type per
                        // pattern is used.
                        return;
                    }
                }
            }
            );
        }


        private byte[] GetBytesCount(short patternCount)
        {
            // On a little-endian host the reversed bytes are big-endian; for example, 6 becomes
            // 0x00 0x06.
            byte[] bytes = BitConverter.GetBytes(patternCount);
            Array.Reverse(bytes);
            return bytes;
        }
    }
}
