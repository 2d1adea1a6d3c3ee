/*
 * Holds message keys as string constants, each equal to its name.
 */
namespace Ixvotor.Core.Globalization
{
    /// <summary>
    /// Message keys.
    /// </summary>
    public static class GlobalizationKeys
    {
        public const string _50034 = "_50034";
        public const string _70141 = "_70141";
    }
}
