/*
 * Loads per-channel FPGA delay values from the text file at AppSettings.FPGADelayInfoPath and
 * applies them to the catalog's IO channels. Read parses lines of the form
 * slot_channel,driveOn,compare into detached IOChannelInfo records. Load then clears FpgaInfo on
 * every IO channel before copying each parsed value onto the channel with the same slot and
 * number. A missing file yields no records, so Load leaves every channel's FpgaInfo null.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    public class FpgaInfoParser
    {
        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private const int DATA_LENGTH = 3;
        private const int SLOT_CHANNEL_MSG_LENGTH = 2;

        /// <summary>
        /// i.e. 2_4,1.488,33.358
        /// </summary>
        private IFlowContext _flowContext;
        public FpgaInfoParser(IFlowContext flowContext)
        {
            _flowContext = flowContext;
        }

        /// <summary>
        /// Creates the file's directory if it is absent, but not the file itself. Lines are skipped
        /// if they are empty, have fewer than three comma fields, or have a first field that does
        /// not split into exactly two parts on '_'; fields past the third are ignored. For example,
        /// "3_12,0.5,7.25" gives SlotNo 3, No 12, DriveOn 0.5 and Compare 7.25.
        /// </summary>
        private List<IOChannelInfo> Read()
        {
            string fpgaDir = Path.GetDirectoryName(_flowContext.AppSettings.FPGADelayInfoPath);
            if (!string.IsNullOrEmpty(fpgaDir) && !Directory.Exists(fpgaDir))
            {
                Directory.CreateDirectory(fpgaDir);
            }
            if (File.Exists(_flowContext.AppSettings.FPGADelayInfoPath))
            {
                var linesFpgaInfo = File.ReadAllLines(_flowContext.AppSettings.FPGADelayInfoPath);
                List<IOChannelInfo> fpgaDriveOnInfos = new List<IOChannelInfo>();
                int lineNo = 0;
                try
                {
                    for (int i = 0; i < linesFpgaInfo.Length; i++)
                    {
                        lineNo = i;
                        string line = linesFpgaInfo[i];
                        if (string.IsNullOrEmpty(line))
                            continue;
                        string[] singleLineValue = line.Split(',');
                        if (singleLineValue.Length < DATA_LENGTH)
                            continue;

                        string[] slotChannelStr = singleLineValue[0].Split('_');
                        if (slotChannelStr.Length != SLOT_CHANNEL_MSG_LENGTH)
                            continue;

                        IOChannelInfo fpgaInfo = new IOChannelInfo();
                        FpgaInfo fpga = new FpgaInfo();
                        fpgaInfo.SlotNo = Convert.ToInt32(slotChannelStr[0]);
                        fpgaInfo.No = Convert.ToInt32(slotChannelStr[1]);
                        // Invariant culture keeps '.' as the decimal point whatever the machine's
                        // locale.
                        fpga.DriveOn = Convert.ToDouble(singleLineValue[1], CultureInfo.InvariantCulture);
                        fpga.Compare = Convert.ToDouble(singleLineValue[2], CultureInfo.InvariantCulture);
                        fpgaInfo.FpgaInfo = fpga;

                        fpgaDriveOnInfos.Add(fpgaInfo);

                    }
                }
                catch (Exception ex)
                {
                    // Any conversion failure aborts the whole load and no partial list is
                    // returned. lineNo is the zero-based index of the line that failed.
                    logger.Error(ex, $"FPGA DelayOffset File loaded: {_flowContext.AppSettings.FPGADelayInfoPath} total = {fpgaDriveOnInfos.Count}");
                    throw new FormatException($"FPGA DelayOffset File Format Error,lineNo={lineNo},Msg={linesFpgaInfo[lineNo]}");
                }

                return fpgaDriveOnInfos;
            }
            else
            {
                logger.Warn($"FPGA DelayOffset File is not exist!");
                return new List<IOChannelInfo>();
            }
        }

        /// <summary>
        /// Channels with no matching line keep a null FpgaInfo after the reset. If the file lists
        /// the same slot and channel twice, the later line wins because assignments run in file
        /// order.
        /// </summary>
        public void Load()
        {
            var FPGADelayInfos = Read();
            var allIOChannels = _flowContext.FlowCatalog.GetEnumerable<ChannelInfo>().OfType<IOChannelInfo>().ToList();

            allIOChannels.ForEach(t =>
            {
                //清掉所有driveon值
                t.FpgaInfo = null;
            });

            foreach (var channel in FPGADelayInfos)
            {
                logger.Debug("fpga start convert");
                var _olChannel = allIOChannels.FirstOrDefault(t => t.SlotNo == channel.SlotNo && channel.No == t.No);

                if (_olChannel != null)
                {
                    _olChannel.FpgaInfo = channel.FpgaInfo;
                    logger.Debug("fpga channel {0} convert drive on {1}", _olChannel.No, _olChannel.FpgaInfo.DriveOn);
                }

            }

        }
    }
}
