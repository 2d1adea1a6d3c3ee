// ReSharper disable StringLiteralTypo
namespace Ixvotor.Core.Model.ChannelMap
{
    using System.Collections.Generic;
    using System.Linq;
    using Ixvotor.Core.Common;
    using static Ixvotor.Core.Common.ICopiableComparer;

    [Storable]
    public class SignalGroupInfo : ICopiable<SignalGroupInfo>, IEnumerable<SignalInfo>
    {
        public System.Guid Guid { get; set; }

        public virtual SignalGroupType Type { get; set; }

        public virtual string Name { get; set; }

        public List<SignalGroupInfo> Children { get; private set; }

        public List<SignalInfo> Signals { get; private set; }

        /// <summary>
        /// Gets all children, grandchildren and so on, in the tree of this signal groups.
        /// </summary>
        public IEnumerable<SignalGroupInfo> Descendants => Children.Union(Children.SelectMany(t => t.Descendants));

        /// <summary>
        /// Gets this and its all descendants.
        /// </summary>
        public IEnumerable<SignalGroupInfo> SelfAndDescendants => new[] { this }.Union(Descendants);

        /// <summary>
        /// Gets all the ATEPin instances both in itself and its all descendants.
        /// </summary>
        public IEnumerable<SignalInfo> AllPins
        {
            get
            {
                // Gathers the signals of this group first and then of every descendant at any
                // depth. Repeats are dropped by the PinByName comparer, keeping the first signal
                // with a given name.
                return SelfAndDescendants
                           .SelectMany(t => t.Signals)
                           .Distinct(PinByName);
            }
        }

        public string Tag { get; set; }

        /// <summary>
        /// Starts as a Normal group with empty child and signal lists and a new Guid.
        /// </summary>
        public SignalGroupInfo()
        {
            Guid = System.Guid.NewGuid();
            Type = SignalGroupType.Normal;
            Children = new List<SignalGroupInfo>();
            Signals = new List<SignalInfo>();
        }

        public SignalGroupInfo(string name, SignalGroupType type): this()
        {
            Name = name;
            Type = type;
        }

        public SignalGroupInfo ResetSignals(IEnumerable<SignalInfo> signals)
        {
            // The old signals are dropped before the new ones are added, so the list holds only
            // the given signals.
            Signals.Clear();
            Signals.AddRange(signals);
            return this;
        }

        public SignalGroupInfo ResetGroups(IEnumerable<SignalGroupInfo> groups)
        {
            Children.Clear();
            Children.AddRange(groups);
            return this;
        }

        public string Format(string separator)
        {
            // Union removes repeated names, so a child group and a signal that share one name
            // appear only once.
            return string.Join(separator,
                Children.Select(g => g.Name)
                    .Union(Signals.Select(t => t.Name)));
        }

        public string Format(char separator)
        {
            return Format(separator.ToString());
        }

        public IEnumerable<SignalInfo> Select(params SignalGroupType[] limitType)
        {
            // With no types given, only Normal groups are searched, so Select() returns the
            // deduplicated signals of the Normal groups in this tree.
            if (limitType == null || !limitType.Any())
            {
                limitType = new[] { SignalGroupType.Normal };
            }
            return SelfAndDescendants
                           .Where(t => limitType.Contains(t.Type))
                           .SelectMany(t => t.Signals)
                           .Distinct(PinByName);
        }

    
        public int RemoveAll(System.Guid guid)
        {
            // Removes matches only from Normal groups and returns the total removed; for example,
            // one match here and one in a child of another type returns 1.
            return SelfAndDescendants.Sum(t =>
            {
                if (t.Type == SignalGroupType.Normal)
                {
                    return t.Signals.RemoveAll(x => x.Guid == guid);
                }

                return 0;
            });
        }

        public IEnumerator<SignalInfo> GetEnumerator()
        {
            // Enumerating the group yields AllPins, so foreach and LINQ see the deduplicated pins
            // of the whole tree, not only Signals.
            foreach (var item in AllPins)
            {
                yield return item;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public SignalGroupInfo Clone()
        {
            return DataHelper.Copy(this);
        }

        protected void UpdatePayloadFieldsFrom(SignalGroupInfo source)
        {
            // The Guid is copied, so the copy keeps the source's identity, which RemoveAll and
            // other Guid lookups rely on.
            Guid = source.Guid;
            Type = source.Type;
            Name = source.Name;
            // Both lists are replaced with new lists from DataHelper.CopyList rather than filled
            // in place.
            Children = DataHelper.CopyList(source.Children);
            Signals = DataHelper.CopyList(source.Signals);
        }

        public void CopyFrom(SignalGroupInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(SignalGroupInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public override string ToString()
        {
            return $"Signal Group: {Name}";
        }
    }
}
