using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service
{
    /// <summary>
    /// 打Log服务
    /// </summary>
    public class LogService : ILog
    {
        private IFlowRunnerContext _Context;
        /// <summary>
        /// The datalog is read through the context on every call, so a datalog swapped on the
        /// context is picked up without rebuilding this service.
        /// </summary>
        private IDatalog _Datalog => _Context.Datalog;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="context"></param>
        public LogService(IFlowRunnerContext context)
        {
            _Context = context;
        }

        /// <summary>
        /// 逻辑值统计打Log
        /// </summary>
        /// <param name="channelInfo"></param>
        /// <param name="binningInfo"></param>
        /// <param name="patternName"></param>
        /// <param name="resultPF">逻辑值结果</param>
        /// <param name="resultDesc">判定方式描述</param>
        /// <returns>True:Fail False:Pass</returns>
        public bool LogBoolean(ChannelInfo channelInfo, BinningInfo binningInfo, string patternName, bool resultPF, string resultDesc = "")
        {
            // The structured record is always posted; the raw text copy is only added when the
            // datalog reports a fail, so passing results stay out of the text log.
            bool fail = _Datalog.PostFTR(channelInfo, binningInfo, patternName, resultPF, resultDesc);
            if (fail)
            {
                _Datalog.PostRawTextFTR(channelInfo, binningInfo, patternName, resultPF);
            }
            return fail;
        }

        /// <summary>
        /// 逻辑值统计打Log
        /// </summary>
        /// <param name="result"></param>
        /// <param name="binningInfo"></param>
        /// <returns>Fail Site List</returns>
        public List<SiteInfo> LogBoolean(Result result, BinningInfo binningInfo)
        {
            // An empty list means every site passed, and then no raw text is written.
            List<SiteInfo> failSites = _Datalog.PostFTR(result, binningInfo);
            if (failSites.Any())
            {
                _Datalog.PostRawTextFTR(result, binningInfo);
            }
            return failSites;
        }

        /// <summary>
        /// 逻辑值统计打Log
        /// </summary>
        /// <param name="siteInfos"></param>
        /// <param name="binningInfo"></param>
        /// <param name="patternName"></param>
        /// <returns>Fail Site List</returns>
        public List<SiteInfo> LogBoolean(IEnumerable<SiteInfo> siteInfos, BinningInfo binningInfo, string patternName)
        {
            // Same rule as the Result overload: raw text follows only when at least one site
            // failed.
            List<SiteInfo> failSites = _Datalog.PostFTR(siteInfos, binningInfo, patternName);
            if (failSites.Any())
            {
                _Datalog.PostRawTextFTR(siteInfos, binningInfo, patternName);
            }
            return failSites;
        }

        /// <summary>
        /// 数值统计打Log
        /// </summary>
        /// <param name="channelInfo"></param>
        /// <param name="binningInfo"></param>
        /// <param name="resultValue">原始数值</param>
        /// <returns>True:Fail False:Pass</returns>
        public bool LogNumeric(ChannelInfo channelInfo, BinningInfo binningInfo, double resultValue)
        {
            // 量程转换
            double postValue = binningInfo.Convert(resultValue, channelInfo.Unit);

            // The converted value, not the raw reading, is both judged and logged, so limits must
            // be given in the unit the conversion produces.
            bool fail = _Datalog.PostPTR(channelInfo, binningInfo, postValue);

            if (fail)
            {
                _Datalog.PostRawTextPTR(channelInfo, binningInfo, postValue);
            }
            return fail;
        }

        /// <summary>
        /// 数值统计打Log
        /// </summary>
        /// <param name="site"></param>
        /// <param name="signal"></param>
        /// <param name="binningInfo"></param>
        /// <param name="resultValue"></param>
        /// <returns>True:Fail False:Pass</returns>
        public bool LogNumeric(int site, string signal, BinningInfo binningInfo, double resultValue)
        {
            // The trailing false is passed through unchanged; a null lookup is turned into
            // KeyNotFoundException so a bad site or signal name never reaches the datalog.
            ChannelInfo channelInfo = _Context.ChannelMapProvider.GetChannelInfo(site, signal, false);
            if (channelInfo == null)
            {
                throw new KeyNotFoundException($"Can not find Signal by site. Site: {site}, Signal: {signal}");
            }

            return LogNumeric(channelInfo, binningInfo, resultValue);
        }

        /// <summary>
        /// 数值统计打Log
        /// </summary>
        /// <param name="site"></param>
        /// <param name="binningInfo"></param>
        /// <param name="resultValue"></param>
        /// <returns>True:Fail False:Pass</returns>
        public bool LogNumeric(int site, BinningInfo binningInfo, double resultValue)
        {
            // Without a channel there is no unit to convert from, so this overload uses the
            // unit-free conversion.
            double postValue = binningInfo.Convert(resultValue);
            bool fail = _Datalog.PostPTR(site, binningInfo, postValue);

            if (fail)
            {
                _Datalog.PostRawTextPTR(site, binningInfo, postValue);
            }

            return fail;
        }

        /// <summary>
        /// 打日志
        /// </summary>
        /// <param name="data"></param>
        public void LogRawText(string data)
        {
            _Datalog.PostRawText(data);
        }

        /// <summary>
        /// 打日志
        /// </summary>
        /// <param name="result"></param>
        public void LogRawText(Result result)
        {
            _Datalog.PostRawTextFTR(result);
        }

        /// <summary>
        /// 打日志
        /// </summary>
        /// <param name="result"></param>
        /// <param name="binningInfo"></param>
        public void LogRawText(Result result, BinningInfo binningInfo)
        {
            _Datalog.PostRawTextFTR(result, binningInfo);
        }

        /// <summary>
        /// 打日志
        /// </summary>
        /// <param name="dataCreateFactory"></param>
        public void LogRawText<T>(Func<T> dataCreateFactory)
        {
            _Datalog.PostRawText(dataCreateFactory);
        }

        /// <summary>
        /// 将原始数值打Log
        /// </summary>
        /// <param name="channelInfo"></param>
        /// <param name="binningInfo"></param>
        /// <param name="resultValue"></param>
        public void LogRawText(ChannelInfo channelInfo, BinningInfo binningInfo, double resultValue)
        {
            // 量程转换
            double postValue = binningInfo.Convert(resultValue, channelInfo.Unit);

            // Raw text is written here whatever the value, with no pass/fail judgement and nothing
            // returned.
            _Datalog.PostRawTextPTR(channelInfo, binningInfo, postValue);
        }

        /// <summary>
        /// 将原始数值打Log
        /// </summary>
        /// <param name="site"></param>
        /// <param name="signal"></param>
        /// <param name="binningInfo"></param>
        /// <param name="resultValue"></param>
        public void LogRawText(int site, string signal, BinningInfo binningInfo, double resultValue)
        {
            // Same lookup and exception as the numeric overload, so a missing signal fails before
            // anything is logged.
            ChannelInfo channelInfo = _Context.ChannelMapProvider.GetChannelInfo(site, signal, false);
            if (channelInfo == null)
            {
                throw new KeyNotFoundException($"Can not find Signal by site. Site: {site}, Signal: {signal}");
            }

            LogRawText(channelInfo, binningInfo, resultValue);
        }

        /// <summary>
        /// 将原始数值打Log
        /// </summary>
        /// <param name="site"></param>
        /// <param name="binningInfo"></param>
        /// <param name="resultValue"></param>
        public void LogRawText(int site, BinningInfo binningInfo, double resultValue)
        {
            // Unit-free conversion, matching the site-only LogNumeric overload.
            double postValue = binningInfo.Convert(resultValue);

            _Datalog.PostRawTextPTR(site, binningInfo, postValue);
        }

        /// <summary>
        /// 打报表日志
        /// </summary>
        /// <param name="data"></param>
        public void LogReportText<T>(T data)
        {
            _Datalog.PostReportText(data);
        }

        /// <summary>
        /// 打报表日志
        /// </summary>
        /// <param name="dataCreateFactory"></param>
        public void LogReportText<T>(Func<T> dataCreateFactory)
        {
            // The factory is handed over as is, so the datalog decides whether and when it runs.
            _Datalog.PostReportText(dataCreateFactory);
        }

        /// <summary>
        /// 打印功能自定义CSV数据
        /// </summary>
        /// <param name="header"></param>
        public void PostCsvHeader(List<string> header)
        {
            // Header, body and footer go to the same custom CSV; calling them in that order is
            // left to the caller.
            _Datalog.PostCsvHeader(header);
        }

        /// <summary>
        /// 打印功能自定义CSV数据
        /// </summary>
        /// <param name="site"></param>
        /// <param name="binning"></param>
        /// <param name="value"></param>
        public void PostCsvBody(int site, BinningInfo binning, string value)
        {
            _Datalog.PostCsvBody(site, binning, value);
        }

        /// <summary>
        /// 打印功能自定义CSV数据
        /// </summary>
        /// <param name="foot"></param>
        public void PostCsvFoot(List<string> foot)
        {
            _Datalog.PostCsvFoot(foot);
        }
    }
}
