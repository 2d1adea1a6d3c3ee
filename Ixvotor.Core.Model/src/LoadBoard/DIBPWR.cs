/*
 * Defines the two DIB power-supply states; the default value 0 is On.
 */
using Newtonsoft.Json.Serialization;

namespace Ixvotor.Core.Model.LoadBoard
{
    /// <summary>
    /// PWR供电
    /// </summary>
    public enum DIBPWR
    {
        On,
        Off,
    }
}
