/*
 * Builds the command byte arrays sent to the card before a pattern download and sends them through
 * the communicator. SendPatternConfigCmd sends the default list first and the pattern direction
 * commands second. The default list holds, in order, the fixed channel table when PatternVersion
 * is below V2, a start-address packet built from the current slot's entry in
 * PatternContext.DicPatternOrders, and whatever the hardware's GetDefaultConfigDebug contributes
 * for the start K7 type. The start-address packet is three fixed bytes, a two-byte big-endian
 * length of twice the matched pattern count, then each matched pattern's PreSetting and PatDriver
 * minus their first two bytes.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Pattern.PatternConfigSettingImpl
{
    public class PatternConfigSettingDomainForK7U1 : PatternConfigSettingBase, IPatternConfigSettingDomain
    {
        /// <summary>
        /// Fixed command sent as-is at the head of the default list, and only when PatternVersion
        /// is below V2.
        /// </summary>
        private readonly byte[] channelVOHVOL128 = new byte[] { 0x0e, 0xe6, 0x01, 0xa0, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x20, 0xff, 0xff, 0xff, 0xff, 0x80, 0x01, 0x08, 0x00, 0xa0, 0x01, 0x00, 0x00, 0x00, 0x40, 0x00, 0x20, 0xff, 0xff, 0xff, 0xff, 0x00, 0xc0, 0x00, 0xc0 };

        public PatternConfigSettingDomainForK7U1(IFlowRunnerContext context) : base(context)
        {
        }

        #region IPatternConfigSettingDomain 成员

        /// <summary>
        /// 获取默认的Pattern配置指令集合
        /// </summary>
        /// <returns>指令集合</returns>
        public LinkedList<byte[]> GetPatternDefault(K7Type k7Type)
        {
            // SendDefaultCmd sends entries in insertion order, so the fixed table goes first, then
            // the start-address packet, then the hardware entries.
            var cmdList = new LinkedList<byte[]>();

            // 9001不添加电平配置的特殊指令
            if (FlowContext.FlowConfiguration.PatternVersion < PatternVersion.V2)
            {
                cmdList.AddLast(channelVOHVOL128);
            }

            // Each call rebuilds the packet; null means the slot has no pattern orders, so nothing
            // is added.
            if (GetPreSettingStartAddr() != null)
                cmdList.AddLast(GetPreSettingStartAddr());

            // 根据Debug类型选择不同的函数            
            FlowRunnerContext.Pattern.Hardware.GetDefaultConfigDebug(k7Type, cmdList);

            return cmdList;
        }

        /// <summary>
        /// 发送默认的Pattern配置指令
        /// </summary>
        /// <param name="orgin">指令集合</param>
        private void SendDefaultCmd(LinkedList<byte[]> orgin)
        {
            // A null list sends nothing, and null entries inside it are skipped.
            if (orgin != null)
            {
                foreach (byte[] item in orgin)
                {
                    if (item != null)
                        FlowRunnerContext.Communicator.Send(item);
                }
            }
        }

        private void SendDirectionCmd(LinkedList<byte[]> orgin)
        {
            // Nothing is sent when pattern storage has no records, even if orgin holds commands.
            if (!FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetAllPatternRecord().Any())
            {
                return;
            }

            if (orgin != null)
            {
                foreach (byte[] item in orgin)
                {
                    if (item != null)
                    {
                        FlowRunnerContext.Communicator.Send(item);
                        // From V3 on, each send is followed by Delay(100) before the next command;
                        // older versions send back to back.
                        if (FlowContext.FlowConfiguration.PatternVersion >= PatternVersion.V3)
                            FlowRunnerContext.System.Delay(100);
                    }
                }
            }
        }

        /// <summary>
        /// Configures the pattern.
        /// 下载Pattern到执行卡前配置的数据
        /// </summary>
        public void SendPatternConfigCmd()
        {
            // 发送默认的Pattern的配置指令            
            SendDefaultCmd(GetPatternDefault(FlowCatalog.Configuration.StartK7Type));
            // 发送方向Pin配置指令
            SendDirectionCmd(FlowRunnerContext.Pattern.CommandFactory.GetAllPatternDirectionInstruction(FlowContext,
                FlowRunnerContext.Communicator.SlotNo, FlowCatalog, new PatternDirectionDomain(FlowContext.PatternContext, FlowRunnerContext.Pattern.Hardware)));


        }
        #endregion

        /// <summary>
        /// 获取PreSetting_StartAddr
        /// </summary>
        /// <returns></returns>
        private byte[] GetPreSettingStartAddr()
        {
            CheckPatternPresetting();

            // Ordering by PatternIndex fixes the order of the per-pattern sections in the packet.
            var lstPattern = FlowContext.PatternContext.PatternStorageService.GetAllPatternRecord().OrderBy(x => x.PatternIndex).ToList();

            var dicPatternOrders = PatternContext.DicPatternOrders;

            List<byte> bytes = null;

            // Orders are stored per slot at index SlotNo - 1; an empty slot leaves bytes null, so
            // the method returns null.
            if (dicPatternOrders[SlotNo - 1].Count != 0)
            {
                var patternCount = 0;

                bytes = new List<byte>();

                byte[] basePreSetting = { 0x0e, 0xe6, 0x03 };
                bytes.AddRange(basePreSetting);
                // Placeholder length taken from the total record count and overwritten once the
                // matched count is known, e.g. 5 records with 3 matched write 0x00 0x0A here, then
                // 0x00 0x06.
                bytes.AddRange(GetBytesCount((short)(lstPattern.Count() * 2)));

                lstPattern.ForEach(pattern =>
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"GetPreSettingStartAddr begin pattern {pattern.PatternName} IsDynamic {pattern.IsDynamic} Index:{pattern.PatternIndex}");
                    }

                    // Keys take the form name_K7{type}_slot; K7 types are tried from index 0 and
                    // the loop breaks at the first key found, so each pattern contributes at most
                    // one section.
                    for (int indexK7 = 0; indexK7 < FlowCatalog.Configuration.MAX_K7_COUNT; indexK7++)
                    {
                        var key = $"{pattern.PatternName}_K7{(K7Type)indexK7}_{SlotNo}";
                        if (dicPatternOrders[SlotNo - 1].ContainsKey(key))
                        {
                            patternCount++;

                            // Both handled types append PreSetting then PatDriver, each without
                            // its first two bytes; any other type still raises patternCount but
                            // adds no bytes.
                            switch (dicPatternOrders[SlotNo - 1][key].PatternType)
                            {
                                case PatternType.K7T12:
                                    {
                                        byte[] patternDriver = dicPatternOrders[SlotNo - 1][key].PatDriver;
                                        bytes.AddRange(dicPatternOrders[SlotNo - 1][key].PreSetting.Skip(2));
                                        bytes.AddRange(patternDriver.Skip(2));

                                        break;
                                    }
                                case PatternType.T5800:
                                    {
                                        bytes.AddRange(dicPatternOrders[SlotNo - 1][key].PreSetting.Skip(2));
                                        byte[] patternDriver = dicPatternOrders[SlotNo - 1][key].PatDriver;
                                        bytes.AddRange(patternDriver.Skip(2));

                                        break;
                                    }
                            }

                            break;
                        }
                    }
                });

                byte[] byteCount = GetBytesCount((short)(patternCount * 2));
                // basePreSetting.Length is 3, so the two length bytes sit at indexes 3 and 4,
                // right after the fixed header.
                bytes[basePreSetting.Length] = byteCount[0];
                bytes[basePreSetting.Length + 1] = byteCount[1];
            }

            return bytes?.ToArray();
        }

        /// <summary>
        /// 获取字节个数
        /// </summary>
        /// <param name="patternCount"></param>
        /// <returns></returns>
        private byte[] GetBytesCount(short patternCount)
        {
            // BitConverter yields host byte order; reversing puts the high byte first on a
            // little-endian host, e.g. 6 becomes { 0x00, 0x06 }.
            byte[] bytePatternCount = BitConverter.GetBytes(patternCount);
            Array.Reverse(bytePatternCount);

            return bytePatternCount;
        }
    }
}
