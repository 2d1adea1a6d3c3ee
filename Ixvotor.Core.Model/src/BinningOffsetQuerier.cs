/*
 * Holds binning offsets supplied by callers and checks each one against the binning that the
 * catalog's BinningQuerier returns for the same test suite and pin. Update swaps in a new
 * dictionary and then runs Initialize, which compares units. If a check throws, Update puts the
 * previous dictionary back, so a failed update leaves the earlier offsets in force.
 * GetBinningOffsetInfo reads the dictionary with a composite "testSuite_pinName" key.
 */
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Binning;

namespace Ixvotor.Core.Model
{
    public class BinningOffsetQuerier
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// GetBinningOffsetInfo looks entries up by "{testSuite}_{pinName}", so entries must be
        /// keyed that way to be found; for example, suite "TS1" and pin "VDD" give the key
        /// "TS1_VDD".
        /// </summary>
        Dictionary<string, BinningOffsetInfo> _BinningOffsetInfoByTestNoDic { get; set; }

        readonly FlowCatalog _Catalog;

        private void Initialize()
        {
            // A null dictionary passed to Update skips every check and is accepted.
            if (_BinningOffsetInfoByTestNoDic != null)
            {
                foreach (var item in _BinningOffsetInfoByTestNoDic.Values)
                {
                    // This throws if the offset's suite or pin is blank or has no binning, so one
                    // unmatched offset fails the whole Update.
                    var info = GetBinningByTestSuiteAndSignal(item.TestSuite, item.PinName);
                    //Unit单位不一样
                    if (item.Unit.ToLower() != info.Unit.ToLower())
                    {
                        var ex = new IxvotorException(Level.Error, Module.Flow, "_70134", null, item.TestSuite, item.PinName, item.Unit, info.TestSuite, info.Unit);
                        BinningOffsetQuerier.logger.Error(ex);
                        //抛出异常
                        throw ex;
                    }
                }
            }
        }

        private BinningInfo GetBinningByTestSuiteAndSignal(string testSuite, string signal)
        {
            // null should be never passed.
            if (string.IsNullOrWhiteSpace(testSuite))
            {
                throw new ArgumentNullException(nameof(testSuite));
            }
            // null should be never passed.
            if (string.IsNullOrWhiteSpace(signal))
            {
                throw new ArgumentNullException(nameof(signal));
            }

            var result = _Catalog.BinningQuerier.Query(testSuite, signal);

            if (result == null)
            {
                throw new KeyNotFoundException("Cannot find binning, Name: " + testSuite + ", Signal: " + signal);
            }

            return result.Clone();
        }

        public BinningOffsetQuerier(FlowCatalog catalog)
        {
            _Catalog = catalog;
            _BinningOffsetInfoByTestNoDic = new Dictionary<string, BinningOffsetInfo>();
        }

        public void Update(Dictionary<string, BinningOffsetInfo> binningOffsetInfoByTestNoDic)
        {
            // The new offsets are stored before validation; if validation throws, the
            // previous offsets are restored.
            var previous = _BinningOffsetInfoByTestNoDic;
            // The dictionary is assigned before checking because Initialize reads the field rather
            // than a parameter.
            _BinningOffsetInfoByTestNoDic = binningOffsetInfoByTestNoDic;
            try
            {
                Initialize();
            }
            catch
            {
                _BinningOffsetInfoByTestNoDic = previous;
                // A bare throw rethrows the original exception after the rollback.
                throw;
            }
        }

        public BinningOffsetInfo GetBinningOffsetInfo(string testSuite, string pinName)
        {
            var key = $"{testSuite}_{pinName}";
            // The null guard covers Update(null); every lookup then returns null.
            if (_BinningOffsetInfoByTestNoDic != null && _BinningOffsetInfoByTestNoDic.TryGetValue(key, out var item))
            {
                return item;
            }
            return null;
        }
    }
}
