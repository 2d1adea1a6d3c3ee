/*
 * Contract for test data logging that combines four outputs in IDatalog: STDF records, raw text,
 * report text and CSV, plus an output folder query and a generic Post by persistence topic. FTR
 * methods take pass/fail results and PTR methods take numeric values, matching the STDF functional
 * and parametric test records. Each is keyed by a channel, a site number, a site collection or a
 * Result.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Datalog.Interfaces;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives
{
    /// <summary>
    /// Datalog Interface
    /// </summary>
    public interface IDatalog : IDatalogSTDF, IDatalogRawText, IDatalogReportText, IDatalogCsv
    {
        string GetOutputFolder();
        void Post(PersistenceTopic topic, IPersistenceData data);
    }

    /// <summary>
    /// STDF
    /// </summary>
    public interface IDatalogSTDF
    {
        bool PostFTR(ChannelInfo channelInfo, BinningInfo binningInfo, string patternName, bool resultPF, string resultDesc);

        bool PostFTR(int siteNo, BinningInfo binningInfo, bool resultPF);

        /// <summary>
        /// The collection and Result overloads return a List of SiteInfo rather than a single bool.
        /// </summary>
        List<SiteInfo> PostFTR(IEnumerable<SiteInfo> siteInfos, BinningInfo binningInfo, string patternName);

        List<SiteInfo> PostFTR(Result result, BinningInfo binningInfo);

        bool PostPTR(int siteNo, BinningInfo binningInfo, double resultValue);

        bool PostPTR(ChannelInfo channelInfo, BinningInfo binningInfo, double resultValue);
    }

    public interface IDatalogRawText
    {

        void PostRawTextPTR(ChannelInfo channelInfo, BinningInfo binningInfo, double resultValue);

        void PostRawTextPTR(int siteNo, BinningInfo binningInfo, double resultValue);

        void PostRawTextFTR(Result result);

        void PostRawTextFTR(Result result, BinningInfo binningInfo);

        void PostRawTextFTR(ChannelInfo channelInfo, BinningInfo binningInfo, string patternName, bool resultPF);

        void PostRawTextFTR(IEnumerable<SiteInfo> siteInfos, BinningInfo binningInfo, string patternName);
        /// <summary>
        /// Each generic poster has both a value overload and a Func factory overload.
        /// </summary>
        void PostRawText<T>(T data);
        void PostRawText<T>(Func<T> dataCreateFactory);
    }

    public interface IDatalogReportText
    {
        void PostReportText<T>(T data);
        void PostReportText<T>(Func<T> dataCreateFactory);
        void PostReportTextFTR();

        void PostReportTextPTR(ChannelInfo channelInfo, BinningInfo binningInfo, double value);
    }

    public interface IDatalogCsv
    {
        /// <summary>
        /// CSV output is split into a header, per-site body rows and a footer, the same three calls
        /// that IxvotorCode forwards.
        /// </summary>
        void PostCsvHeader(List<string> header);

        void PostCsvBody(int site, BinningInfo binning, string value);

        void PostCsvFoot(List<string> foot);
    }
}
