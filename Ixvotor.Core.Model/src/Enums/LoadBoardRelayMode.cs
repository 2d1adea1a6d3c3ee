/*
 * Load board relay modes numbered 0 to 3, with several second names pointing at each mode.
 */
namespace Ixvotor.Core.Model.Enums
{
    public enum LoadBoardRelayMode
    {
        All_Relay_Enable = 0,
        All_Relay_Disable = 1,
        Channel_Relay = 2,
        Channel_Relay_Negation = 3,
        /// <summary>
        /// Spellings of the other versions.
        /// </summary>
        Off = All_Relay_Enable, ALL_RELAY_CLOSE = All_Relay_Enable, Close = All_Relay_Enable,
        /// <summary>
        /// On and ALL_RELAY_OPEN equal All_Relay_Disable (1), while Off and Close equal
        /// All_Relay_Enable (0).
        /// </summary>
        On = All_Relay_Disable, ALL_RELAY_OPEN = All_Relay_Disable,
        Sets = Channel_Relay, SINGLE_CHANNEL_ACTIVE = Channel_Relay,
        /// <summary>
        /// Open equals Channel_Relay_Negation (3) rather than 1, so Open and ALL_RELAY_OPEN are
        /// different values.
        /// </summary>
        SetReverse = Channel_Relay_Negation, SINGLE_CHANNEL_INACTIVE = Channel_Relay_Negation, Open = Channel_Relay_Negation
    }
}
