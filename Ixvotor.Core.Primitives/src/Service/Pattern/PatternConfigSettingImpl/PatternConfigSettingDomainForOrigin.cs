/*
 * Sends the per-slot pattern configuration for the original hardware path. It first sends default
 * commands built from the hardware's channel page, VOL/VOH page and debug default configuration
 * for StartK7Type, then the direction instructions for all patterns. The sending rules match the
 * K7V2 variant: null entries are skipped, direction commands are sent only when pattern records
 * exist, and a 100 delay follows each direction command from Fpga_V3 on.
 */
using Ixvotor.Core.Communicate;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;


namespace Ixvotor.Core.Primitives.Service.Pattern.PatternConfigSettingImpl
{
    public class PatternConfigSettingDomainForOrigin : PatternConfigSettingBase, IPatternConfigSettingDomain
    {
        private IFlowRunnerContext FlowRunnerContext { get; set; }

        public PatternConfigSettingDomainForOrigin(IFlowRunnerContext context)
          : base(context)
        {
            FlowRunnerContext = context;
        }

        /// <summary>
        /// Sends in list order and skips a null list or null entries.
        /// </summary>
        private void SendDefaultCmd(LinkedList<byte[]> orgin)
        {
            if (orgin != null)
            {
                foreach (var item in orgin)
                {
                    if (item != null)
                    {
                        FlowRunnerContext.Communicator.Send(item);
                    }
                }
            }
        }

        private void SendDirectionCmd(LinkedList<byte[]> orgin)
        {

            // With no pattern records, nothing is sent.
            if (FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetAllPatternRecord().Any())
            {
                if (orgin != null)
                {
                    foreach (var item in orgin)
                    {
                        if (item != null)
                        {
                            FlowRunnerContext.Communicator.Send(item);
                            if (FlowContext.FlowConfiguration.PatternVersion >= PatternVersion.Fpga_V3)
                            {
                                FlowRunnerContext.System.Delay(100);
                            }
                        }
                    }
                }
            }
        }

        public LinkedList<byte[]> GetPatternDefault(K7Type k7Type)
        {
            LinkedList<byte[]> localCmd = new LinkedList<byte[]>();
            // Each call appends to the same list, so the sends go out in the order channel page,
            // VOL/VOH page, then debug defaults.
            FlowRunnerContext.Pattern.Hardware.GetChannelPage(k7Type, localCmd);
            FlowRunnerContext.Pattern.Hardware.GetVolVohPage(k7Type, localCmd);
            FlowRunnerContext.Pattern.Hardware.GetDefaultConfigDebug(k7Type, localCmd);
            return localCmd;
        }

        public void SendPatternConfigCmd()
        {
            SendDefaultCmd(GetPatternDefault(FlowCatalog.Configuration.StartK7Type));
            // Takes the slot number from the context itself rather than from the communicator, and
            // builds the direction domain over the command factory's hardware.
            SendDirectionCmd(FlowRunnerContext.Pattern.CommandFactory.GetAllPatternDirectionInstruction(FlowContext, FlowRunnerContext.SlotNo, FlowCatalog, new PatternDirectionDomain(FlowContext.PatternContext, FlowRunnerContext.Pattern.CommandFactory.Hardware)));
        }
    }
}
