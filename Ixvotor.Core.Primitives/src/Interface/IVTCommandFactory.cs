using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.VT;
using static Ixvotor.Core.Hardware.Interface.IVTHardware;

namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// IVT命令创建接口
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IVTCommandFactory : ICommandFactory<IVTHardware>
    {

        /// <summary>
        /// 设置TMUX命令 执行委托
        /// </summary>
        /// <returns></returns>
        List<List<byte>> GetVTMolexTMUXCmds(IFlowRunnerContext context, VTChannelMode channelMode, VTTMUXRelayMode tmuxRelayMode, int[] channels);

        /// <summary>
        /// 设置TMUX命令 执行委托
        /// </summary>
        /// <returns></returns>
        List<List<byte>> GetVTMolexTMUXCmds(IFlowRunnerContext context, VTTMUXRelayMode tmuxRelayMode, string[] pinNames);

        /// <summary>
        /// 获取设置VT 通道对所有通道操作 电压值 命令 FVMI,FVMV
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="voltage">电压</param>
        /// <returns></returns>

        List<List<byte>> GetVTVoltageCmdsAll(IFlowRunnerContext context, double voltage);

        /// <summary>
        /// 获取设置VT 通道对指定通道操作 电压值 命令 FVMI,FVMV
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="voltage">电压</param>
        /// <param name="channels">通道号集合</param>
        /// <returns></returns>
        List<List<byte>> GetVTVoltageCmdsByChannel(IFlowRunnerContext context, double voltage, int[] channels);

        /// <summary>
        /// 获取设置VT 通道对所有通道操作 电阻的方法 FIMV, FIMI
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="mode">模式FVMODE1,FVMODE2,FVMODEL</param>
        /// <param name="resistance">电阻值</param>
        /// <returns></returns>
        List<List<byte>> GetVTResistanceCmdsByAll(IFlowRunnerContext context, VTResistanceMode mode, double resistance);

        /// <summary>
        /// 获取设置VT 通道对指定通道数组操作 电阻的方法 FIMV, FIMI
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="mode">模式FVMODE1,FVMODE2,FVMODEL</param>
        /// <param name="channels">通道</param>
        /// <param name="resistance">电阻值</param>
        /// <returns></returns>
        List<List<byte>> GetVTResistanceCmdsByChannel(IFlowRunnerContext context, VTResistanceMode mode, int[] channels, double resistance);

        /// <summary>
        /// 获取设置VT 通道对指定Pin操作 电阻的方法 FIMV, FIMI,模式FVMODE1,FVMODE2,FVMODEL
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="mode">模式FVMODE1,FVMODE2,FVMODEL</param>
        /// <param name="resistance">电阻值</param>
        /// <param name="pinNames">pin名称</param>
        /// <returns></returns>
        List<List<byte>> GetVTResistanceCmdsByPinName(IFlowRunnerContext context, VTResistanceMode mode, double resistance, string[] pinNames);

        /// <summary>
        /// 获取设置VT 通道对指定Pin操作 FVMI,FVMV
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="voltage">电压</param>
        /// <param name="pinNames">pin名称</param>
        /// <returns></returns>
        List<List<byte>> GetVTVoltageCmdsByPinName(IFlowRunnerContext context, double voltage, string[] pinNames);
    }
}
