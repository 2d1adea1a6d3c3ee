/*
 * Two-state bin verdict, where PASS is 0 and FAIL is 1.
 */
namespace Ixvotor.Core.Model.BinMap
{
    public enum BinType
    {
        PASS = 0,
        FAIL = 1
    }
}
