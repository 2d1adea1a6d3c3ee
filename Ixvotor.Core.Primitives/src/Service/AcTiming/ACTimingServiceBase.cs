using NLog;

using System.Collections.Generic;
using System.Linq;

using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Service.Pattern;

namespace Ixvotor.Core.Primitives.Service.AcTiming;

/// <summary>
/// Represents a base implementation of the ACTimingService class.
/// </summary>
public class ACTimingServiceBase
{
    /// <summary>
    /// The logger.
    /// </summary>
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Represents the command factory used to create command instances.
    /// </summary>
    public IACTimingCommandFactory CommandFactory { get; }

    /// <summary>
    /// Represents the context object for the flow runner.
    /// </summary>
    public IFlowRunnerContext Context { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ACTimingServiceBase"/> class.
    /// </summary>
    public ACTimingServiceBase(IFlowRunnerContext context, IACTimingCommandFactory commandFactory)
    {
        Context = context;
        CommandFactory = commandFactory;
    }

    /// <summary>
    /// Executes the specified AC timing settings.
    /// </summary>
    /// <param name="settings">The AC timing settings to execute.</param>
    /// <returns>
    /// A list of lists of bytes representing the list of bytes lists to execute.
    /// </returns>
    public List<List<byte>> Execute(params ACTimingSetting[] settings)
    {
        // An empty settings array is rejected up front, because settings[0] is read further down.
        if (settings.Length == 0)
        {
            var te = new IxvotorException(Level.Error, Module.Primitive, "_50018");
            logger.Error(te);
            throw te;
        }

        var acTimingInfos = new List<ACTimingInfo>();

        for (int i = 0; i < settings.Length; i++)
        {
            var setting = settings[i];
            // Each setting needs a non-blank name; the whole call fails on the first one missing.
            if (string.IsNullOrWhiteSpace(setting.Name))
            {
                IxvotorException te = new(Level.Error, Module.Primitive, "_50019");
                logger.Error(te);
                throw te;
            }
            // Each setting is converted against a dummy signal group built from its pin name.
            var dummyChannelInfo = Context.FlowCatalog.CreateDummySignalGroup(setting.PinName);
            var acTimingInfo = setting.ConvertACTimingInfo(dummyChannelInfo);
            acTimingInfos.Add(acTimingInfo);
        }

        // Timing commands come first and FPGA commands are appended after them; the sequence is
        // preserved.
        var commands = CommandFactory.GetACTimingCmdBySetting(settings.ToList());
        // FPGA commands are looked up by the first setting's name only, with the converted infos
        // of all settings.
        var fpgaLinkedList = CommandFactory.GetFPGACmdsByFunctionName(settings[0].Name, acTimingInfos);
        var fpgaCmds = ConvertLinkedList(fpgaLinkedList);
        commands.AddRange(fpgaCmds);
        return commands;
    }

    /// <summary>
    /// Executes the AC timing with the specified name.
    /// </summary>
    /// <param name="acTimingName">The name of the AC timing to execute.</param>
    /// <returns>
    /// A list of lists of bytes representing the list of bytes lists to execute.
    /// </returns>
    public List<List<byte>> Execute(string acTimingName)
    {
        // Timing commands are placed before FPGA commands in the result.
        var acCmds = CommandFactory.GetACTimingCmdByName(acTimingName);
        var fpgaLinkedList = CommandFactory.GetFPGACmdsByFunctionName(acTimingName);
        var fpgaCmd = ConvertLinkedList(fpgaLinkedList);

        var commands = new List<List<byte>>();
        commands.AddRange(acCmds);
        commands.AddRange(fpgaCmd);
        return commands;
    }

    /// <summary>
    /// Sets the specified AC timing settings.
    /// </summary>
    /// <param name="settings">The AC timing settings.</param>
    public void Set(params ACTimingSetting[] settings)
    {
        var commands = Execute(settings);
        // The packaged commands must be sent before the clock command below.
        var packer = new CmdPacker(Context, 0xff, 0xEE, commands);
        packer.GetPackagedCmds();
        packer.StartTrimFlow();
        // The clock command is sent only for the AutoMount hardware version.
        if (Context.FlowConfiguration.HardwareAbstractVersion == (long)HardwareAbstractVersion.AutoMount)
        {
            var acTimingInfos = new List<ACTimingInfo>();
            // The conversion repeats the one in Execute, and blank names throw again here.
            for (int i = 0; i < settings.Length; i++)
            {
                var setting = settings[i];
                if (string.IsNullOrWhiteSpace(setting.Name))
                {
                    IxvotorException te = new(Level.Error, Module.Primitive, "_50019");
                    logger.Error(te);
                    throw te;
                }
                var dummyChannelInfo = Context.FlowCatalog.CreateDummySignalGroup(setting.PinName);
                var acTimingInfo = setting.ConvertACTimingInfo(dummyChannelInfo);
                acTimingInfos.Add(acTimingInfo);
            }
            // Only the first converted setting is sent as the clock command.
            Context.Pattern.ACTiming.CommandFactory.SendClockCmd(acTimingInfos.First());
        }
    }

    /// <summary>
    /// Sets the AC timing with the specified name.
    /// </summary>
    /// <param name="acTimingName">The name of the AC timing.</param>
    public void Set(string acTimingName)
    {
        var commands = Execute(acTimingName);
        var packer = new CmdPacker(Context, 0xff, 0xEE, commands);
        packer.GetPackagedCmds();
        packer.StartTrimFlow();
        // Check the Abstract version
        if (Context.FlowConfiguration.HardwareAbstractVersion == (long)HardwareAbstractVersion.AutoMount)
        {
            var acTimingInfo = Context.FlowCatalog.GetByName<ACTimingInfo>(acTimingName);
            Context.Pattern.ACTiming.CommandFactory.SendClockCmd(acTimingInfo);
        }

    }

    /// <summary>
    /// Converts a LinkedList of byte[] to a List of List of byte.
    /// </summary>
    /// <param name="linkedList">The LinkedList of byte[].</param>
    /// <returns>The List of List of byte.</returns>
    private List<List<byte>> ConvertLinkedList(LinkedList<byte[]> linkedList)
    {
        List<List<byte>> result = new List<List<byte>>();

        // Each byte array is copied into its own list, keeping the linked-list order.
        List<byte[]> list = linkedList.ToList();
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                result.Add(list[i].ToList());
            }
        }

        return result;
    }
}
