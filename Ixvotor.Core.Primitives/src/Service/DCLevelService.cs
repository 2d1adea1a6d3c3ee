/*
 * Sets DC levels (VIH, VIL, VOH, VOL) on named pins by building command lists through the command
 * factory and sending them with the context's communicator. The behaviour depends on
 * FlowConfiguration.DCLevelVersion. Under V3, the four-value Set builds a Force-mode DCLevelInfo
 * over a dummy signal group and goes through Set(DCLevelInfo), and the single-value Set is refused
 * with a logged exception. Other versions build per-pin commands directly. Levels can also be
 * applied from a stored name, and a catalog entry can be cloned by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Implementation;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Service.DcLevel;

namespace Ixvotor.Core.Primitives.Service
{
    public sealed class DCLevelService : IDCLevel, IService<IDCLevelCommandFactory, IDCLevelHardware>
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public IFlowRunnerContext Context { get; }
        public IDCLevelCommandFactory CommandFactory { get; }

        public IDCLevelHardware Hardware => CommandFactory.Hardware;

        public IVT VT { get; }

        public DCLevelService(IFlowRunnerContext context, IVT vt, IDCLevelCommandFactory commandFactory)
        {
            Context = context;
            VT = vt;
            CommandFactory = commandFactory;
        }

        public IDCLevelBatch CreateBatch()
        {
            return new DCLevelBatch(this);
        }

        public void Set(string[] pinNames, double vih, double vil, double voh, double vol)
        {
            var cmds = new List<List<byte>>();
            if (Context.FlowConfiguration.DCLevelVersion == Model.DCLevelVersion.V3)
            {
                DCLevelInfo info = new DCLevelInfo();
                // Each pin name becomes a SignalInfo with only its Name set, and these are grouped
                // into a DummySignalGroupInfo.
                IEnumerable<SignalInfo> signalList = pinNames.Select(t => new SignalInfo { Name = t });
                info.Name = "";
                info.Mode = DCLevelMode.Force;
                info.SignalGroup = new DummySignalGroupInfo(signalList);
                info.VIH = new Model.Expressionable<double>(vih);
                info.VIL = new Model.Expressionable<double>(vil);
                info.VOH = new Model.Expressionable<double>(voh);
                info.VOL = new Model.Expressionable<double>(vol);
                Set(info);
            }
            else 
            {
                // On the non-V3 path, the VIH/VIL commands come first and the VOH/VOL commands
                // follow. VOHVOL.All passes both output values, and everything goes out in one
                // Send.
                cmds.AddRange(CommandFactory.GetVihVilCmdsByPinName(pinNames, vih, vil));
                cmds.AddRange(CommandFactory.GetVohVolCmdsByPinName(pinNames, voh, vol, Model.DCLevel.VOHVOL.All));
                Context.Communicator.Send(cmds);
            }
        }

        public void Set(string[] pinNames, double value, Type type)
        {
            // Under V3 no single-value command is built; the exception carries the requested type
            // in its message argument.
            if (Context.FlowConfiguration.DCLevelVersion == Model.DCLevelVersion.V3) 
            {
                IxvotorException exception = new IxvotorException(Level.Exception, Module.Primitives, "_70139", null, $"DCLevel {type}", Module.Primitives);
                logger.Error(exception);
                throw exception;
            }
            switch (type)
            {
                case Type.VIH:
                    // VIH and VIL each go through GetDCLevelCmdsByType with the DCLevelParaType
                    // that matches the case.
                    List<List<byte>> vihVilCmds = CommandFactory.GetDCLevelCmdsByType(DCLevelParaType.VIH, value, pinNames);
                    Context.Communicator.Send(vihVilCmds);
                    break;
                case Type.VIL:
                    List<List<byte>> vihVilCmds1 = CommandFactory.GetDCLevelCmdsByType(DCLevelParaType.VIL, value, pinNames);
                    Context.Communicator.Send(vihVilCmds1);
                    break;
                case Type.VOH:
                    var vohVolCmds = new List<List<byte>>();
                    // VOH reuses the paired call with 0 as the unused VOL and the VOHVOL.VOH
                    // selector. For example, Set(pins, 1.2, Type.VOH) passes VOH 1.2 and VOL 0.
                    vohVolCmds.AddRange(CommandFactory.GetVohVolCmdsByPinName(pinNames, value, 0d, Model.DCLevel.VOHVOL.VOH));
                    Context.Communicator.Send(vohVolCmds);
                    break;
                case Type.VOL:
                    var vohVolCmds1 = new List<List<byte>>();
                    vohVolCmds1.AddRange(CommandFactory.GetVohVolCmdsByPinName(pinNames, 0d, value, Model.DCLevel.VOHVOL.VOL));
                    Context.Communicator.Send(vohVolCmds1);
                    break;
                // Any other Type value sends nothing.
                default:
                    break;
            }
        }

        public DCLevelInfo Clone(string dcLevelName)
        {
            // A name that is not in the catalog comes back as null and is turned into a
            // KeyNotFoundException.
            var result = Context.FlowCatalog.GetByName<DCLevelInfo>(dcLevelName);
            if (result == null) 
            {
                throw new KeyNotFoundException("Cannot find DCLevel [" + dcLevelName + "]");
            }

            return result.Clone();
        }

        public void Set(DCLevelInfo info)
        {
            // This overload is also the target of the V3 branch of the four-value Set.
            List<List<byte>> cmds = CommandFactory.GetDCLevelCmdsByInfo(info, true);

            Context.Communicator.Send(cmds);
        }

        public void Set(string name)
        {
            List<List<byte>> cmds = CommandFactory.GetDCLevelCmdsByName(name);

            Context.Communicator.Send(cmds);
        }
    }
}
