/*
 * Buffers sampled points between a producer that pushes batches and a consumer that pulls
 * fixed-size chunks, using a cancellation token to mark that production has finished.
 * AddPointsToQueue enqueues into a concurrent queue until cancellation is requested. Pull dequeues
 * up to a requested count and returns null only after cancellation once the queue is drained.
 * Cancel has to follow the final AddPointsToQueue, because points added after it are not queued.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections.Concurrent;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service.Ppmu
{
    // 将数据存入队列中
    // 提供接口获取定长数据队列，如果采集已结束且队列为空则返回null，表示采集完成退出采集状态。
    internal sealed class AnalogDataService : IPullingAnalogData, IDisposable
    {
        private CancellationTokenSource _CTS;
        public CancellationToken Token => _CTS.Token;
        // 用于存储采集到的模拟信号数据的队列。
        private ConcurrentQueue<Point> _Queue = new ConcurrentQueue<Point>();

        public AnalogDataService()
        {
            _CTS = new CancellationTokenSource();
        }

        public void AddPointsToQueue(List<Point> points)
        {
            foreach (var pt in points)
            {
                // Checked before every point, so a batch arriving after Cancel enqueues nothing
                // and one cut mid-batch keeps only its leading points.
                if (_CTS.Token.IsCancellationRequested)
                    return;

                _Queue.Enqueue(pt);
            }
        }

        // 停止模拟数据采集。
        public void Cancel()
        {
            _CTS?.Cancel();
        }

        // 拉取数据，采集已结束且未拉取到任何数据时返回null。
        public List<Point> Pull(int pointCount)
        {
            // A pointCount of zero or less skips the loop and returns an empty list, even after
            // cancellation.
            var rtnList = new List<Point>();
            // 获取空队列立即返回
            for (int i = 0; i < pointCount; i++)
            {
                if (_Queue.TryDequeue(out var pt))
                {
                    rtnList.Add(pt);
                }
                else
                {
                    // An empty queue ends the pull early. While production is still running, an
                    // empty list means no data yet, not finished.
                    if (_CTS.IsCancellationRequested)
                    {
                        if (rtnList.Count == 0 && _Queue.IsEmpty)
                            return null;
                        else
                            return rtnList;
                    }

                    return rtnList;
                }
            }
            return rtnList;
        }

        public void Dispose()
        {
            // The null check makes a repeated Dispose do nothing.
            if (_CTS != null)
            {
                _CTS.Cancel();
                _CTS.Dispose();
                _CTS = null;
            }
        }
    }
}
