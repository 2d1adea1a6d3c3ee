/*
 * Turns PPMU analog packets into timed voltage points. The caller checks IsLastBag to see whether
 * a packet is the final one. GetPointData validates the 4-byte header's point count against the
 * payload length and strips the header. CalcCollectionData then converts each 2-byte sample into a
 * Point. The running point index persists across CalcCollectionData calls, so one instance should
 * cover exactly one acquisition.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Core.Primitives.Service.Ppmu
{
    internal sealed class AnalogDataParser
    {
        private const byte IS_LAST_BAG_FLAG = 0x01;
        private const int LAST_BAG_INDEX = 0x01;
        private const int DATA_HEAD_MSG_LENGTH = 4;
        private const int POINT_COUNT_ARRAY_LENGTH = 2;
        private const int ONE_POINT_BYTE_COUNT = 2;
        private const double MV_TO_V_GAIN = 1000d;
        public const double FACTOR_OF_S_TO_US = 1e6;

        private int _IntervalUs;
        /// <summary>
        /// Counts every point converted so far; it is never reset, so timestamps continue across
        /// packets.
        /// </summary>
        private int _PointIndex = 0;

        public AnalogDataParser(int intervalUs)
        {
            _IntervalUs = intervalUs;
        }

        public List<Point> CalcCollectionData(byte[] data)
        {
            var points = new List<Point>();
            // Each point takes two bytes, high byte first; the bytes are swapped before
            // BitConverter because it reads little-endian on common hosts. Example: 0x01, 0xF4 is
            // 500 mV, which becomes 0.5 V.
            for (int i = 0; i < data.Length; i += 2)
            {
                // The index is incremented before use, so the first point is stamped at one
                // interval, not zero. With intervalUs 10, the third point lands at 3 * 10 / 1e6 =
                // 3e-5 s.
                _PointIndex++;
                var valueMv = BitConverter.ToInt16(new byte[] { data[i + 1], data[i] }, 0);
                var valueV = valueMv / MV_TO_V_GAIN;
                //计算时间
                var time = _PointIndex * _IntervalUs / FACTOR_OF_S_TO_US;
                //保存这个点
                var point = new Point(time, valueV);
                points.Add(point);
            }
            return points;
        }

        /// <summary>
        /// IsLastBag
        /// </summary>
        /// <param name="receiveData"></param>
        /// <returns></returns>
        public bool IsLastBag(byte[] receiveData)
        {
            // A packet shorter than the 4-byte header is rejected with error _20021 before byte 1
            // is read as the last-packet flag.
            if (receiveData.Count() < DATA_HEAD_MSG_LENGTH)
            {
                throw new IxvotorException(Level.Fatal, Module.PPMU, "_20021", null);
            }
            return receiveData[LAST_BAG_INDEX] == IS_LAST_BAG_FLAG;
        }

        /// <summary>
        /// GetPointData
        /// </summary>
        /// <param name="receiveData"></param>
        /// <returns></returns>
        public byte[] GetPointData(byte[] receiveData)
        {
            byte[] pointCountArray = new byte[POINT_COUNT_ARRAY_LENGTH];
            Array.Copy(receiveData, POINT_COUNT_ARRAY_LENGTH, pointCountArray, 0, POINT_COUNT_ARRAY_LENGTH);
            // Bytes 2 and 3 hold a big-endian point count, and each point is two bytes; for
            // example, 0x00, 0x03 expects 6 payload bytes.
            int toNeedReceivePointCount = (pointCountArray[0] << 8 | pointCountArray[1]) * ONE_POINT_BYTE_COUNT;

            byte[] data = new byte[toNeedReceivePointCount];
            int receiveLength = receiveData.Length - DATA_HEAD_MSG_LENGTH;
            // The payload after the header must match the announced size exactly; otherwise error
            // _20022 reports both lengths.
            if (toNeedReceivePointCount != receiveLength)
            {
                throw new IxvotorException(Level.Fatal, Module.PPMU, "_20022", null, toNeedReceivePointCount, receiveLength);
            }
            Array.Copy(receiveData, DATA_HEAD_MSG_LENGTH, data, 0, toNeedReceivePointCount);
            return data;
        }

        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();
    }
}
