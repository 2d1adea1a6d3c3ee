/*
 * _1K is 1 and _1M is 2; the leading underscores let digit-first names compile.
 */
namespace Ixvotor.Core.Model.MixSignal
{
    public enum SampleDepthUnit
    {
        _1K=1,
        _1M
    }
}
