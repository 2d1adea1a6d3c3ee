/*
 * Acts as an AC timing command factory that produces no commands. Every command builder returns a
 * new empty collection, the numeric queries return zero, and the send, initialize and keep-alive
 * methods do nothing. The constructor stores the hardware and the flow runner context, but none of
 * these methods read them. When ACTimingServiceBase uses this factory, both of its Execute
 * overloads return an empty command list.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service.AcTiming
{
    /// <summary>
    /// Represents the command factory for AC Timing None, used for creating AC Timing commands.
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public class ACTimingCommandFactoryNone : IACTimingCommandFactory
    {
        /// <summary>
        /// Represents the context of flow runner.
        /// </summary>
        private IFlowRunnerContext FlowRunnerContext { get; set; }

        /// <summary>
        /// Represents the hardware of actiming.
        /// </summary>
        public IActimingHardware Hardware { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ACTimingCommandFactoryNone"/> class
        /// </summary>
        /// <param name="hardware">The hardware interface used for communication.</param>
        public ACTimingCommandFactoryNone(IActimingHardware hardware, IFlowRunnerContext acTimingContext)
        {
            // Kept only to expose it through the public Hardware member; no method here sends
            // anything through it.
            this.Hardware = hardware;
            this.FlowRunnerContext = acTimingContext;
        }

        /// <inheritdoc/>
        public List<byte[]> ClockGeneration(double period, string[] pinNames, bool keepAlive)
        {
            // A new list is built on each call, so callers that append to the result never share
            // it.
            return new List<byte[]>();
        }

        /// <inheritdoc/>
        public List<byte[]> ClockGeneration(string[] pinNames, bool keepAlive)
        {
            return new List<byte[]>();
        }

        /// <inheritdoc/>
        public List<List<byte>> GetACTimingCmdByName(string acTimingName)
        {
            // ACTimingServiceBase.Execute(string) copies this into its result with AddRange, so it
            // adds no AC timing commands.
            return new List<List<byte>>();
        }

        /// <inheritdoc/>
        public List<List<byte>> GetACTimingCmdBySetting(List<ACTimingSetting> settings)
        {
            // ACTimingServiceBase.Execute(settings) appends the FPGA commands to this same list
            // with AddRange, so it has to be a mutable list; with this factory the combined result
            // stays empty.
            return new List<List<byte>>();
        }

        /// <inheritdoc/>
        public int GetCrossByPinName(double openIn, double periodIn, double delay = 0, int channel = 0)
        {
            // Returns zero whatever the inputs are; for example, period 10 with delay 2 still
            // gives 0.
            return 0;
        }

        /// <inheritdoc/>
        public List<List<byte>> GetDDSConfigCmd(double period)
        {
            return new List<List<byte>>();
        }

        /// <inheritdoc/>
        public int GetDDsFreq(double period)
        {
            return 0;
        }

        /// <inheritdoc/>
        public (ushort, ushort) GetDDSRemainFrenqence(double period)
        {
            // Both parts of the tuple are zero, so callers read a delay of 0 and a duty of 0.
            var delay = (ushort)0;
            var duty = (ushort)0;
            return new ValueTuple<ushort, ushort>(delay, duty);
        }

        /// <inheritdoc/>
        public LinkedList<byte[]> GetFPGACmdsByFunctionName(string acTimingName, List<ACTimingInfo>? acTimings = null)
        {
            // The optional timing list is ignored; ConvertLinkedList turns this empty list into an
            // empty list of byte lists.
            return new LinkedList<byte[]>();
        }

        /// <inheritdoc/>
        public LinkedList<byte[]> GetFPGACmdsByPinNames(List<ACTimingSetting> settings)
        {
            return new LinkedList<byte[]>();
        }

        /// <inheritdoc/>
        public void Initialize()
        {

        }

        /// <inheritdoc/>
        public void InitializeFPGAChannel()
        {

        }

        /// <inheritdoc/>
        public List<byte[]> KeepAlive(string[] pinNames, bool isEnable)
        {
            return new List<byte[]>();
        }

        /// <inheritdoc/>
        public void SendClockCmd(ACTimingInfo aCTimingInfo)
        {

        }

        /// <inheritdoc/>
        public void SendClockCmd(ACTimingSetting aCTimingInfo)
        {
        }

        /// <inheritdoc/>
        public void SetAc4M_NR()
        {

        }

        /// <inheritdoc/>
        public void SetKeepAlive(string[] pinNames, bool keepAlive)
        {

        }
    }
}
