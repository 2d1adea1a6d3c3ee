/*
 * AC is 1 and DC is 2, so a zero-initialized field matches neither.
 */
namespace Ixvotor.Core.Model.MixSignal
{
    public enum CouplingMode
    {
        AC=1,
        DC
    }
}
