using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Relay;
using System.Collections.Generic;
using Ixvotor.Core.Model.Enums;

namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// The switching calls return IRelay so several switches can be chained, and each one takes
    /// effect as it is called, unlike IRelayBatch.
    /// </summary>
    public interface IRelay : IService<IRelayCommandFactory, IRelayHardware>
    {
        /// <summary>
        /// Clone一个Relay的Batch工厂类
        /// </summary>
        /// <param name="relayName">Relay的Name</param>
        /// <returns></returns>
        RelayInfo Clone(string relayName);

        /// <summary>
        /// 继电器动态切换
        /// </summary>
        /// <param name="mode">继电器模式</param>
        /// <returns>继电器动态切换环境</returns>
        IRelay SwitchMode(RelayMode mode);

        /// <summary>
        /// 继电器动态切换到Digital Card
        /// </summary>
        /// <param name="pinNames">Pin名集合</param>
        /// <returns>继电器动态切换环境</returns>
        IRelay SwitchToDigitalCard(string[] pinNames);

        /// <summary>
        /// 继电器动态切换到Oepn
        /// </summary>
        /// <param name="pinNames">Pin名集合</param>
        /// <returns>继电器动态切换环境</returns>
        IRelay SwitchToOpen(string[] pinNames);

        /// <summary>
        /// 继电器动态切换到PPMU
        /// </summary>
        /// <param name="pinNames">Pin名集合</param>
        /// <returns>继电器动态切换环境</returns>
        IRelay SwitchToPPMU(string[] pinNames);

        /// <summary>
        /// 获取IRelayBatch用于继电器切换
        /// </summary>
        /// <returns>IRelayBatch</returns>
        IRelayBatch CreateBatch();
    }

    /// <summary>
    /// Collects a mode and a set of pins; nothing switches until the batch runs.
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IRelayBatch : IBatch<IRelayBatch>
    {
        /// <summary>
        /// Batch模式下，设置继电器模式
        /// </summary>
        /// <param name="mode">继电器模式</param>
        /// <returns>IRelayBatch</returns>
        IRelayBatch SetMode(RelayMode mode);

        /// <summary>
        /// Batch模式下，设置需要切换的Pin名集合
        /// </summary>
        /// <param name="pins">需要切换的Pin名集合</param>
        /// <returns>IRelayBatch</returns>
        IRelayBatch SetPin(params string[] pins);
    }

    /// <summary>
    /// Builds relay byte commands and updates the relay status it keeps. UpdateRelayStatus changes
    /// the recorded state only and sends nothing.
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IRelayCommandFactory : ICommandFactory<IRelayHardware>
    {
        #region 属性
        /// <summary>
        /// 任务上下文
        /// </summary>
        IFlowRunnerContext Context { get; }
        #endregion
        
        #region 生成继电器切换的指令集

        /// <summary>
        /// 基于指定的Channels，获取byte集合的Relay指令
        /// </summary>
        /// <param name="mode">RelayMode 继电器模式</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        List<byte> GetRelayCmdByAll(RelayMode mode);

        /// <summary>
        /// 基于指定的Channels，获取byte集合的Relay指令
        /// </summary>
        /// <param name="channels">指定的通道号</param>
        /// <param name="relayState">RelayState 继电器状态</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        List<byte> GetRelayCmdByChannel(int[] channels, RelayState relayState);

        /// <summary>
        /// 基于指定的PinNames，获取byte集合的Relay指令
        /// </summary>
        /// <param name="pinNames">指定的PinNames</param>
        /// <param name="relayState">RelayState 继电器状态</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        List<byte> GetRelayCmdByPinName(string[] pinNames, RelayState relayState);

        /// <summary>
        /// 基于指定的Channels，获取byte集合的Relay指令(是继电器继电器切换算法)
        /// </summary>
        /// <param name="ppmuChannels">ppmu需要切换的通道号</param>
        /// <param name="fpgaChannels">pattern需要切换的通道号</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        List<byte> GetRelayCmdByChannel(int[] ppmuChannels, int[] fpgaChannels);

        /// <summary>
        /// 基于指定的PinName，获取byte集合的Relay指令
        /// </summary>
        /// <param name="ppmuPinNames">ppmu需要切换的PinName</param>
        /// <param name="fpgaPinNames">pattern需要切换的PinName</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        List<byte> GetRelayCmdByPinName(string[] ppmuPinNames, string[] fpgaPinNames);

        /// <summary>
        /// 基于Relay对象信息，获取byte集合的Relay指令
        /// </summary>
        /// <param name="info">Relay对象信息</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        List<byte> GetRelayCmdByInfo(RelayInfo info);

        /// <summary>
        /// 根据channel和继电器控制逻辑指令，确定该通道下继电器状态
        /// </summary>
        /// <param name="channels">指定的通道号</param>
        /// <param name="relayState">RelayState 继电器状态</param>
        /// <param name="enable">继电器启用状态</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        List<byte> GetRelayCmd(int[] channels, RelayState relayState, bool enable);

        /// <summary>
        /// 获取继电器状态
        /// </summary>
        /// <param name="channels">指定的通道号</param>
        /// <param name="relayState">RelayState 继电器状态</param>
        void UpdateRelayStatus(int[] channels, RelayState relayState);

        /// <summary>
        /// 基于功能模块的FunctionName，执行OS下继电器指令流程
        ///  Set Relay{SwitchRelayMode=ON}
        ///  Set PPMU(FunctionName)
        /// </summary>
        /// <param name="functionName">需要执行的功能模块名</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        List<byte> GetRelayCmdByName(string functionName, System.Action<RelayInfo> callBack);

        /// <summary>
        /// OS下执行StopOnFail的继电器指令
        /// 开启数字继电器
        /// 关闭模拟继电器
        /// </summary>
        /// <returns></returns>
        List<List<byte>> ExeStopOnFailByRelay();

        /// <summary>
        /// 站点管理者退出时多线程模式下适用，OS模式不使用
        /// 开启site对应的PPMU和PATTERN继电器 ，打开site对应的打点逻辑，关闭site对应的PPMU继电器（控制选择PPMU|Pattern）
        /// 打开site对应的PPMU继电器 ，打开site对应的PPMU逻辑，关闭site对应的Pattern的继电器（控制选择PPMU|Pattern）
        /// </summary>
        /// <returns></returns>
        List<List<byte>> SiteMannagerMarkByRelay(int[] dpsMarkChannels, int[] ppmuMarkChanenls);
        #endregion
    }
}
