/*
 * Indexes the catalog's binning rules so they can be found by test suite, by suite and signal, or
 * by test number. Build reads every BinningInfo and SoftBinMapInfo from the catalog. It swaps each
 * rule's pass and fail soft bins for the catalog entries of the same name, then groups the rules
 * by suite and by test number. Rules that share a test number are linked as siblings, and each
 * rule's DefaultPassBin is updated from the catalog's default pass bin. The query methods only
 * read the dictionaries Build produced, returning null or -1 when nothing matches.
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
    internal class BinningQuery : IFlowBinningQuery
    {
        private readonly IFlowCatalog _Catalog;
        /// <summary>
        /// Governs how suite names and signal names are matched in both the outer and per-suite
        /// dictionaries.
        /// </summary>
        private readonly StringComparer _StringComparer;

        /// <summary>
        /// Suite name to its rules keyed by signal.
        /// </summary>
        private IReadOnlyDictionary<string, BinningByTestSuiteMap> _ByTestSuiteDictionary;
        /// <summary>
        /// Test number to the first rule of its group.
        /// </summary>
        private IReadOnlyDictionary<uint, BinningInfo> _ByTestNoDictionary;

        public BinningQuery(IFlowCatalog catalog, StringComparer stringComparer)
        {
            this._Catalog = catalog;
            this._StringComparer = stringComparer;
            this._ByTestSuiteDictionary = new Dictionary<string, BinningByTestSuiteMap>(stringComparer);
            this._ByTestNoDictionary = new Dictionary<uint, BinningInfo>();
        }

        public void Build()
        {
            IEnumerable<BinningInfo> binningInfos = _Catalog.GetEnumerable<BinningInfo>();
            // Soft bins by name, so SyncBinMap can resolve the bin names each rule carries.
            Dictionary<string, SoftBinMapInfo> softBinInfoByNameDic = _Catalog.GetEnumerable<SoftBinMapInfo>().ToMap(t => t.Name);

            var tempByTestNoDictionary = new Dictionary<uint, List<BinningInfo>>();
            var manyTestSuiteDic = new Dictionary<string, List<BinningInfo>>(_StringComparer);
            // Checked before the loop, so Build fails even when the catalog has no rules.
            var defaultPassSoftBin = _Catalog.GetDefaultPassSoftBin();
            if (defaultPassSoftBin == null)
            {
                throw new IxvotorException(Level.Error, Module.Model, "_70186", null, new object[] { "PASS" });
            }
            foreach (var binningInfo in binningInfos)
            {
                binningInfo.BuildTestNoMap();

                // Throws when a soft bin is missing. That stops Build before either index field is
                // replaced, so the previous indexes stay in use.
                SyncBinMap(binningInfo, softBinInfoByNameDic);

                //Build mapping of the TestNo to the binningInfo, because only one TestNo for one BinningInfo
                if (!tempByTestNoDictionary.TryGetValue(binningInfo.TestNo, out List<BinningInfo> binningByTestNo))
                {
                    binningByTestNo = new List<BinningInfo>();
                    tempByTestNoDictionary[binningInfo.TestNo] = binningByTestNo;
                }
                binningByTestNo.Add(binningInfo);

                //Build mapping of the TestSuite to the binningInfo, because one TestSuite can map to many test signal
                if (!manyTestSuiteDic.TryGetValue(binningInfo.TestSuite, out List<BinningInfo> testSuiteBinning))
                {
                    testSuiteBinning = new List<BinningInfo>();
                    manyTestSuiteDic[binningInfo.TestSuite] = testSuiteBinning;
                }
                testSuiteBinning.Add(binningInfo);
            }

            // Both index fields are assigned only after every rule has been processed without
            // error.
            _ByTestSuiteDictionary = manyTestSuiteDic.ToDictionary(t => t.Key, t => new BinningByTestSuiteMap(t.Value, _StringComparer), _StringComparer);
            // Each test number resolves to the first rule in its group, in catalog enumeration
            // order.
            _ByTestNoDictionary = tempByTestNoDictionary.ToDictionary(t => t.Key, t => BuildSiblings(t.Value, defaultPassSoftBin));
        }

        private void SyncBinMap(BinningInfo binningInfo, Dictionary<string, SoftBinMapInfo> binMapDict)
        {
            // Both bins are required, because their names are the keys looked up below.
            if (binningInfo.FailSoftBin == null || binningInfo.PassSoftBin == null)
            {
                throw new InvalidOperationException(string.Format(Resource._70102, binningInfo));
            }
            else
            {
                string softFailBinName = binningInfo.FailSoftBin.Name;
                if (!binMapDict.TryGetValue(softFailBinName, out SoftBinMapInfo softFailBinMapInfo))
                {

                    throw new InvalidOperationException(string.Format(Resource._70103, binningInfo, softFailBinName));
                }

                // Rules end up holding the catalog's soft-bin entries instead of the objects they
                // were loaded with.
                binningInfo.FailSoftBin = softFailBinMapInfo;

                string softPassBinName = binningInfo.PassSoftBin.Name;
                if (!binMapDict.TryGetValue(softPassBinName, out SoftBinMapInfo softPassBinMapInfo))
                {
                    throw new InvalidOperationException(string.Format(Resource._70103, binningInfo, softPassBinName));
                }
                binningInfo.PassSoftBin = softPassBinMapInfo;
            }
        }

        private BinningInfo BuildSiblings(List<BinningInfo> binnings, SoftBinMapInfo defaultPassBin)
        {
            foreach (var binningInfo in binnings)
            {
                binningInfo.DefaultPassBin.UpdateFrom(defaultPassBin);
                // Each rule's siblings are the other rules in its group. For example, if A, B and
                // C share test number 5, A gets B and C, B gets A and C, and 5 maps to A.
                binningInfo.ResetSliblings(binnings.Except(new List<BinningInfo>() { binningInfo }));
            }

            // The list is never empty, because Build creates it only when adding a rule.
            return binnings.First();
        }

        private bool TryGetMap(string testSuite, out BinningByTestSuiteMap map)
        {
            return _ByTestSuiteDictionary.TryGetValue(testSuite, out map);
        }

        public BinningInfo Query(string testSuite)
        {
            if(TryGetMap(testSuite, out BinningByTestSuiteMap map))
            {
                // With no signal given, the first rule in the suite's map stands for the whole
                // suite.
                return map.Default;
            }
            else
            {
                return null;
            }
        }

        public BinningInfo Query(string testSuite, string signal)
        {
            // The suite and the signal must both match; either miss returns null.
            if(TryGetMap(testSuite, out BinningByTestSuiteMap map) && map.TryQuery(signal, out BinningInfo result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        public int Count(string testSuite)
        {
            if (TryGetMap(testSuite, out BinningByTestSuiteMap map))
            {
                return map.Count;
            }
            else
            {
                // -1 marks an unknown suite.
                return -1;
            }
        }

        public BinningInfo Query(uint testNo)
        {
            if(_ByTestNoDictionary.TryGetValue(testNo, out BinningInfo result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        public void Clear()
        {
            // After Clear, every query returns null or -1 until Build runs again.
            this._ByTestSuiteDictionary = new Dictionary<string, BinningByTestSuiteMap>();
            this._ByTestNoDictionary = new Dictionary<uint, BinningInfo>();
        }

        /// <summary>
        /// Maps one suite's signal names to the rule that covers each signal.
        /// </summary>
        private class BinningByTestSuiteMap
        {
            private Dictionary<string, BinningInfo> _Map;

            public IEnumerable<BinningInfo> Values => _Map.Values;

            public BinningInfo Default => _Map.Values.FirstOrDefault();

            public int Count => _Map.Count;

            public BinningByTestSuiteMap(IEnumerable<BinningInfo> binningInfos, StringComparer stringComparer)
            {
                _Map = new Dictionary<string, BinningInfo>(stringComparer);
                foreach (var binningInfo in binningInfos)
                {
                    foreach (var signal in binningInfo.Signals)
                    {
                        // If two rules in a suite list the same signal, the later one in
                        // enumeration order wins.
                        _Map[signal.Name] = binningInfo;
                    }
                }

                // When no rule lists signals, rules are keyed by suite name instead, so
                // Query(testSuite, testSuite) can still find them.
                if(_Map.Count == 0)
                {
                    _Map = binningInfos.ToMap(t => t.TestSuite);
                }
            }

            public bool TryQuery(string signal, out BinningInfo binningInfo)
            {
                return _Map.TryGetValue(signal, out binningInfo);
            }
        }
    }
}
