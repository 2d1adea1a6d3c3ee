using System;
using System.Collections.Generic;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.LoadBoard;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service.System
{
    /// <summary>
    /// 位置转换
    /// </summary>
    public enum BitConvert
    {
        /// <summary>
        /// 1->0
        /// </summary>
        OneToZero = 0,
        /// <summary>
        /// 0->1
        /// </summary>
        ZeroToOne = 1
    }
    /// <summary>
    /// 值和索引
    /// </summary>
    public struct IndexAndValue
    {
        /// <summary>
        /// 索引位置
        /// </summary>
        public int Index;
        /// <summary>
        /// 值
        /// </summary>
        public int Value;
    }

    /// <summary>
    /// 板间继电器
    /// </summary>
    public abstract class LoadBoardRelayCommandFactoryBase : ILoadBoardRelayCommandFactory
    {
        public IFlowRunnerContext Context { get; }



        /// <summary>
        /// load board 间继电器
        /// </summary>
        /// <param name="Context"></param>
        public LoadBoardRelayCommandFactoryBase(IFlowRunnerContext Context)
        {
            this.Context = Context;
        }

        /// <summary>
        /// 将具体的繼電器影射到-->対应的bit
        /// </summary>
        /// <param name="positions"></param>
        /// <returns></returns>
        protected long ModifyBits(int[] positions)
        {
            long bits = 0L;

            foreach (int position in positions)
            {
                // Positions are 1-based: position 1 sets bit 0, and 3 gives 0b100. Positions must
                // be 1 to 64; C# masks the shift count, so 0 maps to bit 63.
                long bit = 1L << (position - 1);
                bits |= bit;
            }
            return bits;
        }


        /// <summary>
        /// 处理二机制位互换
        /// </summary>
        /// <param name="channel">一组具体的繼電器集合</param>
        /// <param name="bitConvert">轉換位置</param>
        /// <param name="maxByteCount">字节数量</param>
        /// <returns></returns>
        protected byte[] HandleBit(int[] channel, BitConvert bitConvert, int maxByteCount)
        {
            // All bytes start at zero. In OneToZero mode the first result for a byte is OR-ed in
            // and later results are AND-ed, so every cleared bit in that byte is kept.
            byte[] data = new byte[maxByteCount];
            bool[] touched = new bool[maxByteCount];
            int d = 0;
            IndexAndValue indexAndValue = new IndexAndValue();
            int convert = 0;
            if (bitConvert == BitConvert.ZeroToOne)
            {
                convert = 0;
                d = 0;
            }
            else if (bitConvert == BitConvert.OneToZero)
            {
                convert = 1;
                d = 255;
            }
            for (int i = 0; i < channel.Length; i++)
            {
                // Index comes back reversed via 3 - index, so maxByteCount must be at least 4 or
                // the indexing is out of range.
                indexAndValue = this.MarkInArray(channel[i], d, convert);
                if (bitConvert == BitConvert.OneToZero && touched[indexAndValue.Index])
                {
                    data[indexAndValue.Index] = Convert.ToByte(data[indexAndValue.Index] & indexAndValue.Value);
                }
                else
                {
                    data[indexAndValue.Index] = Convert.ToByte(data[indexAndValue.Index] | indexAndValue.Value);
                }
                touched[indexAndValue.Index] = true;
            }
            return data;
        }

        /// <summary>
        /// 找寻数组的索引和值
        /// </summary>
        /// <param name="channel">物理位置编号</param>
        /// <param name="byteData">数无符号组8字节</param>
        /// <param name="convert">互相的转换0或者1</param>
        /// <returns></returns>
        protected IndexAndValue MarkInArray(int channel, int byteData, int convert)
        {
            IndexAndValue resultBit;
            resultBit = new IndexAndValue();
            resultBit.Index = 0;
            resultBit.Value = 0;
            int realPlace = 0;
            // Channels are 1-based, MSB first within a byte: channel 1 is bit 7 of group 0,
            // channel 8 is bit 0 of group 0, and channel 9 is bit 7 of group 1.
            if (channel % 8 == 0)
            {
                resultBit.Index = (channel / 8) - 1;
                channel = 8;
                realPlace = 0;
            }
            else
            {
                resultBit.Index = channel / 8;
                channel = channel % 8;
                realPlace = 8 - channel;
            }
            if (convert == 0)
            {
                resultBit.Value = byteData | (1 << realPlace);
            }
            else if (convert == 1)
            {
                resultBit.Value = byteData & (~(1 << realPlace));
            }
            else
            {
                resultBit.Value = byteData;
            }
            // Reverses the group order across four bytes; for example channel 1 lands in data[3],
            // and channels above 32 give a negative index.
            resultBit.Index = 3 - resultBit.Index;
            return resultBit;
        }

        /// <summary>
        /// 获取板件继电器命令列表
        /// </summary>
        /// <param name="loadBoardRelayMode"></param>
        /// <param name="channels"></param>
        /// <returns></returns>
        public abstract List<byte> GetLoadBoardRelayCmd(LoadBoardRelayMode loadBoardRelayMode, int[] channels);
        /// <summary>
        /// 获取板件继电器命令列表
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="utRelayMode"></param>
        /// <returns></returns>
        public abstract List<byte> GetLoadBoardRelayCmd(string[] pinNames, UTRelayMode utRelayMode);
    }
}
