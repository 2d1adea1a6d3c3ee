/*
 * Exposes the IHardware-derived device that a command factory builds commands for.
 */
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware;

namespace Ixvotor.Core.Primitives.Interface
{
    [DocBrowsable(DocBrowsableState.Never)]
    public interface ICommandFactory<T> where T:IHardware
    {
        T Hardware { get; }
    }
}
