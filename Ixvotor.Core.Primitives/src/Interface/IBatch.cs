/*
 * The self-referencing constraint lets Execute return the concrete batch type, so calls can keep
 * chaining.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Primitives.Interface
{
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IBatch<T> where T:IBatch<T>
    {
        T Execute();
    }
}
