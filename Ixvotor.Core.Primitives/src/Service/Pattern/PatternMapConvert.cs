/*
 * Builds a byte stream that maps the driver-pin channels of one slot onto a reference block of 64
 * pins. The constructor collects every channel of the slot's sites. GetK7Channels groups the
 * driver pins into blocks of 64 by channel number. GetBytes emits a three-byte header and then one
 * 64×64 bit matrix for each block after the first, with each row packed into 8 bytes by
 * ToByteArray. Block 0 is the reference that MapConvert pairs the other blocks against, and blocks
 * without driver pins get the fixed matrix in defaultMap.
 */
namespace Ixvotor.Core.Primitives.Service.Pattern
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using Ixvotor.Core.Model;
    using Ixvotor.Core.Model.ChannelMap;
    using NLog;

    public class PatternMapConvert
    {
        private readonly int _slotNo;

        /// <summary>
        /// Read through the context on each access, so it follows whatever catalog the context
        /// holds at that moment.
        /// </summary>
        private FlowCatalog _flowCatalog => _patternContext.FlowCatalog;

        private PatternContext _patternContext;

        /// <summary>
        /// Pins per block, which is also the row and column count of each matrix and the width of
        /// every row string (64 bits = 8 bytes).
        /// </summary>
        private const int _channelMaxCount = 64;

        private readonly List<SiteInfo> _siteInfos;

        /// <summary>
        /// Holds all channels of the slot's sites, of every signal type; GetK7Channels keeps only
        /// the driver pins.
        /// </summary>
        private List<ChannelInfo> _channels;

        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds 64 rows where row i has its only '1' at column i. This is the matrix MapConvert
        /// would produce if each pin k were paired with pin k, and GetBytes emits it for blocks
        /// with no driver pins.
        /// </summary>
        private string[] defaultMap = new string[]{"1000000000000000000000000000000000000000000000000000000000000000","0100000000000000000000000000000000000000000000000000000000000000","0010000000000000000000000000000000000000000000000000000000000000","0001000000000000000000000000000000000000000000000000000000000000","0000100000000000000000000000000000000000000000000000000000000000","0000010000000000000000000000000000000000000000000000000000000000","0000001000000000000000000000000000000000000000000000000000000000","0000000100000000000000000000000000000000000000000000000000000000","0000000010000000000000000000000000000000000000000000000000000000","0000000001000000000000000000000000000000000000000000000000000000","0000000000100000000000000000000000000000000000000000000000000000","0000000000010000000000000000000000000000000000000000000000000000","0000000000001000000000000000000000000000000000000000000000000000","0000000000000100000000000000000000000000000000000000000000000000","0000000000000010000000000000000000000000000000000000000000000000","0000000000000001000000000000000000000000000000000000000000000000","0000000000000000100000000000000000000000000000000000000000000000","0000000000000000010000000000000000000000000000000000000000000000","0000000000000000001000000000000000000000000000000000000000000000","0000000000000000000100000000000000000000000000000000000000000000","0000000000000000000010000000000000000000000000000000000000000000","0000000000000000000001000000000000000000000000000000000000000000","0000000000000000000000100000000000000000000000000000000000000000","0000000000000000000000010000000000000000000000000000000000000000","0000000000000000000000001000000000000000000000000000000000000000","0000000000000000000000000100000000000000000000000000000000000000","0000000000000000000000000010000000000000000000000000000000000000","0000000000000000000000000001000000000000000000000000000000000000","0000000000000000000000000000100000000000000000000000000000000000","0000000000000000000000000000010000000000000000000000000000000000","0000000000000000000000000000001000000000000000000000000000000000","0000000000000000000000000000000100000000000000000000000000000000","0000000000000000000000000000000010000000000000000000000000000000","0000000000000000000000000000000001000000000000000000000000000000","0000000000000000000000000000000000100000000000000000000000000000","0000000000000000000000000000000000010000000000000000000000000000","0000000000000000000000000000000000001000000000000000000000000000","0000000000000000000000000000000000000100000000000000000000000000","0000000000000000000000000000000000000010000000000000000000000000","0000000000000000000000000000000000000001000000000000000000000000","0000000000000000000000000000000000000000100000000000000000000000","0000000000000000000000000000000000000000010000000000000000000000","0000000000000000000000000000000000000000001000000000000000000000","0000000000000000000000000000000000000000000100000000000000000000","0000000000000000000000000000000000000000000010000000000000000000","0000000000000000000000000000000000000000000001000000000000000000","0000000000000000000000000000000000000000000000100000000000000000","0000000000000000000000000000000000000000000000010000000000000000","0000000000000000000000000000000000000000000000001000000000000000","0000000000000000000000000000000000000000000000000100000000000000","0000000000000000000000000000000000000000000000000010000000000000","0000000000000000000000000000000000000000000000000001000000000000","0000000000000000000000000000000000000000000000000000100000000000","0000000000000000000000000000000000000000000000000000010000000000","0000000000000000000000000000000000000000000000000000001000000000","0000000000000000000000000000000000000000000000000000000100000000","0000000000000000000000000000000000000000000000000000000010000000","0000000000000000000000000000000000000000000000000000000001000000","0000000000000000000000000000000000000000000000000000000000100000","0000000000000000000000000000000000000000000000000000000000010000","0000000000000000000000000000000000000000000000000000000000001000","0000000000000000000000000000000000000000000000000000000000000100","0000000000000000000000000000000000000000000000000000000000000010","0000000000000000000000000000000000000000000000000000000000000001"};

        public PatternMapConvert(int slotNo, PatternContext patternContext)
        {
            this._slotNo = slotNo;
            this._patternContext = patternContext;
            this._siteInfos = _flowCatalog.GetSiteInfosBySlotNo(_slotNo, false);
            // Site order, then channel order within each site, fixes each channel's position in
            // its block list and so which reference channel it is paired with.
            this._channels = _siteInfos.SelectMany(x => x.Channels).ToList();
        }

        public byte[] GetBytes()
        {
            // Fixed three-byte header. The total length is 3 + 512 bytes for each block from 1 to
            // MAX_K7_COUNT - 1, since every such block adds 64 rows of 8 bytes.
            List<byte> bytes = new() { 0x0E, 0x70, 0x0F };
            var k7Channels = GetK7Channels();
            // Block 0 (channels 1 to 64) is the reference: it gets no matrix of its own and is
            // paired against every later block.
            var k71Channel = k7Channels[0];
            for (int i = 1; i < k7Channels.Length; i++)
            {
                if (k7Channels[i] == null)
                {
                    // A block without driver pins gets the identity matrix: 64 rows × 8 bytes =
                    // 512 bytes.
                    defaultMap.ToList().ForEach(binaryString =>
                    {
                        var bytesArr = ToByteArray(binaryString);
                        bytes.AddRange(bytesArr);
                    });
                    continue;
                }
                // MapConvert reads goldenChannels[i] for each i of the other block, so the
                // reference block must hold at least as many driver pins. A smaller block is
                // accepted and leaves the extra reference columns all zero.
                if (k71Channel.Count < k7Channels[i].Count)
                {
                    throw new FormatException($"K71ChannelCount={k71Channel.Count} < K7{i}ChannelCount={k7Channels[i].Count}");
                }
                // Rows are appended in matrix order, row 0 first.
                MapConvert(k71Channel, k7Channels[i]).ForEach(x => bytes.AddRange(x));
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// 获取Channel分布信息
        /// </summary>
        /// <returns></returns>
        private List<ChannelInfo>[] GetK7Channels()
        {
            // One entry per 64-pin block, left null when a block has no driver pins. Channel
            // numbers must lie between 1 and 64 × MAX_K7_COUNT for the index to fit the array.
            List<ChannelInfo>[] channelInfos = new List<ChannelInfo>[_flowCatalog.Configuration.MAX_K7_COUNT];
            _channels.ForEach(channelInfo =>
            {
                if (channelInfo.Type.Equals(AllSignalType.DriverPin))
                {
                    int no = channelInfo.No;
                    // Channel numbers are 1-based: 1 to 64 go to block 0 and 65 to 128 to block 1.
                    // Multiples of 64 are shifted down, so 64 stays in block 0 and 128 in block 1.
                    int index = no % _channelMaxCount == 0 ? no / _channelMaxCount - 1 : no / _channelMaxCount;
                    if (null == channelInfos[index])
                    {
                        channelInfos[index] = new List<ChannelInfo> { channelInfo };
                    }
                    else
                    {
                        channelInfos[index].Add(channelInfo);
                    }
                }
            });
            return channelInfos;
        }

        /// <summary>
        /// Returns false if any channel of the site is numbered above 64, that is, outside block 0;
        /// an empty channel list returns true.
        /// </summary>
        private bool FindSiteInfo(SiteInfo siteInfo)
        {
            var channels = siteInfo.Channels;
            bool found = true;
            channels.ForEach(channel =>
            {
                if (channel.No > _channelMaxCount)
                {
                    found = false;
                }
            });
            return found;
        }

        /// <summary>
        /// Builds a 64×64 bit matrix whose rows are pins of the given block and whose columns are
        /// reference pins. One bit is set for each pair of channels that share a list position.
        /// </summary>
        private List<byte[]> MapConvert(List<ChannelInfo> goldenChannels, List<ChannelInfo> channels)
        {
            List<char[]> map = new();
            for (int i = 0; i < _channelMaxCount; i++)
            {
                map.Add(Enumerable.Repeat('0', _channelMaxCount).ToArray());
            }
            for (int i = 0; i < channels.Count; i++)
            {
                // The pin index within a block runs from 1 to 64, with multiples of 64 mapped to
                // 64 rather than 0.
                int goldenPinIndex = goldenChannels[i].No % _channelMaxCount == 0 ? _channelMaxCount : goldenChannels[i].No % _channelMaxCount;
                int k7PinIndex = channels[i].No % _channelMaxCount == 0 ? _channelMaxCount : channels[i].No % _channelMaxCount;
                // Indices are reversed, so pin 64 lands in row or column 0 and pin 1 in 63.
                // Example: reference channel 3 goes to column 61 and channel 70 (pin 6) goes to
                // row 58, so after packing, the eighth byte of row 58 is 0x04.
                int mapColumn = _channelMaxCount - goldenPinIndex;
                int mapRow = _channelMaxCount - k7PinIndex;
                map[mapRow][mapColumn] = '1';
            }
            List<byte[]> mapBytes = new();
            // Each 64-character row becomes 8 bytes, with the leftmost character as the most
            // significant bit.
            map.ForEach(data =>
            {
                string binaryString = new string(data);
                var bytes = ToByteArray(binaryString);
                mapBytes.Add(bytes.ToArray());
            });
            return mapBytes;
        }

        /// <summary>
        /// Converts each whole group of 8 characters to one byte, most significant bit first.
        /// Trailing characters short of 8 are dropped, and any character other than 0 or 1 makes
        /// Convert.ToByte throw.
        /// </summary>
        private byte[] ToByteArray(string binaryString)
        {
            if (logger.IsTraceEnabled)
                logger.Trace(binaryString);
            return Enumerable.Range(0, binaryString.Length / 8)
                             .Select(i => Convert.ToByte(binaryString.Substring(i * 8, 8), 2))
                             .ToArray();
        }
    }
}
