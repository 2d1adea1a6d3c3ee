#nullable enable
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Ixvotor.Core.Common;

namespace Ixvotor.Core.Model.ChannelMap
{
    /// <summary>
    /// Site whose state is aggregated from its Composite sub-sites; reads and writes go through one
    /// lock per instance.
    /// </summary>
    public sealed class CompositeSiteInfo : SiteInfo
    {
        // SiteState will be set to False if any of SubSite.SiteState is False.
        // SiteState would be null if all of SubSite.SiteState are null.
        // SiteState will be set to True otherwise.
        public override bool? CurrentSiteState
        {
            // Any false wins over true; the result is null only when every sub-site is null, and
            // also null for an empty Composite because All is true on no items.
            get => ReadByLock(() =>
            {
                if (Composite.Values.Any(t => t.CurrentSiteState == false))
                {
                    return false;
                }

                return Composite.Values.All(t => t.CurrentSiteState == null) ? (bool?)null : true;
            }, _ReaderWriterLockSlim);
            // Writes fan the same value out to every sub-site while holding the write lock, which
            // excludes readers and other writers.
            set => WriteByLock(() =>
            {
                foreach (var subSite in Composite.Values)
                {
                    subSite.CurrentSiteState = value;
                }
            }, _ReaderWriterLockSlim);
        }

        /// <summary>
        /// Same aggregation rule as CurrentSiteState, applied to the previous state.
        /// </summary>
        public override bool? LastSiteState
        {
            get => ReadByLock(() =>
            {
                if (Composite.Values.Any(t => t.LastSiteState == false))
                {
                    return false;
                }

                return Composite.Values.All(t => t.LastSiteState == null) ? (bool?)null : true;
            }, _ReaderWriterLockSlim);
            set => WriteByLock(() =>
            {
                foreach (var subSite in Composite.Values)
                {
                    subSite.LastSiteState = value;
                }
            }, _ReaderWriterLockSlim);
        }

        /// <summary>
        /// Runs readFunc under a read lock; the lock is released even when readFunc throws, and the
        /// exception is rethrown unchanged.
        /// </summary>
        private static T? ReadByLock<T>(Func<T?> readFunc, ReaderWriterLockSlim lockSlim)
        {
            try
            {
                lockSlim.EnterReadLock();
                return readFunc();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                lockSlim.ExitReadLock();
            }
        }

        /// <summary>
        /// The write lock excludes readers and other writers, so two setters cannot interleave
        /// their fan-out and readers never see it half done.
        /// </summary>
        private static void WriteByLock(Action writeAction, ReaderWriterLockSlim lockSlim)
        {
            try
            {
                lockSlim.EnterWriteLock();
                writeAction();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                lockSlim.ExitWriteLock();
            }
        }

        private readonly ReaderWriterLockSlim _ReaderWriterLockSlim = new ReaderWriterLockSlim();
    }
}
