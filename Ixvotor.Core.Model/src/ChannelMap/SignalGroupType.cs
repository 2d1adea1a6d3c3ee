/*
 * Byte flags for signal groups, where All (3) is All_Supply (1) combined with All_IO (2), and
 * Normal is 0.
 */
using System;

namespace Ixvotor.Core.Model.ChannelMap
{
    [Flags]
    public enum SignalGroupType : byte
    {
        Normal = 0,
        All_Supply = 1,
        All_IO = 2,
        All = 3,
        Undefined = Normal,
        BuildIn_OnlyGroup = All,
        BuildIn_IO = All_IO,
        BuildIn_Supply = All_Supply,
        Group_Global = All
    }
}
