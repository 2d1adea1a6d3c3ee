/*
 * Describes one TCP endpoint by number, name, IP, port and a timeout in seconds, with IsSelect as
 * a display flag. The static helpers build default entries from a slot number. CopyFrom and
 * UpdateFrom copy every field, Guid included, so the target takes on the source's identity.
 */
namespace Ixvotor.Core.Model.ChannelMap
{
    using System;
    using System.Collections.Generic;
    using Ixvotor.Core.Common.Attributes;

    [Storable]
    [DocBrowsable(DocBrowsableState.Never)]
    public sealed class TcpInfo : ICopiable<TcpInfo>
    {
        public Guid Guid { get; set; }

        public int No { get; set; }

        public string Name { get; set; }

        public string Ip { get; set; }

        public int Port { get; set; }

        /// <summary>
        ///  The unit is second.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// 主要用于UI表达，如果连接了Channelmap的话，就显示，如果拆掉了，就清除。
        /// 涉及到界面显示。
        /// </summary>
        public bool IsSelect { get; set; } = false;
        // 主要用于界面表示，实际的连接状态在Connection的属性上进行了表示。

        /// <summary>
        /// Composite with Ip and Port as 'Ip:Port'.
        /// </summary>
        public string Address => $"{Ip}:{Port}";

        public TcpInfo()
        {
            // Each new instance gets a fresh Guid, which the copy methods then overwrite with the
            // source's.
            Guid = Guid.NewGuid();
        }

        /// <summary>
        /// Use this to create a default collection of TcpInfo
        /// </summary>
        public static List<TcpInfo> GetDefaultTcpInfos()
        {
            // Yields sixteen entries numbered 1 to 16, each built by GetDefaultTcpInfo.
            var list = new List<TcpInfo>();
            for (int i = 1; i <= 16; i++)
            {
                list.Add(GetDefaultTcpInfo(i));
            }
            return list;
        }

        /// <summary>
        /// Generate the default TcpInfo by slotNo.
        /// </summary>
        public static TcpInfo GetDefaultTcpInfo(int slotNo)
        {
            // Only No and Name depend on slotNo: slot 3 gets No 3 and Name TCP3. The address, port
            // 1 and 5-second timeout are the same for every slot.
            return new TcpInfo() { No = slotNo, Name = $"TCP{slotNo}", Ip = "192.168.1.1", Port = 1, Timeout = 5 };
        }

        public TcpInfo Clone()
        {
            return DataHelper.Copy(this);
        }
        
        private void UpdatePayloadFieldsFrom(TcpInfo source)
        {
            Guid = source.Guid;
            No = source.No;
            Name = source.Name;
            Ip = source.Ip;
            Port = source.Port;
            Timeout = source.Timeout;
            IsSelect = source.IsSelect;
        }
        
        public void CopyFrom(TcpInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }
        
        public void UpdateFrom(TcpInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public override string ToString()
        {
            return $"Tcp: {Name}, No: {No}, Address: {Address}";
        }
    }
}
