/*
 * Writes one slot's CRC command lists to an XML file whose Commands root holds one Command element
 * per command, each with name, commandcontext, delay and expected children. WriteMemoryXml creates
 * the document and root. WriteToXml then fills it from
 * FlowContext.PatternContext.ListPatternCrcContext and saves it to the given path. Three fixed
 * commands come before the first pattern, then one Command for each CRC byte array of each
 * pattern, in list order.
 */
using Ixvotor.Core.Common;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Interface;
using System.Collections.Generic;
using System.Xml;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    public class PatternCRCDomain : IDomain
    {
        private IFlowContext FlowContext { get; }

        public PatternCRCDomain(IFlowContext flowContext)
        {
            FlowContext = flowContext;
        }

        /// <summary>
        /// 将Memory部分的命令写入XML文件
        /// </summary>
        public void WriteMemoryXml(string path, int slotNo)
        {
            var doc = new XmlDocument();
            //添加根节点
            XmlElement Commands = doc.CreateElement("Commands");

            doc.AppendChild(Commands);
            // slotNo is used directly as the array index, with no -1 adjustment, so the caller
            // passes the index of the slot's list.
            WriteToXml(doc, Commands, slotNo, path, FlowContext.PatternContext.ListPatternCrcContext);
        }

        /// <summary>
        /// 将默认的命令写入XML文件
        /// </summary>
        private void WriteDefaultCommandToXml(XmlDocument xml, XmlElement Commands)
        {
            // The three fixed commands all use delay 0 and expected 00 00. They differ only in
            // name and in the hex text, which is stored verbatim as commandcontext.
            XmlElement Command = CreateChildElement(xml, Commands, "Command");
            CreateChildElement(xml, Command, "name", "onor_reset");
            CreateChildElement(xml, Command, "commandcontext", "0E 21 01 01 00 00 00 00 00 58 FF FF FF FF 48 10 00 00 00 00 00 00 00 00 00");
            CreateChildElement(xml, Command, "delay", "0");
            CreateChildElement(xml, Command, "expected", "00 00");

            //reset_flow
            XmlElement Command2 = CreateChildElement(xml, Commands, "Command");
            CreateChildElement(xml, Command2, "name", "reset_flow");
            CreateChildElement(xml, Command2, "commandcontext", "0E 21 A0 01 00 00 00 92 00 20 FF FF FF FF 00 00 00 01");
            CreateChildElement(xml, Command2, "delay", "0");
            CreateChildElement(xml, Command2, "expected", "00 00");

            //start

            XmlElement Command3 = CreateChildElement(xml, Commands, "Command");
            CreateChildElement(xml, Command3, "name", "start");
            CreateChildElement(xml, Command3, "commandcontext", "0E 21 A0 01 00 00 00 80 00 20 FF FF FF FF 00 00 00 01");
            CreateChildElement(xml, Command3, "delay", "0");
            CreateChildElement(xml, Command3, "expected", "00 00");
        }

        private void WriteToXml(XmlDocument xml, XmlElement Commands, int slotNo, string path, List<PatternCrcContext>[] patternCrcContext)
        {
            // When the slot's list is empty the loop body never runs, so no fixed commands are
            // written and the saved file holds only an empty Commands root.
            for (int i = 0; i < patternCrcContext[slotNo].Count; i++)
            {
                if (i == 0)
                {
                    // Guarded by i == 0 so the fixed commands appear once, before the first
                    // pattern's entries, not once per pattern.
                    WriteDefaultCommandToXml(xml, Commands);
                }
                for (int j = 0; j < patternCrcContext[slotNo][i].CRC.Count; j++)
                {
                    XmlElement Command = CreateChildElement(xml, Commands, "Command");
                    // Names are the pattern name with the CRC position appended; for example,
                    // pattern "P" yields P0, P1, P2 and so on.
                    CreateChildElement(xml, Command, "name", patternCrcContext[slotNo][i].PatternName + j.ToString());
                    CreateChildElement(xml, Command, "commandcontext", HexHelper.ByteToHexStr(patternCrcContext[slotNo][i].CRC[j], true));
                    //延时2秒
                    if (j == 2)
                    {
                        CreateChildElement(xml, Command, "delay", "2000");
                    }
                    else
                    {
                        CreateChildElement(xml, Command, "delay", "0");
                    }
                    // The first three CRC entries expect 00 00, and entry j from the fourth on
                    // takes Expected[j - 3]. For a pattern with five CRC entries, P2 gets delay
                    // 2000, P3 expects Expected[0] and P4 expects Expected[1], so Expected needs
                    // at least CRC.Count - 3 items.
                    if (j < 3)
                    {
                        CreateChildElement(xml, Command, "expected", "00 00");
                    }
                    else
                    {
                        CreateChildElement(xml, Command, "expected", HexHelper.ByteToHexStr(patternCrcContext[slotNo][i].Expected[j - 3], true));
                    }
                }
            }
            // The file is written only after every pattern has been appended, and XmlDocument.Save
            // replaces any existing file at path.
            xml.Save(path);

        }

        /// <summary>
        /// Returns the new element so callers can nest further children under it, as each Command
        /// does.
        /// </summary>
        private XmlElement CreateChildElement(XmlDocument xml, XmlElement Command, string name)
        {
            var childEle = xml.CreateElement(name);
            Command.AppendChild(childEle);
            return childEle;
        }

        /// <summary>
        /// Leaf variant: sets the text and appends it, returning nothing because leaves get no
        /// children.
        /// </summary>
        private void CreateChildElement(XmlDocument xml, XmlElement Command, string name, string text)
        {
            var childEle = xml.CreateElement(name);
            childEle.InnerText = text;
            Command.AppendChild(childEle);
        }
    }
}
