using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Common
{
    /// <summary>
    /// Comparers of model objects by Name with the catalog's name rule (FlowCatalog.NameComparer),
    /// so Distinct and Union treat "VDD" and "vdd" as the same pin or group.
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public static class ICopiableComparer
    {
        /// <summary>
        /// Pins by name.
        /// </summary>
        public static IEqualityComparer<SignalInfo> PinByName { get; } = new NameComparer<SignalInfo>();

        /// <summary>
        /// Signal groups by name.
        /// </summary>
        public static IEqualityComparer<SignalGroupInfo> PinGroupByName { get; } = new NameComparer<SignalGroupInfo>();

        private sealed class NameComparer<T> : IEqualityComparer<T> where T : class, ICopiable
        {
            public bool Equals(T x, T y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }
                if (x == null || y == null)
                {
                    return false;
                }
                return FlowCatalog.NameComparer.Equals(x.Name, y.Name);
            }

            public int GetHashCode(T obj)
            {
                return obj?.Name == null ? 0 : FlowCatalog.NameComparer.GetHashCode(obj.Name);
            }
        }
    }
}
