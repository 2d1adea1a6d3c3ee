/*
 * The values are not consecutive: None is 0, then 32 and 128, then 256 to 259.
 */
namespace Ixvotor.Core.Model
{
    public enum PpmuVersion
    {
        None = 0,
        PPMU32 = 32,
        PPMU128 = 128,
        Origin = 256,
        PPMU256 = 257,
        VI_High_PC0 = 258,
        VI_Low_Low = 259
    }
}
