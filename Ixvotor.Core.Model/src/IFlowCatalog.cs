/*
 * Gathers the configuration, channel map, binning and object providers into one catalog, adding a
 * validator and generic model lookups.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model
{
    public interface IFlowCatalog : IFlowConfigurationProvider, IFlowChannelMapProvider, IFlowBinningProvider, IObjectProvider
    {
        IModelValidator Validator { get; }

        /// <summary>
        /// The ICopiable&lt;T&gt; constraint gives every looked-up type a Name and a Guid.
        /// </summary>
        List<T> GetAll<T>() where T : ICopiable<T>;

        IEnumerable<T> GetEnumerable<T>() where T : ICopiable<T>;

        T GetByName<T>(string name) where T : ICopiable<T>;

        T GetByGuid<T>(Guid guid) where T : ICopiable<T>;

        bool Exists<T>(string name) where T : ICopiable<T>;

        decimal GetVariableValue(string name);
    }
}
