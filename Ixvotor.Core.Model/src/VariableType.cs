/*
 * Double is 0 and Int is 1 by implicit numbering.
 */
namespace Ixvotor.Core.Model
{
    public enum VariableType
    {
        Double,
        Int
    }
}
