/*
 * Turns AC timing settings, or the name of a stored timing, into byte command lists and delivers
 * them to the hardware. The PM commands from the command factory come first, and the FPGA commands
 * follow. The Execute overloads send the combined list through the context's communicator. The
 * TTRExecute overloads give the same list to a CmdPacker and start its trim flow instead. The
 * settings paths reject an empty array or an unnamed setting, then convert each setting to an
 * ACTimingInfo with a dummy signal group before building commands. Clone returns copies of the
 * catalog entries that match a name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Service.AcTiming;
using Ixvotor.Core.Primitives.Service.Pattern;
using Ixvotor.Core.Globalization;


namespace Ixvotor.Core.Primitives.Service
{
    public class ACTimingService : IACTiming, IService<IACTimingCommandFactory, IActimingHardware>
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public IFlowRunnerContext Context { get; }

        public IACTimingCommandFactory CommandFactory { get; }

        /// <summary>
        /// Hardware is read through the command factory on each access, so it always reflects the
        /// hardware that the factory holds.
        /// </summary>
        public IActimingHardware Hardware => CommandFactory.Hardware;

        public ACTimingService(IFlowRunnerContext context, IACTimingCommandFactory commandFactory) 
        {
            Context = context;
            CommandFactory = commandFactory;
        }

        public IACTimingBatch CreateBatch()
        {
            return new ACTimingBatch(this, Context);
        }

        public void Execute(params ACTimingInfo[] acTimingInfos)
        {
            // A params call with no arguments arrives here as an empty array and is rejected
            // before any conversion.
            if (acTimingInfos.Length == 0)
            {
                var exception = new IxvotorException(Level.Exception, Module.PrimitivesPDSi, "_50017");
                logger.Error(exception);
                throw exception;
            }

            // Each info is wrapped in a setting and passed to the settings overload, so both entry
            // points share its validation and command building.
            ACTimingSetting[] settings = acTimingInfos.Select(t => new ACTimingSetting(t)).ToArray();

            Execute(settings);
        }

        public void Execute(params ACTimingSetting[] settings)
        {
            if (settings.Length == 0)
            {
                var exception = new IxvotorException(Level.Exception, Module.PrimitivesPDSi, "_50018");
                logger.Error(exception);
                throw exception;
            }

            // The infos are collected in the same order as the settings and are used only to build
            // the FPGA commands.
            List<ACTimingInfo> infoList = new List<ACTimingInfo>();            
            for (int i = 0; i < settings.Length; i++)
            {
                ACTimingSetting setting = settings[i];    // 当前执行时设置信息

                // 检查必要配置
                if (string.IsNullOrWhiteSpace(setting.Name))
                {
                    var exception = new IxvotorException(Level.Exception, Module.PrimitivesPDSi, "_50019");
                    logger.Error(exception);
                    throw exception;
                }

                // The setting's pin name becomes a dummy signal group from the catalog, and the
                // converted info carries that group.
                DummySignalGroupInfo dummyGroup = Context.FlowCatalog.CreateDummySignalGroup(setting.PinName);

                ACTimingInfo info = setting.ConvertACTimingInfo(dummyGroup);
                infoList.Add(info);
            }

            // The returned list is extended in place by AddRange, so it becomes the single list
            // that is sent. For three settings, the PM commands cover all three, while the FPGA
            // commands are keyed by settings[0].Name but still receive all three infos.
            List<List<byte>> acTimingPmCmds = CommandFactory.GetACTimingCmdBySetting(settings.ToList());         
            var fpgaCmd = CommandFactory.GetFPGACmdsByFunctionName(settings[0].Name, infoList);     // dcl,mean只有第一个生效
            List<List<byte>> targetCmds = ConvertLinkedList(fpgaCmd);
            acTimingPmCmds.AddRange(targetCmds);

            Context.Communicator.Send(acTimingPmCmds);          // acTiming pm + acTiming fpga
        }

        /// <summary>
        /// 发送AcTiming Command到FPGA(By名称)
        /// </summary>
        public void Execute(string acTimingName)
        {
            List<List<byte>> acTimingPmCmds = CommandFactory.GetACTimingCmdByName(acTimingName);
            // Unlike the settings overload, the factory receives only the name and a null info
            // list here.
            var fpgaCmd = CommandFactory.GetFPGACmdsByFunctionName(acTimingName, null);
            List<List<byte>> targetCmds = ConvertLinkedList(fpgaCmd);
            acTimingPmCmds.AddRange(targetCmds);

            Context.Communicator.Send(acTimingPmCmds);          // acTiming pm + acTiming fpga
        }

        /// <summary>
        /// TTRExecute validates and builds commands exactly like Execute(settings), but it hands
        /// the combined list to CmdPacker rather than sending it directly.
        /// </summary>
        public void TTRExecute(params ACTimingSetting[] settings)
        {
            if (settings.Length == 0)
            {
                var exception = new IxvotorException(Level.Exception, Module.PrimitivesPDSi, "_50018");
                logger.Error(exception);
                throw exception;
            }

            List<ACTimingInfo> infoList = new List<ACTimingInfo>();
            for (int i = 0; i < settings.Length; i++)
            {
                ACTimingSetting setting = settings[i];    // 当前执行时设置信息

                // 检查必要配置
                if (string.IsNullOrWhiteSpace(setting.Name))
                {
                    var exception = new IxvotorException(Level.Exception, Module.PrimitivesPDSi, "_50019");
                    logger.Error(exception);
                    throw exception;
                }

                DummySignalGroupInfo dummyGroup = Context.FlowCatalog.CreateDummySignalGroup(setting.PinName);

                ACTimingInfo info = setting.ConvertACTimingInfo(dummyGroup);
                infoList.Add(info);
            }

            List<List<byte>> acTimingPmCmds = CommandFactory.GetACTimingCmdBySetting(settings.ToList());
            var fpgaCmd = CommandFactory.GetFPGACmdsByFunctionName(settings[0].Name, infoList);     // dcl,mean只有第一个生效
            List<List<byte>> targetCmds = ConvertLinkedList(fpgaCmd);
            acTimingPmCmds.AddRange(targetCmds);


            // In both TTR overloads, GetPackagedCmds is called before StartTrimFlow, and its
            // return value is not used here.
            CmdPacker cmdPacker = new CmdPacker(Context, 0xFF, 0xEE, acTimingPmCmds);
            cmdPacker.GetPackagedCmds();
            cmdPacker.StartTrimFlow();
        }

        /// <summary>
        /// 发送AcTiming Command到FPGA(By名称)
        /// </summary>
        public void TTRExecute(string acTimingName)
        {
            List<List<byte>> acTimingPmCmds = CommandFactory.GetACTimingCmdByName(acTimingName);
            var fpgaCmd = CommandFactory.GetFPGACmdsByFunctionName(acTimingName, null);
            List<List<byte>> targetCmds = ConvertLinkedList(fpgaCmd);
            acTimingPmCmds.AddRange(targetCmds);
            
            CmdPacker cmdPacker = new CmdPacker(Context, 0xFF, 0xEE, acTimingPmCmds);
            cmdPacker.GetPackagedCmds();
            cmdPacker.StartTrimFlow();
        }

        /// <summary>
        /// 克隆一个时序配置
        /// </summary>
        public IList<ACTimingInfo> Clone(string acTimingName)
        {
            // The match uses exact string equality on Name, so several catalog entries can come
            // back for one name.
            List<ACTimingInfo> list = Context.FlowCatalog.GetEnumerable<ACTimingInfo>()
                                             .Where(ac => ac.Name == acTimingName)
                                             .ToList();

            // When nothing matches, a KeyNotFoundException naming the timing is thrown without
            // logging, unlike the error paths in Execute.
            if (list.Count <= 0)
            {
                throw new KeyNotFoundException("Cannot find ACTiming [" + acTimingName + "]");
            }

            return list.CopyList();
        }

        /// <summary>
        /// Walks the linked list from head to tail and turns each byte array into a
        /// List&lt;byte&gt;, keeping the order; an empty linked list gives an empty result.
        /// </summary>
        private List<List<byte>> ConvertLinkedList(LinkedList<byte[]> linkedList)
        {
            List<List<byte>> result = new List<List<byte>>();
            var resultArray = linkedList.ToList();
            if (resultArray != null)
            {
                for (int i = 0; i < resultArray.Count; i++)
                {
                    result.Add(resultArray[i].ToList());
                }
            }

            return result;
        }
    }
}
