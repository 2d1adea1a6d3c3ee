/*
 * Decodes the replies gathered by one polled test-data read into a single TestDataInfo, and
 * converts 4-byte raw codes into signed values scaled to about ±5. Parse walks every packet in
 * order. It reads the mode from byte 0, the channel from byte 1, a 16-bit count from bytes 4–5 and
 * 4-byte samples from byte 6 on, then checks that count against all samples gathered.
 * MixSignalService also calls Calc directly for ADC waveform samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.MixSignal;

namespace Ixvotor.Core.Primitives.Service
{
    /// <summary>
    /// 测试数据解析类
    /// </summary>
    internal class TestDataParser
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Byte offsets and sizes within each reply packet. Multibyte fields are byte-reversed
        /// before conversion, so on a little-endian host the first byte received is the most
        /// significant.
        /// </summary>
        private const int CHANNEL_INDEX = 1;
        private const int DATA_INDEX = 6;
        private const int DATA_LENGTH = 4;
        private const int DATA_COUNT_BYTE = 2;
        private const int DATA_COUNT_INDEX = 4;

        private TestDataInfo _testDataInfo;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="data"></param>
        public TestDataParser(List<byte[]> data)
        {
            _testDataInfo = new TestDataInfo();
            _testDataInfo.RowData = data;
        }

        /// <summary>
        /// 计算得到电压/电流值
        /// </summary>
        /// <param name="dataUnit"></param>
        /// <returns>(电压)V/(电流)A</returns>
        /// <exception cref="IxvotorException">4字节数组长度异常</exception>
        internal static double Calc(byte[] dataUnit)
        {
            if (dataUnit.Length != DATA_LENGTH)
            {
                IxvotorException ixvotorException = new IxvotorException(Level.Error, Module.Instrument, "_90003", null, dataUnit.Length);
                logger.Error(ixvotorException);
                throw ixvotorException;
            }

            // The reversed bytes are read as a 32-bit integer, which the thresholds below treat as
            // a 24-bit code.
            int intResult = BitConverter.ToInt32(dataUnit, 0);

            // Codes from 2^23 up are treated as negative by subtracting 2^24 − 1, then every code
            // is scaled so that 2^23 maps to 5. Example: 0x400000 = 4194304 gives 2.5, 0xFFFFFF
            // gives 0, and 0x800000 gives about −4.9999994.
            if (intResult >= 8388608)
            {
                return 5 * (((double)intResult - 16777215) / 8388608.00);
            }
            else
            {
                return 5 * ((double)intResult / 8388608.00);
            }
        }

        private void ParseMode(int number)
        {
            // Byte 0 equal to 1 means DC, and any other value means AC.
            _testDataInfo.AnalogMode = number == 1 ? AnalogMode.DC : AnalogMode.AC;
        }

        private void ParseChannelNo(byte channelNo)
        {
            _testDataInfo.ChannelNo = channelNo;
        }

        private void ParseDataCount(byte[] data)
        {
            byte[] countByte = ByteCopyHelper.Copy(data, DATA_COUNT_INDEX, 0, DATA_COUNT_BYTE, DATA_COUNT_BYTE);
            // Bytes 4 and 5 give a signed 16-bit count. Each packet overwrites it, so
            // CheckDataCount compares the last packet's count.
            _testDataInfo.TestValuesCount = (int)BitConverter.ToInt16(countByte, 0);
        }

        private void ParseTestValue(byte[] data)
        {
            // Samples start at byte 6 and accumulate across all packets. A trailing group shorter
            // than 4 bytes makes Array.Copy throw.
            for (int i = DATA_INDEX; i < data.Length; i += DATA_LENGTH)
            {
                double testValue = Calc(ByteCopyHelper.Copy(data, i, 0, DATA_LENGTH, DATA_LENGTH));
                _testDataInfo.TestValues.Add(testValue);
            }
        }

        private void CheckDataCount()
        {
            int dataCountHeader = _testDataInfo.TestValuesCount;
            int dataCountReal = _testDataInfo.TestValues.Count();

            // A mismatch, such as a header count of 10 against 12 decoded samples, raises error
            // _90005 with both counts.
            if (dataCountHeader != dataCountReal)
            {
                IxvotorException ixvotorException = new IxvotorException(Level.Error, Module.Instrument, "_90005", null, dataCountHeader, dataCountReal);
                logger.Error(ixvotorException);
                throw ixvotorException;
            }
        }

        internal TestDataInfo Parse()
        {
            // This is null only when the constructor was given null.
            if (_testDataInfo.RowData == null)
            {
                return null;
            }

            // Mode and channel are overwritten for each packet, so the values from the last packet
            // remain.
            foreach (byte[] rowData in _testDataInfo.RowData)
            {
                ParseMode(rowData[0]);
                ParseChannelNo(rowData[1]);
                ParseDataCount(rowData);
                ParseTestValue(rowData);
            }

            CheckDataCount();

            return _testDataInfo;
        }
    }
}
