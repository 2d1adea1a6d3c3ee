/*
 * Internal enum with two members, Name and Guid.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model
{
    [DocBrowsable(DocBrowsableState.Never)]
    enum ComparerProperty
    {
        Name,
        Guid
    }
}
