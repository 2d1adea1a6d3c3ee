/*
 * Reads back the setting registers stored for a debug pattern and logs each reply beside the
 * instruction that set it. SendReadCommands parses the slot and index out of the pattern name and
 * fetches that pattern's stored valid and start instruction lists for the slot. It turns each
 * stored instruction into a read command, sends the read commands in order over the given link,
 * and logs the stored, sent and received bytes of each. The class keeps no state apart from its
 * logger.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Common;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.DebugTool
{
    public static class ReadFPGARegValue
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Number of leading bytes of a stored instruction copied into each read command; a stored
        /// instruction shorter than this makes Array.Copy throw ArgumentException.
        /// </summary>
        private const int DEFAULTLENGTH = 14;
        /// <summary>
        /// Parts taken from a name such as ABC_U9_3: the full name, an index chosen from the
        /// second-to-last segment, and the slot from the last segment.
        /// </summary>
        private struct PatternMessage
        {
            public string PatternName;
            public int PatternIndex;
            public int SlotNumber;
            //有Debug的PatternName
            public string RawPatternName;
        }
        public static void SendReadCommands(string rawPatternName, ICommunicate tcpClient, InfoStorageWithSlotPerName<PatternOrderInfo> dicPatternInstructionList, Action<string> log)
        {
            PatternMessage patternMessage = GetPatternMessage(rawPatternName);
            string patternName = patternMessage.RawPatternName;
            int patternIndex = patternMessage.PatternIndex;
            int slotNumber = patternMessage.SlotNumber;

            // All valid instructions are sent before any start instruction, and each list keeps
            // its stored order.
            LinkedList<byte[]> listPatternValidInstruction = GetPatternSettingInstruction(patternName, slotNumber, patternIndex, CommandType.PatternValidInstruction, dicPatternInstructionList);
            LinkedList<byte[]> listPatternStartInstruction = GetPatternSettingInstruction(patternName, slotNumber, patternIndex, CommandType.PatternStartInstruction, dicPatternInstructionList);
            // The stored instructions stay unchanged so each reply can be logged beside the
            // instruction it reads back; ConvertToRead makes one read command per stored
            // instruction, so the two lists line up one to one.
            List<byte[]> listPatternValidInstructionExpected = GetPatternSettingInstructionExpected(patternName, slotNumber, patternIndex, CommandType.PatternValidInstruction, dicPatternInstructionList);
            List<byte[]> listPatternStartInstructionExpected = GetPatternSettingInstructionExpected(patternName, slotNumber, patternIndex, CommandType.PatternStartInstruction, dicPatternInstructionList);
            // Position in the expected list that matches the current read command.
            int n = 0;
            foreach (byte[] command in listPatternValidInstruction)
            {
                var receive = tcpClient.Send(command);
                StringBuilder stringBuilder = Printf(command, receive, listPatternValidInstructionExpected[n]);
                // A null log skips only the output; the commands are still sent.
                log?.Invoke(stringBuilder.ToString());
                n++;
            }
            // Reset for the start list, which is paired with its own expected list.
            n = 0;
            foreach (byte[] command in listPatternStartInstruction)
            {
                var receive = tcpClient.Send(command);
                StringBuilder stringBuilder = Printf(command, receive, listPatternStartInstructionExpected[n]);
                log?.Invoke(stringBuilder.ToString());
                n++;
            }
        }
        /// <summary>
        /// Builds three labelled hex lines: the stored instruction, the read command and the reply.
        /// </summary>
        private static StringBuilder Printf(byte[] command, byte[] receive, byte[] expected)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("SetConfig Command : ").Append(HexHelper.ByteToHexStr(expected, true)).Append('\n');
            stringBuilder.Append("Send : ").Append(HexHelper.ByteToHexStr(command, true)).Append('\n');
            stringBuilder.Append("Receive : ").Append(HexHelper.ByteToHexStr(receive, true)).Append('\n');
            return stringBuilder;
        }
        /// <summary>
        /// Splits on underscores and reads the last two segments: ABC_U9_3 gives the parts ABC, U9
        /// and 3, so the index is 1 and the slot is 3, while ABC_X_2 gives index 2. A name with no
        /// underscore fails on index -1, and a non-numeric last segment makes Convert.ToInt32
        /// throw.
        /// </summary>
        private static PatternMessage GetPatternMessage(string patternName)
        {
            PatternMessage patternMessage = new PatternMessage();
            string[] array = patternName.Split(new char[1]
            {
            '_'
            });
            int num = array.Length;
            patternMessage.RawPatternName = patternName;
            patternMessage.PatternName = patternName;
            // This is a substring test, so any second-to-last segment containing U9 selects index
            // 1 and every other value selects 2.
            if (array[num - 2].Contains("U9"))
            {
                patternMessage.PatternIndex = 1;
            }
            else
            {
                patternMessage.PatternIndex = 2;
            }
            patternMessage.SlotNumber = Convert.ToInt32(array[num - 1]);
            return patternMessage;
        }
        public static LinkedList<byte[]> GetPatternSettingInstruction(string patternName, int slotNo, int patternIndex, CommandType commandType, InfoStorageWithSlotPerName<PatternOrderInfo> dicPatternInstructionList)
        {
            LinkedList<byte[]> listdic = new LinkedList<byte[]>();
            logger.Debug("pattern name {} , pattern index {} , slotNo {}", patternName, patternIndex, slotNo);
            // Slots are numbered from 1 here, while the storage is indexed from 0. A name missing
            // from that slot throws, asking for the pattern to be compiled again.
            if (!dicPatternInstructionList[slotNo - 1].ContainsKey(patternName))
            {
                throw new Exception("缺少" + patternName + "配置数据，请检查并重新编译Pattern!");
            }

            if (commandType == CommandType.PatternValidInstruction)
            {
                listdic = ConvertToRead(dicPatternInstructionList[slotNo - 1][patternName].ListPatternValidInstruction, patternIndex);
            }
            else
            {
                listdic = ConvertToRead(dicPatternInstructionList[slotNo - 1][patternName].ListPatternStartInstruction, patternIndex);
            }
            return listdic;
        }
        public static List<byte[]> GetPatternSettingInstructionExpected(string patternName, int slotNo, int patternIndex, CommandType commandType, InfoStorageWithSlotPerName<PatternOrderInfo> dicPatternInstructionList)
        {
            List<byte[]> listdic = new List<byte[]>();
            logger.Debug("pattern name {} , pattern index {} , slotNo {}", patternName, patternIndex, slotNo);
            if (!dicPatternInstructionList[slotNo - 1].ContainsKey(patternName))
            {
                throw new Exception("缺少" + patternName + "配置数据，请检查并重新编译Pattern!");
            }
            if (commandType == CommandType.PatternValidInstruction)
            {
                // ToList gives an indexable list holding the same stored arrays; the byte arrays
                // themselves are not copied.
                listdic = dicPatternInstructionList[slotNo - 1][patternName].ListPatternValidInstruction.ToList();
            }
            else
            {
                listdic = dicPatternInstructionList[slotNo - 1][patternName].ListPatternStartInstruction.ToList();
            }
            return listdic;
        }
        /// <summary>
        /// Builds a new array for each stored instruction and leaves the stored arrays untouched.
        /// It copies the first DEFAULTLENGTH bytes, sets byte 1 to 15 for index 1 or 18 for index
        /// 2, and clears byte 3; any other index throws FormatException.
        /// </summary>
        private static LinkedList<byte[]> ConvertToRead(LinkedList<byte[]> commands, int patternIndex)
        {
            LinkedList<byte[]> linkedList = new LinkedList<byte[]>();
            foreach (byte[] command in commands)
            {
                byte[] array = new byte[DEFAULTLENGTH];
                Array.Copy(command, array, DEFAULTLENGTH);
                if (patternIndex == 1)
                {
                    array[1] = 15;
                }
                else if (patternIndex == 2)
                {
                    array[1] = 18;
                }
                else
                {
                    throw new FormatException(string.Format("FPGA index error ! Error index is {0} .", patternIndex));
                }
                array[3] = 0;
                linkedList.AddLast(array);
            }
            return linkedList;
        }
    }
}
