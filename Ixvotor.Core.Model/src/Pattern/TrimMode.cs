/*
 * Four trim operation kinds; zero-valued Voltage is the default value.
 */
namespace Ixvotor.Core.Model.Pattern
{
    public enum TrimMode
    {
        Voltage,
        Frequence,
        TrimWrite,
        TrimrRead,
    }
}
