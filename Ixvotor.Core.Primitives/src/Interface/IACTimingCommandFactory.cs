/*
 * Declares the builder that turns AC timing names, settings, periods and pin lists into raw byte
 * commands for IActimingHardware. It also provides clock generation, keep-alive and DDS frequency
 * helpers.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ACTiming;

namespace Ixvotor.Core.Primitives.Interface
{
    
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IACTimingCommandFactory : ICommandFactory<IActimingHardware>
    {
        void Initialize();

        void InitializeFPGAChannel();


        List<List<byte>> GetACTimingCmdByName(string functionName);


        List<List<byte>> GetACTimingCmdBySetting(List<ACTimingSetting> settings);

        List<List<byte>> GetDDSConfigCmd(double period);


        LinkedList<byte[]> GetFPGACmdsByPinNames(List<ACTimingSetting> settings);

        /// <summary>
        /// acTimings defaults to null, so callers may pass only the function name.
        /// </summary>
        LinkedList<byte[]> GetFPGACmdsByFunctionName(string functionName, List<ACTimingInfo> acTimings = null);

        void SetKeepAlive(string[] pinNames, bool keepAlive);

        int GetCrossByPinName(double openIn, double periodIn,double delay = 0,int channel = 0);
        List<byte[]> ClockGeneration(double period, string[] pinNames, bool keepAlive);
        /// <summary>
        /// Same as the previous overload, but without a period argument.
        /// </summary>
        List<byte[]> ClockGeneration(string[] pinNames, bool keepAlive);
        List<byte[]> KeepAlive(string[] pinNames, bool isEnable);
        int GetDDsFreq(double period);
        (ushort dlyPor, ushort dlyFdrv) GetDDSRemainFrenqence(double period);
        void SetAc4M_NR();
    }
}
