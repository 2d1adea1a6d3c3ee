using System;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model
{
    #region ICopiable
    /// <summary>
    /// Defines the method needed to be supported for copying itself. 
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public interface ICopiable
    {
        /// <summary>
        /// The Guid identifies an object independently of its Name. Catalog lookups offer both
        /// GetByGuid and GetByName.
        /// </summary>
        Guid Guid { get; set; }
        /// <summary>
        /// Name is the key for GetByName and Exists in IFlowCatalog. Renaming an object changes how
        /// it is found.
        /// </summary>
        string Name { get; set; }
    }
    /// <summary>
    /// Defines the method needed to be supported for copying itself. 
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public interface ICopiable<T> : ICopiable
    {
        /// <summary>
        /// Copy the values of a source object of the same type
        /// to the current object.
        /// </summary>
        /// <param name="source">The source object to be copied from.</param>
        void CopyFrom(T source);

        /// <summary>
        /// UpdateFrom
        /// </summary>
        /// <param name="source"></param>
        void UpdateFrom(T source);
    }
    #endregion
}
