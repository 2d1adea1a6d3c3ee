/*
 * Implements the PPMU command factory with no output. Every command getter returns an empty byte
 * list or an empty list of lists, and the register flag getter returns 0. The context and hardware
 * are only handed to the base constructor, and all parameters of the overrides are ignored.
 */
using System.Collections.Generic;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Core.Primitives.Service.Ppmu
{
    public class NonePpmuCommandFactory : PpmuCommandFactoryBase
    {
        /// <summary>
        /// Both arguments are passed to the base class unchanged; nothing else is stored here.
        /// </summary>
        public NonePpmuCommandFactory(IFlowRunnerContext context, IPpmuHardware hardware) : base(context, hardware)
        {
        }

        #region   Abstract Method

        public override List<List<byte>> GetClampCmds(PpmuClampMode clampMode, double clampValue)
        {
            // The outer list holds no inner command lists.
            return new List<List<byte>>();
        }

        public override List<byte> GetFigureCollectionStatisticCmd(int channel)
        {
            return new List<byte>();
        }

        public override List<byte> GetFigureCollectionValueCmd(int channel, int groupId)
        {
            return new List<byte>();
        }

        /// <summary>
        /// The offset flag and every range argument are ignored; the result is always the same
        /// empty list.
        /// </summary>
        public override List<byte> GetForceCmdByAll(PpmuMode mode, double force, PpmuIRange range, VRange voltageRange, bool offset = false)
        {
            return new List<byte>();
        }

        /// <summary>
        /// Default values here only apply when a call is bound to this class. Calls made through
        /// the base or interface type take the defaults declared there.
        /// </summary>
        public override List<List<byte>> GetForceCmdsByChannel(int[] channels, PpmuMode mode, double force, PpmuIRange range, VRange voltageRange, bool offset = false, int repeatCount = 1, int delayNanoSec = 1920, double repeatOffset = 0)
        {
            return new List<List<byte>>();
        }

        /// <summary>
        /// Pin names are not resolved to channels, so unknown names cause no error.
        /// </summary>
        public override List<List<byte>> GetForceCmdsByPinName(string[] pinName, PpmuMode mode, double force, PpmuIRange range, VRange voltageRange, bool offset = false, int repeatCount = 1, int delayNanoSec = 1920, double repeatOffset = 0)
        {
            return new List<List<byte>>();
        }

        public override List<byte> GetPinToPinPpmuSettingCmd(int[] channels, PpmuMode ppmuMode, PpmuIRange ppmuRange, double value, double delayUs)
        {
            return new List<byte>();
        }

        public override List<List<byte>> GetPPMUClampCmd(string[] pinNames, PpmuMode mode, PpmuIRange iRange, VRange vRange, string clampH, string clampL)
        {
            return new List<List<byte>>();
        }

        public override List<List<byte>> GetPpmuCmdsByFunctionName(string functionName, bool offset)
        {
            return new List<List<byte>>();
        }

        public override List<List<byte>> GetPpmuCmdsByInfo(PpmuInfo ppmuInfo, bool offset)
        {
            return new List<List<byte>>();
        }

        /// <summary>
        /// Read count, interval, measure type and group are ignored, and no read command bytes are
        /// produced.
        /// </summary>
        public override List<byte> GetPPMUReadAnalogCmd(int[] channels, int readTimes, int readInterval, MeasureType measureType, int readGroup = 0)
        {
            return new List<byte>();
        }

        public override List<byte> GetPPMUReadCmd()
        {
            return new List<byte>();
        }

        /// <summary>
        /// Returns the constant 0 whatever channels, mode or ranges are given.
        /// </summary>
        public override byte GetPpmuRegFlag(int[] channels, PpmuMode mode, PpmuIRange range, VRange voltageRange, double force)
        {
            return 0;
        }

        public override List<byte> GetPpmuSettingMarkCmd()
        {
            return new List<byte>();
        }

        public override List<byte> GetReadAverageCmd(int times, double intervalTime, bool updateAPI)
        {
            return new List<byte>();
        }

        public override List<byte> GetStartFigureCollectionCmd(int channel, int numberOfSamples, int sampleInterval)
        {
            return new List<byte>();
        }

        /// <summary>
        /// Wave parameters are not validated here.
        /// </summary>
        public override List<byte> GetStartSignalGenneratorConfigCmd(SignalType signalType, double frequency, double amplitude, double offset, double dutyRatio, int channel)
        {
            return new List<byte>();
        }

        public override List<byte> GetStopSignalGenneratorCmd(int channel)
        {
            return new List<byte>();
        }

        /// <summary>
        /// The context passed in is not used, even though the base already holds one.
        /// </summary>
        public override List<byte> GetTriggerReadCmd(IFlowRunnerContext context)
        {
            return new List<byte>();
        }

        public override List<byte> GetTriggerSettingCmd(string[] pinNames, int averageCount, int delay)
        {
            return new List<byte>();
        }

        public override List<List<byte>> GetArmForceOffsetParaCmd()
        {
            return new List<List<byte>>();
        }

        public override List<List<byte>> GetPPMUOSPinToPinClampCmd(string[] pinNames, PpmuMode mode, PpmuIRange iRange, VRange vRange, string clampH, string clampL)
        {
            return new List<List<byte>>();
        }

        /// <summary>
        /// Test mode and the other-pin voltage are accepted and dropped like the other parameters.
        /// </summary>
        public override List<byte> GetPPMUSettingCmd(string[] pinNames, PpmuMode mode, double force, PpmuIRange range, VRange vRange, double delayUs, TestMode testMode, double otherPinVoltage)
        {
            return new List<byte>();
        }

        public override List<byte> GetPpmuSettingCmd(string[] pinNames, PpmuMode mode, double force, PpmuIRange range, PpmuSettingMeasureMode measureMode, double delay)
        {
            return new List<byte>();
        }

        /// <summary>
        /// This overload is told apart from the one above by parameter types and order (value
        /// before range, delay in µs); both return an empty list.
        /// </summary>
        public override List<byte> GetPpmuSettingCmd(string[] pinNames, PpmuMode ppmuMode, double value, PpmuIRange ppmuRange, double delayUs)
        {
            return new List<byte>();
        }
        #endregion
    }
}
