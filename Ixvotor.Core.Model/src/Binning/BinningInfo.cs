/*
 * Describes one binning test item (its limits, open or closed bounds, unit, soft bins and the
 * signals it covers) and judges measured values against it. Judge tries the siblings first and
 * this item last, and returns the first one whose own limits take the value. When none does, it
 * falls back to the combined limit range with the default pass bin. BuildTestNoMap must run after
 * TestNo and SignalGroup are set, because it snapshots the pins and numbers each one; CalcTestNo
 * and Exists read that cache. BinningOffsetInfo holds a per-site offset table for one pin.
 */
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.ChannelMap;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvotor.Core.Model.Binning
{
    [Storable]
    public class BinningInfo : ICopiable<BinningInfo>
    {
        public const uint DISPLAY_INDEX_SELF_CALIBRATION = ushort.MaxValue;
        public const uint DISPLAY_INDEX_READ_ERROR_LINE = ushort.MaxValue + 1000U;

        public Guid Guid { get; set; }
        public String Name { get; set; }
        public String TestName
        {
            get { return Name; }
            set { Name = value; }
        }

        public uint TestNo { get; set; }
        public String TestSuite { get; set; }
        public BinningType Type { get; set; }
        public String Unit { get; set; }

        public Expressionable<Single> LowLimit { get; set; }
        public Expressionable<Single> HighLimit { get; set; }
        public BinningLimitFlags LimitFlags { get; set; }

        public Expressionable<double> Offset { get; set; }
        public SoftBinMapInfo FailSoftBin { get; set; }
        public SoftBinMapInfo PassSoftBin { get; set; }

        public DummySignalGroupInfo SignalGroup { get; set; }
        /// <summary>
        /// Before BuildTestNoMap runs, each read builds a new list from SignalGroup.AllPins. After
        /// it runs, the snapshot taken then is returned, so later pin changes aren't seen until the
        /// map is rebuilt.
        /// </summary>
        public List<SignalInfo> Signals
        {
            get
            {
                return _Signals ?? SignalGroup.AllPins.ToList();
            }
        }

        /// <summary>
        /// The creation order of these instances.
        /// For buid Testsuites order, do not use "TestNo" because of ChannelMap is Optioning.
        /// </summary>
        public uint Order { get; set; }
        public string TestTxtJoinSeparator { get; set; }

        /// <summary>
        /// True only when both limits are NaN. JudgeInternal then accepts every value, and
        /// IsIntersect treats the item as overlapping nothing.
        /// </summary>
        internal bool IsNaNLimit => Single.IsNaN(HighLimit) && Single.IsNaN(LowLimit);

        /// <summary>
        /// Spans the lowest low limit to the highest high limit across this item and its siblings;
        /// with no siblings it is just this item's own limits. Example: siblings [0,1] and [2,3]
        /// give [0,3].
        /// </summary>
        internal RangeFloat GlobalLimitRange
        {
            get
            {
                if (Siblings.Count > 0)
                {
                    var lowLimit = SiblingsAndSelf.Select(t => (float)t.LowLimit).Min();
                    var highLimit = SiblingsAndSelf.Select(t => (float)t.HighLimit).Max();
                    return new RangeFloat { Min = lowLimit, Max = highLimit };
                }

                return new RangeFloat { Min = LowLimit, Max = HighLimit };
            }
        }

        /// <summary>
        /// Pass bin that Judge hands out when a value misses every candidate but falls inside the
        /// global range. It is get-only, so copying updates it in place rather than replacing it.
        /// </summary>
        internal SoftBinMapInfo DefaultPassBin { get; }

        /// <summary>
        /// Siblings holds the other items judged together with this one. SiblingsAndSelf is the
        /// same set with this item added after them, and Judge tries candidates in that order. Both
        /// are set only through ResetSliblings, which keeps them in step.
        /// </summary>
        internal List<BinningInfo> Siblings { get; }
        internal List<BinningInfo> SiblingsAndSelf { get; }

        /// <summary>
        /// if signal is differential,a dummy signal name is GroupName,get Signal with ReadBins Index
        /// </summary>
        private List<SignalInfo> _Signals;

       
        /// <summary>
        /// Case-insensitive cache from signal name to test number, filled by BuildTestNoMap and
        /// added to by CalcTestNo.
        /// </summary>
        private Dictionary<string, uint> _TestNoMap = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);

        public BinningInfo()
        {
            Guid = Guid.NewGuid();
            Type = BinningType.None;
            Unit = "";
            LowLimit = new Expressionable<Single>(Single.NaN);
            HighLimit = new Expressionable<Single>(Single.NaN);
            LimitFlags = BinningLimitFlags.Close;
            Offset = new Expressionable<double>(0.0);
            PassSoftBin = new SoftBinMapInfo();
            FailSoftBin = new SoftBinMapInfo();
            DefaultPassBin = new SoftBinMapInfo();
            SignalGroup = new DummySignalGroupInfo();
            Order = 0U;
            TestTxtJoinSeparator = "_";
            // Both lists must exist before ResetSliblings fills them. With no siblings,
            // SiblingsAndSelf ends up holding just this item, which gives Judge one candidate to
            // try.
            Siblings = new List<BinningInfo>();
            SiblingsAndSelf = new List<BinningInfo>();
            ResetSliblings(new List<BinningInfo>());
        }

        internal void ResetSliblings(IEnumerable<BinningInfo> slibings)
        {
            Siblings.Reset(slibings);
            // Union yields the siblings first and then this item, and it drops duplicates, so a
            // list that already contains this item doesn't add it twice.
            SiblingsAndSelf.Reset(slibings.Union(new[] { this }));
        }

        /// <summary>
        /// A blank valueUnit means the raw value has no unit of its own and is converted straight
        /// into Unit. Otherwise it is converted from valueUnit into Unit.
        /// </summary>
        public Double Convert(Double rawValue, string valueUnit)
        {
            return string.IsNullOrWhiteSpace(valueUnit)
                ? IxvotorUnit.ConvertTo(rawValue, Unit)
                : IxvotorUnit.Convert(rawValue, valueUnit, Unit);
        }

        public Double Convert(Double rawValue)
        {
            return Convert(
                rawValue: rawValue,
                valueUnit: null);
        }

        /// <summary>
        /// Converts into this item's Unit first and then applies the sibling-aware judgement. A
        /// value that misses this item but hits a sibling therefore still counts as in range.
        /// </summary>
        internal Boolean IsInRange(Double rawValue, String valueUnit = null)
        {
            var value = Convert(
                rawValue: rawValue,
                valueUnit: valueUnit);
            return JudgePF(value);
        }

        public Boolean JudgePF(Double value)
        {
            return Judge(value).result == JudgeRangeResult.InRange;
        }

        /// <summary>
        /// default Binning Info's OK Bin 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public (JudgeRangeResult result, BinningInfo bin) Judge(Double value)
        {
            // Sort by. If higher limit pass, all of another will be skip.
            JudgeRangeResult judgeResult = JudgeRangeResult.InRange;
            // The first candidate whose own limits take the value wins, so an earlier sibling
            // shadows a later one with overlapping limits. Example: siblings A [0,1] and B [1,2]
            // with self [2,3], value 1.5: A reports Higher, B reports InRange, and (InRange, B) is
            // returned.
            foreach (var sibing in SiblingsAndSelf)
            {
                judgeResult = sibing.JudgeInternal((float)value);
                if (judgeResult == JudgeRangeResult.InRange)
                {
                    return (judgeResult, sibing);
                }
            }

            // Reached only when no candidate took the value; judgeResult then holds the last
            // candidate's result.
            if (Siblings.Count > 0)
            {
                // Siblings 中没有任何一个测试hit到.
                // 需要检查一次全局，如果Hit到了，返回成功。
                if (GlobalLimitRange.IsInRange((float)value))
                {
                    // A value in a gap between siblings, such as 1.5 against [0,1] and [2,3],
                    // lands here. The caller gets a clone whose pass bin is the default one, and
                    // this item's own PassSoftBin is left untouched.
                    var tmp = this.Clone();
                    tmp.PassSoftBin = DefaultPassBin;
                    return (JudgeRangeResult.InRange, tmp);
                }
            }

            // With no siblings, or with the value outside the global range, the last candidate's
            // failing result is returned, paired with this item.
            return (judgeResult, this);
        }

        private JudgeRangeResult JudgeInternal(float value)
        {
            // A NaN measurement, or an item with no limits, is accepted.
            if (float.IsNaN(value) || IsNaNLimit)
            {
                return JudgeRangeResult.InRange;
            }

            // A NaN low limit leaves the low side unbounded. A value equal to an open low limit is
            // rejected as LowEqual, while on a closed bound it passes. Example: limits 1 and 5
            // with LowOpen: 1 gives LowEqual and 5 gives InRange.
            if (!float.IsNaN(LowLimit))
            {
                var compareResult = Compare(value, LowLimit);
                if (compareResult < 0)
                {
                    return JudgeRangeResult.Lower;
                }
                if ((LimitFlags & BinningLimitFlags.LowOpen) == BinningLimitFlags.LowOpen && compareResult == 0)
                {
                    return JudgeRangeResult.LowEqual;
                }
            }

            // The same rule applies on the high side: a value above the limit is Higher, and a
            // value equal to an open high limit is HighEqual.
            if (!float.IsNaN(HighLimit))
            {
                var compareResult = Compare(value, HighLimit);
                if (compareResult > 0)
                {
                    return JudgeRangeResult.Higher;
                }
                if ((LimitFlags & BinningLimitFlags.HighOpen) == BinningLimitFlags.HighOpen && compareResult == 0)
                {
                    return JudgeRangeResult.HighEqual;
                }
            }

            return JudgeRangeResult.InRange;
        }

        /// <summary>
        /// if return 0 then equal, maxdelta= 0.0000000001
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="delta">maxdelta= 0.0000000001</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static int Compare(float first, float second, float delta = 0.0000000001f)
        {
            // Values closer than delta count as equal; otherwise the ordinary float ordering
            // decides.
            if (Math.Abs(first - second) < delta)
            {
                return 0;
            }

            return first.CompareTo(second);
        }

        /// <summary>
        /// Example: TestNo 100 with pins A, B and C maps A to 100, B to 101 and C to 102. Clearing
        /// first drops names from an earlier pin set, and a repeated name keeps the number of its
        /// last position.
        /// </summary>
        public void BuildTestNoMap()
        {
            _TestNoMap.Clear();
            _Signals = SignalGroup.AllPins.ToList();
            uint index = 0;
            foreach (var signal in Signals)
            {
                _TestNoMap[signal.Name] = TestNo + index;
                index++;
            }
        }

        internal UInt32 CalcTestNo(String signal)
        {
            if (_TestNoMap.TryGetValue(signal, out uint result))
            {
                return result;
            }

            // On a cache miss the position is looked up ignoring case. An unknown signal gives -1,
            // and both -1 and 0 give offset 0, so the signal gets TestNo itself. The result is
            // cached either way.
            var index = Signals.FindIndex(t => StringComparer.OrdinalIgnoreCase.Equals(t.Name, signal));
            uint offset = index > 0 ? (uint)index : 0u;
            result = TestNo + offset;
            _TestNoMap[signal] = result;
            return result;
        }

        /// <summary>
        /// Checks the cache first and then the current Signals list, both ignoring case.
        /// </summary>
        internal bool Exists(string signal)
        {
            if (_TestNoMap.ContainsKey(signal))
            {
                return true;
            }

            return Signals.Exists(t => StringComparer.OrdinalIgnoreCase.Equals(t.Name, signal));
        }

        internal string GetFormattedRange()
        {
            var lowLimit = LowLimit;
            var highLimit = HighLimit;
            // Only the exact flag values pick open brackets; any other value, including Close,
            // prints closed brackets. Example: LowOpen with limits 1 and 5 prints (1, 5].
            switch (LimitFlags)
            {
                case BinningLimitFlags.LowOpen: return $"({lowLimit}, {highLimit}]";
                case BinningLimitFlags.HighOpen: return $"[{lowLimit}, {highLimit})";
                case BinningLimitFlags.Open: return $"({lowLimit}, {highLimit})";
                case BinningLimitFlags.Close:
                default: return $"[{lowLimit}, {highLimit}]";
            }
        }

        [DocBrowsable(DocBrowsableState.Never)]
        public static bool IsIntersect(BinningInfo first, BinningInfo second)
        {
            // Null items, and items with no limits, never count as intersecting.
            if (first == null || second == null)
            {
                return false;
            }
            if (first.IsNaNLimit || second.IsNaNLimit)
            {
                return false;
            }

            // A NaN limit leaves that side unbounded, so it stands for an infinite bound here.
            float firstLow = float.IsNaN(first.LowLimit) ? float.NegativeInfinity : first.LowLimit;
            float firstHigh = float.IsNaN(first.HighLimit) ? float.PositiveInfinity : first.HighLimit;
            float secondLow = float.IsNaN(second.LowLimit) ? float.NegativeInfinity : second.LowLimit;
            float secondHigh = float.IsNaN(second.HighLimit) ? float.PositiveInfinity : second.HighLimit;

            // first 的范围内包含了 second 至少一个边界
            var firstCase1 = first.JudgeInternal(secondLow);
            var firstCase2 = first.JudgeInternal(secondHigh);
            var firstCase3 = first.JudgeInternal((secondLow + secondHigh) / 2.0f);

            // second 的范围内包含了 first 至少一个边界
            var secondCase1 = second.JudgeInternal(firstLow);
            var secondCase2 = second.JudgeInternal(firstHigh);
            var secondCase3 = second.JudgeInternal((firstLow + firstHigh) / 2.0f);

            // Six probes test each item's bounds and midpoint against the other item's limits, and
            // more than one hit counts as overlap. Example: [0,10] and [5,20] hit on 5 in the
            // first, 10 in the second and midpoint 5 in the second, three hits in all. Touching
            // closed ranges [0,5] and [5,10] still hit twice and so intersect, while disjoint
            // ranges hit none.
            return new[] { firstCase1, firstCase2, firstCase3, secondCase1, secondCase2, secondCase3 }.Count(t => t == JudgeRangeResult.InRange) > 1;
        }

        public BinningInfo Clone()
        {
            return DataHelper.Copy(this);
        }

        /// <summary>
        /// The soft bins and signal group get their own copies. Sibling references are shared with
        /// the source, but the sibling lists are rebuilt with this item as self. BuildTestNoMap
        /// runs last because it needs the new TestNo and SignalGroup.
        /// </summary>
        private void UpdatePayloadFieldsFrom(BinningInfo source)
        {
            Guid = source.Guid;
            Name = source.Name;
            TestNo = source.TestNo;
            TestSuite = source.TestSuite;
            HighLimit = source.HighLimit;
            LowLimit = source.LowLimit;
            LimitFlags = source.LimitFlags;
            Unit = source.Unit;
            Type = source.Type;
            Offset = source.Offset;

            PassSoftBin = DataHelper.Copy(source.PassSoftBin);
            FailSoftBin = DataHelper.Copy(source.FailSoftBin);
            SignalGroup = DataHelper.Copy(source.SignalGroup);

            Order = source.Order;
            TestTxtJoinSeparator = source.TestTxtJoinSeparator;
            DefaultPassBin.UpdateFrom(source.DefaultPassBin);
            ResetSliblings(source.Siblings);
            BuildTestNoMap();
        }

        /// <summary>
        /// CopyFrom and UpdateFrom do the same thing here.
        /// </summary>
        public void CopyFrom(BinningInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(BinningInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public override string ToString()
        {
            return $"TestNo: {TestNo}, TestSuite: {TestSuite}, TestName: {TestName}";
        }
    }

    [DocBrowsable(DocBrowsableState.Never)]
    public class BinningOffsetInfo
    {
        /// <summary>
        /// Maps site number to offset. The caller's dictionary is stored as is, so later changes
        /// the caller makes to it show through.
        /// </summary>
        readonly Dictionary<int, double> _OffsetBySiteDic;

        /// <param name="testSuite">In OffsetSetup, it will always be null.</param>
        /// <param name="pinName">Pin name</param>
        /// <param name="isCompensate"></param>
        /// <param name="unit">Measure unit</param>
        /// <param name="offsetBySiteDic"></param>
        public BinningOffsetInfo(string testSuite, string pinName, bool isCompensate, string unit, Dictionary<int, double> offsetBySiteDic)
        {
            PinName = pinName;
            IsCompensate = isCompensate;
            Unit = unit;
            _OffsetBySiteDic = offsetBySiteDic;
            TestSuite = testSuite;
        }

        public string PinName { get; }

        public string TestSuite { get; }

        public bool IsCompensate { get; }

        public string Unit { get; }

        /// <summary>
        /// A site missing from the table has offset 0.
        /// </summary>
        public double GetOffsetValue(int siteNo)
        {
            return _OffsetBySiteDic.TryGetValue(siteNo, out var result) ? result : 0;
        }
    }
}
