/*
 * Converts a load board relay mode into an on or off relay mode. Channel relay and all-enable give
 * Relay_On, and their negated and disabled forms give Relay_Off.
 */
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Model.LoadBoard;


namespace Ixvotor.Core.Model.Enums
{
    [DocBrowsable(DocBrowsableState.Never)]
    public static class ExtensionMethods
    {

        public static UTRelayMode GetUTRelayMode(this LoadBoardRelayMode mode)
        {
            switch (mode)
            {
                case LoadBoardRelayMode.Channel_Relay:
                case LoadBoardRelayMode.All_Relay_Enable:
                    return UTRelayMode.Relay_On;
                case LoadBoardRelayMode.Channel_Relay_Negation:
                case LoadBoardRelayMode.All_Relay_Disable:
                    return UTRelayMode.Relay_Off;
                // A mode not listed defaults to Relay_On rather than failing.
                default:
                    return UTRelayMode.Relay_On;
            }
        }
    }
}
