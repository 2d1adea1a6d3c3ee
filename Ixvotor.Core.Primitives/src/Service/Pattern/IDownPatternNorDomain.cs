using System;
using System.Collections.Generic;
using System.Threading;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    /// <summary>
    /// Pattern从缓存发Pattern到Order时需要判ID8的Domain接口
    /// </summary>
    public interface IDownPatternNorDomain
    {
        /// <summary>
        /// Pattern下载Onor命令发送发生更新日志信息事件
        /// </summary>
        event EventHandler<string> MessageChanged;
        /// <summary>
        /// Pattern下载进度更新事件
        /// </summary>
        event EventHandler<PatternDownProcessArgs> ProcessChanged;

        /// <summary>
        /// Pattern下载过程发生异常
        /// </summary>
        event EventHandler<Exception> ErrorOccured;
        /// <summary>
        /// Splits one page byte array into the order byte arrays returned.
        /// </summary>
        List<byte[]> GetOrders(byte[] pageBytesArray);
        /// <summary>
        /// Cancellation is cooperative and defaults to none. SendK7Map and SendK7Count both take a
        /// token so a long download can stop between sends.
        /// </summary>
        void SendK7Map(CancellationToken token = default);
        void SendK7Count(CancellationToken token = default);
        /// <summary>
        /// Fills listOnorCrc, indexed by two dimensions, for the given k7Index from the page bytes.
        /// The caller owns and sizes the array.
        /// </summary>
        void GetEachPieceOnorBytes(List<byte>[,] listOnorCrc, int k7Index, byte[] pageByteArray);               
        /// <summary>
        /// 读回ID8，并切换为该ID8对应的bank参数。
        /// </summary>
        void ReadId8(K7Type k7Type);
        /// <summary>
        /// 分块发送Pattern文件
        /// </summary>
        /// <param name="patternMessageBase"></param>
        /// <param name="pageAddr"></param>
        /// <param name="allPageIndex"></param>
        /// <param name="allPageCount"></param>
        /// <param name="allPatternCount"></param>
        /// <param name="patTempPath"></param>
        /// <param name="token"></param>
        List<byte[]> SendPatternPage(PatternRecordLoad patternMessageBase, int pageAddr, int allPageIndex, int allPageCount, int allPatternCount, string patTempPath = null, CancellationToken token = default);
        /// <summary>
        /// 获取并设置当前Pattern的ID8状态
        /// </summary>
        void SetAndCheckID8();

        /// <summary>
        /// 检查当前Pattern加载状态
        /// </summary>
        void CheckPatternLoad(PatternRecordLoad patternMessageBase);

    }

}
