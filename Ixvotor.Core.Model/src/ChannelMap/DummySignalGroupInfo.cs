/*
 * Represents a plain group whose Type always reads Normal and whose Name is made from its members:
 * child group names, then signal names, joined by commas. It can be built from a list of signals
 * or from another group, and its copy methods use the base group's field copy.
 */
namespace Ixvotor.Core.Model.ChannelMap
{
    using System.Collections.Generic;
    using Ixvotor.Core.Common;

    /// <summary>
    /// Represent a normal pin or pin sequence to which DPS should be connected, and not for triggering.
    /// </summary>
    public sealed class DummySignalGroupInfo : SignalGroupInfo, ICopiable<DummySignalGroupInfo>
    {
        /// <summary>
        /// Only the getter is overridden, so a value written to Type through the base setter is
        /// stored but never read back here.
        /// </summary>
        public override SignalGroupType Type => SignalGroupType.Normal;

        /// <summary>
        /// For example, children G1 and signals a and b give "G1,a,b"; the name changes whenever
        /// the members change.
        /// </summary>
        public override string Name => Format(',');

        public DummySignalGroupInfo()
        {
        }

        public DummySignalGroupInfo(IEnumerable<SignalInfo> signals)
            : this()
        {
            ResetSignals(signals);
        }

        public DummySignalGroupInfo(SignalGroupInfo group)
                :this()
        {
            // The argument is a SignalGroupInfo, so this binds to the base field copy: the new
            // group takes the source's Guid and copied child and signal lists.
            UpdatePayloadFieldsFrom(group);
        }

        public DummySignalGroupInfo Clone()
        {
            return DataHelper.Copy(this);
        }

        void UpdatePayloadFieldsFrom(DummySignalGroupInfo source)
        {
            base.UpdatePayloadFieldsFrom(source);
        }

        public void CopyFrom(DummySignalGroupInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(DummySignalGroupInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }
    }
}
