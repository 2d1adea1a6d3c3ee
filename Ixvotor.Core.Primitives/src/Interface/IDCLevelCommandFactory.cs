/*
 * Declares the builder that turns DC level names, infos, per-pin and per-channel values and VT
 * settings into nested byte command lists for IDCLevelHardware. It also takes updated DC level
 * function names through UpdateDCLevelFunctionNames and builds commands that restore flow DC level
 * state from channel infos.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware.Implementation;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Primitives.Service;
using Ixvotor.Core.Primitives.Service.DcLevel;

namespace Ixvotor.Core.Primitives.Interface
{
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IDCLevelCommandFactory : ICommandFactory<IDCLevelHardware>
    {

        IVTCommandFactory VT { get;}

        /// <summary>
        /// Has the same name and type as the inherited ICommandFactory Hardware, so one public
        /// property in an implementation satisfies both.
        /// </summary>
        IDCLevelHardware Hardware { get; }

        void Initialize();

        void UpdateDCLevelFunctionNames(List<string> dcLevelFunctionNames);


        /// <summary>
        /// All four level values default to 0.0 when omitted.
        /// </summary>
        List<List<byte>> GetPreinstallCmdsByFunctionNames(List<string> functionNames, double vihValue = 0.0, double vilValue = 0.0, double vohValue = 0.0, double volValue = 0.0);

        List<List<byte>> GetDCLevelCmdsByName(string name);

        List<List<byte>> GetDCLevelCmdsByInfo(DCLevelInfo dcLevelInfo,bool startByDefaultAddr = true);

        List<List<byte>> GetAllChannelStartCmds(DCLevelParaType dcLevelParaType, double value);

        /// <summary>
        /// The parameter named VOHVOL has the same name as its enum type and defaults to
        /// VOHVOL.NORMAL.
        /// </summary>
        List<List<byte>> GetVohVolSetAllChannelCmds(double voh, double vol,VOHVOL VOHVOL = VOHVOL.NORMAL);

        List<List<byte>> GetDCLevelStartCmdsByType(DcLevelDataType dcLevelDataType,VOHVOL vohvol = VOHVOL.NORMAL);

        List<List<byte>> GetVihVilCmdsByPinName(string[] pinNames, double vih, double vil);
        /// <summary>
        /// channels defaults to null, while the pin-name builders have no default for their names.
        /// </summary>
        List<List<byte>> GetVihVilCmdsByChannel(double vih, double vil , int[] channels  = null);
        List<List<byte>> GetVohVolCmdsByPinName(string[] pinNames, double voh, double vol, VOHVOL VOHVOL);

        List<List<byte>> GetVTCmdsByName(string name);
        List<List<byte>> GetVTCmdsByInfo(DCLevelInfo info);

        List<List<byte>> GetLevelShiftCmds(string name);

        List<List<byte>> GetAPISetAllChannelCmd(DCLevelParaType dcLevelParaType, double value);

        List<List<byte>> GetDCLevelCmdsByType(DCLevelParaType dcLevelParaType, double value, string[] pinNames);

        List<List<byte>> RecoverFlowDCLevelStatus(List<ChannelInfo> channelInfos);
    }
}
