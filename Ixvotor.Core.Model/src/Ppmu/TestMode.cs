/*
 * Parallel or serial test order; Parallel, zero, is default.
 */
namespace Ixvotor.Core.Model.Ppmu
{
    public enum TestMode
    {
        Parallel,
        Serial,
    }
}
