/*
 * Indexes the catalog's BinningInfo entries by test suite, then by signal name, and separately by
 * test number. Build checks each entry's fail soft bin name against the catalog's SoftBinMapInfo
 * list and replaces it with the matching catalog entry. It then groups entries by TestNo and
 * TestSuite, and entries that share a test number are linked as siblings and given the catalog
 * default pass bin. The Query overloads and Count only read the dictionaries that Build produced,
 * returning null, or -1 for Count, when nothing matches. Clear empties the dictionaries until
 * Build runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.BinMap;

namespace Ixvotor.Core.Model
{

    internal class BinningQuerier : IFlowBinningQuery
    {
        readonly IFlowCatalog _Catalog;

        readonly StringComparer _StringComparer;
        

        /// <summary>
        /// Keys use the comparer given to the constructor, so whether suite names match regardless
        /// of case depends on the caller.
        /// </summary>
        IReadOnlyDictionary<String, BinningByTestSuiteMap> _ByTestSuiteDictionary;


        IReadOnlyDictionary<uint, BinningInfo> _ByTestNoDictionary;

        public BinningQuerier(IFlowCatalog catalog, StringComparer stringComparer)
        {
            this._Catalog = catalog;
            this._StringComparer = stringComparer;
            this._ByTestSuiteDictionary = new Dictionary<string, BinningByTestSuiteMap>(stringComparer);
            this._ByTestNoDictionary = new Dictionary<uint, BinningInfo>();
        }



        public void Build()
        {

            var binningInfos = _Catalog.GetEnumerable<BinningInfo>();

            var softBinMapInfoByNameMap = _Catalog.GetEnumerable<SoftBinMapInfo>().ToMap(t => t.Name);

            Dictionary<uint, List<BinningInfo>> byTestNoDic = new Dictionary<uint, List<BinningInfo>>();

            Dictionary<string, List<BinningInfo>> byTestSuiteDic = new Dictionary<string, List<BinningInfo>>(this._StringComparer);

            // The default pass bin is read once and copied into every entry in BuildSiblings.
            var defaultPassBin = _Catalog.GetDefaultPassSoftBin();

            foreach (var binningInfo in binningInfos)
            {
                // An entry without a fail soft bin aborts the whole Build, and no dictionary is
                // replaced.
                if (binningInfo.FailSoftBin == null)
                {
                    throw new InvalidOperationException(
                        string.Format(Resource._70102, binningInfo));

                }

                var softBin = binningInfo.FailSoftBin.Name;

                // The fail soft bin is matched only by name, and the looked-up catalog entry
                // replaces the reference held by the binning.
                if (!softBinMapInfoByNameMap.TryGetValue(softBin, out var fullSoftBin))
                {
                    throw new InvalidOperationException(
                        string.Format(Resource._70103, binningInfo, softBin));
                }
                binningInfo.BuildTestNoMap();
                binningInfo.FailSoftBin = fullSoftBin;

                // Several entries may share a test number; they are collected so BuildSiblings can
                // link them.
                if (!byTestNoDic.TryGetValue(binningInfo.TestNo, out var items2))
                {
                    items2 = new List<BinningInfo>();
                    byTestNoDic[binningInfo.TestNo] = items2;
                }
                items2.Add(binningInfo);

                if (!byTestSuiteDic.TryGetValue(binningInfo.TestSuite, out var list))
                {
                    list = new List<BinningInfo>();
                    byTestSuiteDic[binningInfo.TestSuite] = list;
                }

                list.Add(binningInfo);
            }

            // Each suite's list becomes a per-signal map, and the outer dictionary keeps the same
            // comparer.
            this._ByTestSuiteDictionary = byTestSuiteDic
                .ToDictionary(t => t.Key, t => new BinningByTestSuiteMap(t.Value, _StringComparer), _StringComparer);

            // Each test number resolves to a single entry, the first of its group, after the whole
            // group has been linked.
            this._ByTestNoDictionary = byTestNoDic.ToDictionary(t => t.Key, t => BuildSiblings(t.Value, defaultPassBin));
        }


        BinningInfo BuildSiblings(List<BinningInfo> binnings, SoftBinMapInfo defaultPassBin)
        {

            foreach (var binning in binnings)
            {
                // Every entry in the group gets the default pass bin and the other group members
                // as siblings. For a group [A, B, C], A gets B and C, B gets A and C, and so on.
                binning.DefaultPassBin.UpdateFrom(defaultPassBin);

                binning.ResetSliblings(binnings.Except(new[] { binning }));
            }

            // The list is never empty because a list is only created just before an entry is
            // added. First is the earliest entry in catalog order for this test number.
            return binnings.First();
        }







        bool TryGetMap(String testSuite, out BinningByTestSuiteMap map)
        {
            return _ByTestSuiteDictionary.TryGetValue(testSuite, out map);
        }

        public BinningInfo Query(String testSuite)
        {
            if (TryGetMap(testSuite, out var map))
            {
                // The suite's default is the first value its signal map enumerates.
                return map.Default;
            }
            return null;
        }

        public BinningInfo Query(String testSuite, String signal)
        {
            if (TryGetMap(testSuite, out var map)
                && map.TryQuery(signal, out var binningInfo))
            {
                return binningInfo;
            }
            return null;
        }

        public Int32 Count(String testSuite)
        {
            if (TryGetMap(testSuite, out var map))
            {
                return map.Count;
            }
            // -1 means the suite is not indexed.
            return -1;

        }

        public BinningInfo Query(uint testNo)
        {
            if (_ByTestNoDictionary.TryGetValue(testNo, out var by))
            {
                return by;
            }
            return null;
        }

        /// <summary>
        /// 清除数据
        /// </summary>
        public void Clear()
        {
            // Both dictionaries are empty after this, so every query returns null and Count
            // returns -1.
            this._ByTestSuiteDictionary = new Dictionary<string, BinningByTestSuiteMap>();
            this._ByTestNoDictionary = new Dictionary<uint, BinningInfo>();
        }

        class BinningByTestSuiteMap
        {
            Dictionary<String, BinningInfo> _Map;

            public IEnumerable<BinningInfo> Values => _Map.Values;

            public BinningInfo Default => _Map.Values.FirstOrDefault();

            public Int32 Count { get { return this._Map.Count; } }

            public BinningByTestSuiteMap(IEnumerable<BinningInfo> binningInfos, StringComparer stringComparer)
            {
                this._Map = new Dictionary<string, BinningInfo>(stringComparer);


                foreach (var binningInfo in binningInfos)
                {
                    foreach (var item in binningInfo.Signals)
                    {
                        // When several entries of one suite list the same signal name, the last
                        // one enumerated overwrites the others.
                        this._Map[item.Name] = binningInfo;
                    }
                }

                // If no entry in the suite lists any signal, the map falls back to keys built from
                // TestSuite. TryQuery then succeeds only when the suite name itself is passed as
                // the signal.
                if (_Map.Count <= 0)
                {
                    _Map = binningInfos.ToMap(t => t.TestSuite);
                }

            }

            public Boolean TryQuery(String signal, out BinningInfo binningInfo)
            {
                return this._Map.TryGetValue(signal, out binningInfo);
            }

        }

    }



}
