/*
 * A UT channel whose only extra state is its relay mode, which the constructor sets to off through
 * Initialize. Clone copies the base fields and then the relay mode into a new instance.
 */
using Ixvotor.Core.Model.LoadBoard;

namespace Ixvotor.Core.Model.ChannelMap
{
    using System;
    using Ixvotor.Core.Common.Attributes;

    /// <summary>
    /// 带有当前状态的电源通道
    /// 针对UT通道也具备一些线性特性，因此单列，将DPS和UT分开
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public class UTChannelInfo : ChannelInfo
    {
        /// <summary>
        /// UT 通道的当前状态
        /// </summary>
        public UTRelayMode UTRelayMode { get; set; }


        public UTChannelInfo()
        {
            Initialize();
        }

        public override ChannelInfo Clone()
        {
            var utchannel = new UTChannelInfo();
            utchannel.UpdateFrom(this);
            utchannel.UTRelayMode = UTRelayMode;
            return utchannel;

        }

        public override void Initialize()
        {
            UTRelayMode = UTRelayMode.Relay_Off;
        }

        public override string ToString()
        {
            // PC_InterfaceDesign 2.3.51.6
            return $"UTChannelInfo: No: {No}, Signal: {Name}, Type: {Type}";
        }
    }
}
