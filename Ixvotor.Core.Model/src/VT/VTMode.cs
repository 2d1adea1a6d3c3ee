/*
 * Two VT modes with explicit values; Clear, zero, is default.
 */
namespace Ixvotor.Core.Model.VT
{
    public enum VTMode
    {
        Clear=0,
        NA=1
    }
}
