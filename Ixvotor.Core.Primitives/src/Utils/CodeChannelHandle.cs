/*
 * Picks the channels of a flat channel array that fall on one slot, with 64 channels per slot, and
 * returns them renumbered from 1 within that slot, in input order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixvotor.Core.Primitives.Utils
{
    public static class CodeChannelHandle
    {
        /// <summary>
        /// 获取CodeMapping 中 某个Slot上的通道
        /// </summary>
        /// <param name="channelArray">CodeMapping中每个通道数组的数据</param>
        /// <param name="slotNo">slot Number</param>
        /// <returns>返回该slot上相对的通道</returns>
        public static int[] GetDpsSlotChannel(int[] channelArray, int slotNo)
        {
            var slotChannelList = new List<int>();
            for (var i = 0; i < channelArray.Length; i++)
            {
                // Slot n covers (n-1)*64+1 through n*64; for example, slot 2 keeps 65..128 and
                // turns 70 into 6. A null array throws when its length is read.
                if ((((slotNo - 1) * 64 < channelArray[i]) &&
                     (channelArray[i] <= slotNo * 64)))
                {
                    slotChannelList.Add(channelArray[i] - 64 * (slotNo - 1));
                }
            }

            return slotChannelList.ToArray();
        }
    }
}
