using System;
using System.Collections.Generic;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// Logging and binning sink. Several LogNumeric overloads also close a site when both bin and
    /// hard bin are not -1, so calling one is not free of side effects on site state.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// 通道函数判定和log (AUTO/FIX/NONE)未实现
        /// </summary>
        /// <param name="channelInfo"></param>
        /// <param name="binningInfo"></param>
        /// <param name="patternName"></param>
        /// <param name="resultPF"></param>
        /// <param name="resultInfo">(可选）要打印的log内容</param>
        bool LogBoolean(ChannelInfo channelInfo, BinningInfo binningInfo, string patternName, bool resultPF, string resultInfo = "");

        /// <summary>
        /// 打印 pattern原始数据log
        /// </summary>
        /// <param name="result"></param>
        void LogRawText(Result result);

        /// <summary>
        /// 打印 pattern判定log
        /// </summary>
        /// <param name="result"></param>
        /// <param name="binningInfo"></param>
        void LogRawText(Result result, BinningInfo binningInfo);
        /// <summary>
        /// 打印 pattern判定log
        /// </summary>
        /// <param name="result"></param>
        List<SiteInfo> LogBoolean(Result result, BinningInfo binningInfo);


        /// <summary>
        /// 打印 数字函数判定log
        /// </summary>
        /// <param name="result"></param>
        List<SiteInfo> LogBoolean(IEnumerable<SiteInfo> siteInfos, BinningInfo binningInfo, string patternName);


        /// <summary>
        /// 通道测量值投点和log。binningInfo.bin != -1 && binningInfo.hardBin != -1 会关闭site
        /// </summary>
        /// <param name="channelInfo"></param>
        /// <param name="binningInfo"></param>
        /// <param name="resultValue"></param>
        bool LogNumeric(ChannelInfo channelInfo, BinningInfo binningInfo, double resultValue);

        /// <summary>
        /// 打印原始数据文件log
        /// </summary>
        /// <param name="channelInfo"></param>
        /// <param name="binningInfo"></param>
        /// <param name="resultValue"></param>
        void LogRawText(ChannelInfo channelInfo, BinningInfo binningInfo, double resultValue);

        /// <summary>
        /// 投点和log。不支持FIX和AUTO打印，binningInfo.bin != -1 && binningInfo.hardBin != -1 会关闭site
        /// </summary>
        /// <param name="site">链接参数于单个site</param>
        /// <param name="signal"></param>
        /// <param name="binningInfo">当binning不等于-1且hardbin不等于-1的时候，会关闭site。</param>
        /// <param name="resultValue"></param>
        bool LogNumeric(int site, string signal, BinningInfo binningInfo, double resultValue);

        /// <summary>
        /// 投点和log。不支持FIX和AUTO打印，binningInfo.bin != -1 && binningInfo.hardBin != -1 会关闭site
        /// </summary>
        /// <param name="site">链接参数于单个site</param>
        /// <param name="binningInfo">当binning不等于-1且hardbin不等于-1的时候，会关闭site。</param>
        /// <param name="resultValue"></param>
        bool LogNumeric(int site, BinningInfo binningInfo, double resultValue);

        /// <summary>
        /// 打印原始数据文件log
        /// </summary>
        /// <param name="site"></param>
        /// <param name="signal"></param>
        /// <param name="binningInfo"></param>
        /// <param name="resultValue"></param>
        void LogRawText(int site, string signal, BinningInfo binningInfo, double resultValue);

        /// <summary>
        /// 打印原始数据文件log
        /// </summary>
        /// <param name="site"></param>
        /// <param name="binningInfo"></param>
        /// <param name="resultValue"></param>
        void LogRawText(int site, BinningInfo binningInfo, double resultValue);

        /// <summary>
        /// 打印原始数据文件log(通用log模式)
        /// </summary>
        /// <param name="data"></param>
        void LogRawText(string data);

        /// <summary>
        /// 打印原始数据文件log(通用log模式)从一个对象获取要打印的数据
        /// </summary>
        /// <typeparam name="T">任意自定义的类类型</typeparam>
        /// <param name="data">自定义的类对象</param>
        void LogReportText<T>(T data);

        /// <summary>
        /// 打印原始数据文件log(通用log模式)从一个Raw对象函数获取要打印的数据
        /// </summary>
        /// <typeparam name="T">任意自定义的类类型</typeparam>
        /// <param name="dataCreateFactory">自定义类的收集器</param>
        void LogReportText<T>(Func<T> dataCreateFactory);

        /// <summary>
        /// 打印原始数据文件log(通用log模式)从一个Raw对象函数获取要打印的数据
        /// </summary>
        /// <param name="dataCreateFactory">自定义类的收集器</param>
        void LogRawText<T>(Func<T> dataCreateFactory);

        /// <summary>
        /// 对系统buffer追加csv文件的头信息。
        /// </summary>
        /// <param name="header"></param>
        void PostCsvHeader(List<string> header);

        /// <summary>
        /// 对系统buffer追加csv文件的site体信息。
        /// </summary>
        /// <param name="site"></param>
        /// <param name="binning"></param>
        /// <param name="value"></param>
        void PostCsvBody(int site, BinningInfo binning, string value);

        /// <summary>
        /// 对系统buffer追加csv文件的尾信息。
        /// </summary>
        /// <param name="foot"></param>
        void PostCsvFoot(List<string> foot);
    }
}
