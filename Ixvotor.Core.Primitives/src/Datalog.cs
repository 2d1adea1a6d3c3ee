/*
 * Writes one slot's results by appending text lines to four files in the output folder, choosing
 * the file by which post method is called. FTR and PTR records are formatted by WriteFTR and
 * WritePTR. Every line reaches disk through Write, which holds _Lock while it creates the folder
 * and appends, so lines written through one instance never interleave. FTR lines bound for
 * datalog.txt are also queued in _PendingFTRLines until PostReportTextFTR copies them into
 * report.txt. The STDF post methods return whether the result failed, or which sites failed, so
 * callers can act on it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NLog;
using Ixvotor.Core.Datalog.Interfaces;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives
{
    /// <summary>
    /// Datalog of one slot as plain text files in its output folder: FTR/PTR records (one line per
    /// site and pin, with P or F) and posted data in datalog.txt, raw text in rawtext.txt, report
    /// text in report.txt and the custom CSV in custom.csv. Every post appends at once.
    /// </summary>
    public class Datalog : IDatalog
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public const string DATALOG_FILE = "datalog.txt";
        public const string RAW_TEXT_FILE = "rawtext.txt";
        public const string REPORT_FILE = "report.txt";
        public const string CSV_FILE = "custom.csv";

        /// <summary>
        /// One lock guards both the file appends and the pending FTR list, because posts may come
        /// from several threads.
        /// </summary>
        private readonly object _Lock = new object();

        private readonly IFlowRunnerContext _Context;

        private readonly string _OutputFolder;

        /// <summary>
        /// FTR lines posted since the last <see cref="PostReportTextFTR"/>.
        /// </summary>
        private readonly List<string> _PendingFTRLines = new List<string>();

        /// <summary>
        /// Nothing touches the disk here; the folder is created by the first write.
        /// </summary>
        public Datalog(IFlowRunnerContext context, string outputFolder)
        {
            _Context = context;
            _OutputFolder = outputFolder;
        }

        public string GetOutputFolder()
        {
            return _OutputFolder;
        }

        public void Post(PersistenceTopic topic, IPersistenceData data)
        {
            // The data appears through its ToString, as string interpolation gives it.
            Write(DATALOG_FILE, $"POST {topic} {data}");
        }

        #region STDF

        /// <returns>True when the result fails.</returns>
        public bool PostFTR(ChannelInfo channelInfo, BinningInfo binningInfo, string patternName, bool resultPF, string resultDesc)
        {
            // The opposite of resultPF is returned, so true means the pin failed.
            WriteFTR(DATALOG_FILE, channelInfo.SiteNo, channelInfo.Name, binningInfo, patternName, resultPF, resultDesc);
            return !resultPF;
        }

        public bool PostFTR(int siteNo, BinningInfo binningInfo, bool resultPF)
        {
            WriteFTR(DATALOG_FILE, siteNo, null, binningInfo, null, resultPF, null);
            return !resultPF;
        }

        /// <summary>
        /// A site fails when its CurrentSiteState is false.
        /// </summary>
        /// <returns>The failing sites.</returns>
        public List<SiteInfo> PostFTR(IEnumerable<SiteInfo> siteInfos, BinningInfo binningInfo, string patternName)
        {
            var sites = siteInfos.ToList();
            // Only a state of exactly false counts as a failure, so a site logged as P here never
            // appears in the returned list.
            sites.ForEach(t => WriteFTR(DATALOG_FILE, t.No, null, binningInfo, patternName, t.CurrentSiteState != false, null));
            return sites.Where(t => t.CurrentSiteState == false).ToList();
        }

        /// <returns>The failing sites of the result.</returns>
        public List<SiteInfo> PostFTR(Result result, BinningInfo binningInfo)
        {
            WriteFTR(DATALOG_FILE, result, binningInfo);
            // Fail site numbers become SiteInfo objects through the slot's channel map, and
            // numbers without a site are dropped.
            return result.FailSites.Select(t => _Context.ChannelMapProvider.GetSiteInfo(t)).Where(t => t != null).ToList();
        }

        /// <returns>True when the value is outside the limits.</returns>
        public bool PostPTR(int siteNo, BinningInfo binningInfo, double resultValue)
        {
            // WritePTR returns true when the value passes, so the negation gives true when the
            // value is outside the limits.
            return !WritePTR(DATALOG_FILE, siteNo, null, binningInfo, resultValue);
        }

        public bool PostPTR(ChannelInfo channelInfo, BinningInfo binningInfo, double resultValue)
        {
            return !WritePTR(DATALOG_FILE, channelInfo.SiteNo, channelInfo.Name, binningInfo, resultValue);
        }

        #endregion

        #region Raw text

        public void PostRawTextPTR(ChannelInfo channelInfo, BinningInfo binningInfo, double resultValue)
        {
            // Raw text posts record the judgement in the line but return nothing to the caller.
            WritePTR(RAW_TEXT_FILE, channelInfo.SiteNo, channelInfo.Name, binningInfo, resultValue);
        }

        public void PostRawTextPTR(int siteNo, BinningInfo binningInfo, double resultValue)
        {
            WritePTR(RAW_TEXT_FILE, siteNo, null, binningInfo, resultValue);
        }

        /// <summary>
        /// The result's own table (pass and fail sites, error lines).
        /// </summary>
        public void PostRawTextFTR(Result result)
        {
            Write(RAW_TEXT_FILE, result.ToString());
        }

        public void PostRawTextFTR(Result result, BinningInfo binningInfo)
        {
            WriteFTR(RAW_TEXT_FILE, result, binningInfo);
        }

        public void PostRawTextFTR(ChannelInfo channelInfo, BinningInfo binningInfo, string patternName, bool resultPF)
        {
            WriteFTR(RAW_TEXT_FILE, channelInfo.SiteNo, channelInfo.Name, binningInfo, patternName, resultPF, null);
        }

        public void PostRawTextFTR(IEnumerable<SiteInfo> siteInfos, BinningInfo binningInfo, string patternName)
        {
            foreach (var siteInfo in siteInfos)
            {
                WriteFTR(RAW_TEXT_FILE, siteInfo.No, null, binningInfo, patternName, siteInfo.CurrentSiteState != false, null);
            }
        }

        public void PostRawText<T>(T data)
        {
            Write(RAW_TEXT_FILE, data?.ToString());
        }

        public void PostRawText<T>(Func<T> dataCreateFactory)
        {
            PostRawText(dataCreateFactory());
        }

        #endregion

        #region Report text

        public void PostReportText<T>(T data)
        {
            Write(REPORT_FILE, data?.ToString());
        }

        public void PostReportText<T>(Func<T> dataCreateFactory)
        {
            PostReportText(dataCreateFactory());
        }

        /// <summary>
        /// Copies the FTR records posted since the last call into the report.
        /// </summary>
        public void PostReportTextFTR()
        {
            string lines;
            lock (_Lock)
            {
                // The lines are joined and the list is cleared under one lock, so a line posted at
                // the same moment is either copied now or kept for the next call, and never lost
                // or copied twice.
                lines = string.Join(Environment.NewLine, _PendingFTRLines);
                _PendingFTRLines.Clear();
            }
            // With no pending lines the report gets nothing, not even an empty line.
            if (lines.Length > 0)
            {
                Write(REPORT_FILE, lines);
            }
        }

        public void PostReportTextPTR(ChannelInfo channelInfo, BinningInfo binningInfo, double value)
        {
            WritePTR(REPORT_FILE, channelInfo.SiteNo, channelInfo.Name, binningInfo, value);
        }

        #endregion

        #region Csv

        public void PostCsvHeader(List<string> header)
        {
            Write(CSV_FILE, string.Join(",", header));
        }

        /// <summary>
        /// Row "site,testNo,testName,value".
        /// </summary>
        public void PostCsvBody(int site, BinningInfo binning, string value)
        {
            // A null binning leaves the test number and name fields empty, because string.Join
            // writes a null element as an empty string; site 3 with value "1.5" gives "3,,,1.5".
            Write(CSV_FILE, string.Join(",", site, binning?.TestNo, binning?.TestName, value));
        }

        public void PostCsvFoot(List<string> foot)
        {
            Write(CSV_FILE, string.Join(",", foot));
        }

        #endregion

        #region Private

        private void WriteFTR(string file, Result result, BinningInfo binningInfo)
        {
            // An explicit binning takes precedence over the one carried by the result.
            binningInfo = binningInfo ?? result.BinningInfo;
            // Pass sites are logged first, then fail sites, each group in ascending site order.
            foreach (var site in result.PassSites.OrderBy(t => t))
            {
                WriteFTR(file, site, null, binningInfo, result.PatternName, true, null);
            }
            foreach (var site in result.FailSites.OrderBy(t => t))
            {
                WriteFTR(file, site, null, binningInfo, result.PatternName, false, null);
            }
        }

        private void WriteFTR(string file, int siteNo, string pin, BinningInfo binningInfo, string patternName, bool resultPF, string resultDesc)
        {
            // TrimEnd drops the trailing space left when resultDesc is null or empty; site 2
            // failing pattern P1 with no pin gives "FTR site=2 testNo=... test=... pin= pattern=P1
            // F".
            string line = $"FTR site={siteNo} testNo={GetTestNo(binningInfo, pin)} test={binningInfo?.TestName} pin={pin} pattern={patternName} {(resultPF ? "P" : "F")} {resultDesc}".TrimEnd();
            // Only lines bound for datalog.txt are queued for the report, so raw text FTR posts
            // never reach it.
            if (file == DATALOG_FILE)
            {
                lock (_Lock)
                {
                    _PendingFTRLines.Add(line);
                }
            }
            Write(file, line);
        }

        /// <returns>True when the value is within the limits.</returns>
        private bool WritePTR(string file, int siteNo, string pin, BinningInfo binningInfo, double value)
        {
            // A PTR record needs a binning, because its limits judge the value and its name, unit
            // and limits are printed.
            bool pass = binningInfo.JudgePF(value);
            // The invariant culture keeps '.' as the decimal separator whatever the machine
            // locale, and the limits are cast to float, which shortens their printed digits.
            Write(file, string.Format(CultureInfo.InvariantCulture,
                "PTR site={0} testNo={1} test={2} pin={3} value={4}{5} low={6} high={7} {8}",
                siteNo, GetTestNo(binningInfo, pin), binningInfo.TestName, pin, value, binningInfo.Unit,
                (float)binningInfo.LowLimit, (float)binningInfo.HighLimit, pass ? "P" : "F"));
            return pass;
        }

        /// <summary>
        /// The binning's test number plus the pin's place among its signals (the first signal, or
        /// an unknown pin, has the test number itself).
        /// </summary>
        private static uint? GetTestNo(BinningInfo binningInfo, string pin)
        {
            if (binningInfo == null)
            {
                return null;
            }
            // With signals A, B, C and TestNo 100, pin "b" matches B case-insensitively and gives
            // 101, while an unknown pin gives index -1, which Math.Max turns into 0, so 100.
            int index = pin == null ? 0 : binningInfo.Signals.FindIndex(t => string.Equals(t.Name, pin, StringComparison.OrdinalIgnoreCase));
            return binningInfo.TestNo + (uint)Math.Max(index, 0);
        }

        private void Write(string file, string text)
        {
            lock (_Lock)
            {
                // CreateDirectory does nothing when the folder exists, and calling it on every
                // write recreates a folder removed between posts.
                Directory.CreateDirectory(_OutputFolder);
                File.AppendAllText(Path.Combine(_OutputFolder, file), text + Environment.NewLine);
            }
            // Trace logging happens after the lock is released, so logging does not hold up other
            // writers.
            logger.Trace("Slot {0} {1}: {2}", _Context.SlotNo, file, text);
        }

        #endregion
    }
}
