/*
 * Loads debug commands from an XML file and sends them one by one over a communication link,
 * logging each exchange with a pass or fail verdict. GetCommand parses each child of the root
 * element into a DebugCommand, and GetDebugCommands turns space-separated hex text into bytes.
 * SendXmlCommand sends the selected commands in list order, waits for any configured delay, then
 * compares the reply with the expected bytes. GetXmlCommand chains parsing and sending for one
 * path.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Ixvotor.Core.Common;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Primitives.DebugTool
{
    /// <summary>
    /// One command loaded from the XML file, selected at first. Only entries with isSelected set
    /// are sent.
    /// </summary>
    public class DebugCommand
    {
        public byte[] command { get; set; }
        /// <summary>
        /// Expected reply bytes; the two-byte value 00 00 accepts any non-null reply.
        /// </summary>
        public byte[] excepted { get; set; }
        public string commandName { get; set; }
        public int delay { get; set; }
        /// <summary>
        /// Byte count of the parsed command text, equal to the length of command after parsing.
        /// </summary>
        public int sendLength { get; set; }
        public bool isSelected { get; set; }
    }

    public static class ReadXmlCommand
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public static void GetXmlCommand(string path, ICommunicate communicator, Action<string> log)
        {

            SendXmlCommand(GetCommand(path), communicator, log);
        }

        public static void SendXmlCommand(List<DebugCommand> xmlCommands, ICommunicate communicator, Action<string> log)
        {
            foreach (DebugCommand xmlCommand in xmlCommands)
            {
                // Commands are created selected, so every one is sent unless a caller clears
                // isSelected on the list before calling SendXmlCommand.
                if (xmlCommand.isSelected)
                {
                    byte[] receive = communicator.Send(xmlCommand.command);
                    // The wait comes after the reply arrives and before logging; a delay of 0
                    // skips it.
                    if (xmlCommand.delay != 0)
                    {
                        DelayHelper.Sleep(xmlCommand.delay, "SendXmlCommand");
                    }
                    StringBuilder stringBuilder = Printf(xmlCommand.command, receive, xmlCommand.delay, xmlCommand.excepted);
                    log?.Invoke(stringBuilder.ToString());
                }
            }
        }

        /// <summary>
        /// A null on either side fails first, so a missing reply fails even against the 00 00
        /// wildcard. Otherwise the lengths and then each byte must match; for example, reply 01 02
        /// against 01 03 fails at index 1.
        /// </summary>
        private static bool JudgeResult(byte[] input, byte[] expected)
        {
            if (input == null || expected == null)
            {
                return false;
            }
            if (expected.Length == 2 && expected[0] == 0 && expected[1] == 0)
            {
                return true;
            }
            if (input.Length != expected.Length)
            {
                return false;
            }
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] != expected[i]) return false;
            }
            return true;
        }

        private static StringBuilder Printf(byte[] command, byte[] receive, int delay, byte[] expected)
        {
            StringBuilder stringBuilder = new StringBuilder();
            bool isPass = JudgeResult(receive, expected);
            stringBuilder.Append("expected : ").Append(HexHelper.ByteToHexStr(expected, true)).Append('\n');
            stringBuilder.Append("Send : ").Append(HexHelper.ByteToHexStr(command, true)).Append('\n');
            stringBuilder.Append("Receive : ").Append(HexHelper.ByteToHexStr(receive, true)).Append('\n');
            stringBuilder.Append("Result : ").Append(isPass.ToString()).Append('\n');
            if (delay != 0)
            {
                stringBuilder.Append("delay : ").Append(delay).Append('\n');
            }
            return stringBuilder;
        }

        /// <summary>
        /// Reads each child of the document's root element as one command.
        /// </summary>
        public static List<DebugCommand> GetCommand(string commandPath)
        {
            List<DebugCommand> Commands = new List<DebugCommand>();
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched
            // during loading.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(commandPath);

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Child elements other than name, commandcontext, delay and expected are ignored,
                // and missing ones keep their defaults: null bytes and zero delay.
                DebugCommand Command = new DebugCommand { isSelected = true };
                foreach (XmlNode childrenNode in xmlNode.ChildNodes)
                {
                    if (childrenNode.Name == "name")
                    {
                        string name = childrenNode.InnerText;
                        Command.commandName = name;
                    }
                    else if (childrenNode.Name == "commandcontext")
                    {
                        Command.command = GetDebugCommands(childrenNode.InnerText);
                        Command.sendLength = GetDebugCommands(childrenNode.InnerText).Length;
                    }
                    else if (childrenNode.Name == "delay")
                    {
                        // Non-numeric delay text throws FormatException here, which aborts the
                        // whole load.
                        Command.delay = Convert.ToInt32(childrenNode.InnerText);
                    }
                    else if (childrenNode.Name == "expected")
                    {
                        Command.excepted = GetDebugCommands(childrenNode.InnerText);
                    }
                }
                Commands.Add(Command);
            }

            return Commands;
        }

        /// <summary>
        /// Removes line breaks, splits on single spaces and skips the empty tokens left by repeated
        /// spaces, so the text AA  0b 1 gives the bytes AA 0B 01. A token that is not hex is logged
        /// and dropped, which shortens the result instead of failing it.
        /// </summary>
        private static byte[] GetDebugCommands(string strCommand)
        {
            List<byte> returnCommand = new List<byte>();
            var stringCommands = strCommand.Replace("\n", "").Replace("\r", "").Split(' ');
            for (int i = 0; i < stringCommands.Length; i++)
            {
                if (stringCommands[i] != "")
                {
                    try
                    {
                        string strTemp = stringCommands[i];
                        returnCommand.Add(Convert.ToByte(strTemp, 16));
                    }
                    catch (FormatException ex)
                    {
                        logger.Error("xml 解析错误 command error", ex);
                    }
                }
            }
            return returnCommand.ToArray();
        }
    }
}
