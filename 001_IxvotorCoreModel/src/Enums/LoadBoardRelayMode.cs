namespace Ixvotor.Core.Model.Enums
{
    public enum LoadBoardRelayMode
    {
        /// <summary>
        /// Zero enables all relays.
        /// </summary>
        All_Relay_Enable = 0,
        All_Relay_Disable = 1,
        Channel_Relay = 2,
        Channel_Relay_Negation = 3
    }
}
