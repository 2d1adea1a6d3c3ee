/*
 * Holds binning offsets keyed by test suite and pin name and answers lookups against them. Update
 * swaps in a new map and checks every entry against the binning rule the catalog returns for the
 * same suite and pin. Each offset's unit must equal its rule's unit, ignoring case. On any failure
 * the previous map is put back and the exception is rethrown. GetBinningOffsetInfo reads whichever
 * map was last accepted.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Binning;


namespace Ixvotor.Core.Model
{
    /// <summary>
    ///提供Binning Offset文件的查询
    /// </summary>
    public class BinningOffsetQuery
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Consulted only while validating, to find the binning rule behind each offset.
        /// </summary>
        private readonly FlowCatalog _Catalog;

        /// <summary>
        /// Lookups use the comparer of the dictionary last passed to Update; the initial empty map
        /// uses default tuple equality, which is case-sensitive.
        /// </summary>
        private IReadOnlyDictionary<(string testSuite, string pinName), BinningOffsetInfo> _BinningOffsetMap;
        /// <summary>
        ///获取BinningOffsetQuery类的一个新实例
        /// </summary>
        /// <param name="catalog">从该目录中加载文件</param>
        public BinningOffsetQuery(FlowCatalog catalog)
        {
            _Catalog = catalog;
            // Starting empty makes GetBinningOffsetInfo return null before the first Update
            // instead of failing.
            this._BinningOffsetMap = new Dictionary<(string testSuite, string pinName), BinningOffsetInfo>();
        }
        /// <summary>
        ///Checks that the unit of each binning offset matches the unit of its binning
        /// </summary>
        private void Initialize()
        {
            // The map is null only when Update was given null; that map is then accepted without
            // checks.
            if (_BinningOffsetMap != null)
            {
                foreach (var binningOffset in _BinningOffsetMap.Values)
                {
                    // Throws if an offset's suite or pin is blank or has no binning rule. This
                    // stops Update, and Update then restores the previous map.
                    var binning = GetBinningByTestSuiteAndSignal(binningOffset.TestSuite, binningOffset.PinName);

                    // For example, an offset unit of "mV" passes against a binning unit of "MV",
                    // but fails against "V".
                    if (binningOffset.Unit.ToLower() != binning.Unit.ToLower())
                    {
                        // Message arguments in order: the offset's suite, pin and unit, then the
                        // binning's suite and unit.
                        List<string> paraStr=new List<string>
                        {
                            binningOffset.TestSuite,
                            binningOffset.PinName,
                            binningOffset.Unit,
                            binning.TestSuite,
                            binning.Unit
                        };
                        IxvotorException notFoundException = new IxvotorException(Level.Error, Module.Model,"_70134",null, paraStr.ToArray());
                        // The exception is logged here; Update's catch rethrows it unchanged.
                        logger.Error(notFoundException);
                        throw notFoundException;
                    }
                }
            }
        }
        /// <summary>
        ///根据被测试套件（Test Suite）和信号名称（signal）获取Binning信息
        /// </summary>
        /// <param name="testSuite">被测试套件（Test Suite）</param>
        /// <param name="signal">信号名称（signal）</param>
        /// <returns></returns>
        private BinningInfo GetBinningByTestSuiteAndSignal(string testSuite, string signal)
        {
            // Null, empty and whitespace-only names are all rejected with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(testSuite))
            {
                throw new ArgumentNullException(nameof(testSuite));
            }
            if (string.IsNullOrWhiteSpace(signal))
            {
                throw new ArgumentNullException(nameof(signal));
            }

            BinningInfo binning = _Catalog.BinningQuery.Query(testSuite, signal);

            if (binning == null)
            {
                throw new KeyNotFoundException($"Cannot find binning, Name: {testSuite}, Signal: {signal}");

            }

            // Returns the result of Clone, not the instance the catalog holds.
            return binning.Clone();
        }
        /// <summary>
        ///更新BinningOffsetQuery实例内部保持的对象指向
        /// </summary>
        public void Update(Dictionary<(string testSuite, string pinName), BinningOffsetInfo> binningOffsetInfoByTestNoDic)
        {
            // Kept so that a failed validation leaves the query exactly as it was.
            var previousMap = this._BinningOffsetMap;
            // Set before Initialize because Initialize validates the field. The caller's
            // dictionary is stored by reference, not copied.
            this._BinningOffsetMap = binningOffsetInfoByTestNoDic;
            try
            {
                Initialize();
            }
            catch
            {
                this._BinningOffsetMap = previousMap;
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }
        /// <summary>
        ///根据被测试套件（Test Suite）和管脚（Pin）名称获取BinningOffset信息
        /// </summary>
        /// <param name="testSuite">测试套</param>
        /// <param name="pinName">管脚名称</param>
        /// <returns></returns>
        public BinningOffsetInfo GetBinningOffsetInfo(string testSuite, string pinName)
        {
            // A null map, accepted from Update, answers every lookup with null.
            if (_BinningOffsetMap == null)
            {
                return null;
            }

            // Exact lookup on the (suite, pin) pair; a missing pair yields null rather than an
            // exception.
            if (!_BinningOffsetMap.TryGetValue((testSuite, pinName), out BinningOffsetInfo info))
            {
                return null;
            }

            return info;
        }
    }
}
