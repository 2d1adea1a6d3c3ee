/*
 * Has two real values: UTRelayConnect and UTRelayReverse alias Relay_On (0) and Relay_Off (1).
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.LoadBoard
{
    public enum UTRelayMode
    {
        Relay_On,
        Relay_Off,
        UTRelayConnect = Relay_On,
        UTRelayReverse = Relay_Off
    }
}
