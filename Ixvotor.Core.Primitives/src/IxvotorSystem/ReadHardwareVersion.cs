/*
 * Queries firmware version strings over an ICommunicate link and decodes each reply with
 * Encoding.Default. ReadArmVersion treats an empty reply as an error, while ReadCPLDVersion sends
 * three queries and quietly omits any empty reply.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using NLog;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Primitives.Exceptions;

namespace Ixvotor.Core.Primitives.IxvotorSystem
{
    [System.Obsolete]
    public class ReadHardwareVersion
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static string ReadArmVersion(ICommunicate tcpClient, bool tcpEnable)
        {
            // With tcpEnable off no command is sent and an empty string is returned.
            if (!tcpEnable) return "";
            string outInfo = "";
            var messageByte = tcpClient.Send(DefaultCmd.ReadArmVersion);
            if (messageByte != null && messageByte.Length > 0)
            {
                outInfo = Encoding.Default.GetString(messageByte);
            }
            else
            {
                // A null or empty reply raises RecvNullException tagged with the client's slot
                // number.
                throw new RecvNullException(Module.Production, tcpClient.SlotNo, "ReadArmVersion");
            }
            return outInfo;
        }

        public static List<string> ReadCPLDVersion(ICommunicate tcpClient, bool tcpEnable)
        {
            List<byte[]> cmds = new List<byte[]>();
            cmds.Add(DefaultCmd.ReadDPSVersion);
            cmds.Add(DefaultCmd.ReadPPMUVersion);
            cmds.Add(DefaultCmd.ReadMolexVersion);
            List<string> outInfos = new List<string>();
            if (tcpEnable)
            {
                // Queries run in DPS, PPMU, Molex order. Skipped replies shorten the list, so its
                // positions do not reliably identify the source, and with tcpEnable off the list
                // is empty.
                for (int i = 0; i < cmds.Count; i++)
                {
                    var messageByte = tcpClient.Send(cmds[i]);
                    if (messageByte != null && messageByte.Length > 0)
                    {
                        outInfos.Add(Encoding.Default.GetString(messageByte));
                    }
                }
            }
            return outInfos;
        }
    }
}
