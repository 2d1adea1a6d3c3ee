/*
 * Declares the contract for building load-board relay switch commands as ready-to-send byte lists.
 * Callers pick relays either by channel numbers with a LoadBoardRelayMode, or by pin names with a
 * UTRelayMode. LoadBoardRelayCommandFactoryBase implements the first part and leaves both builders
 * abstract. The DocBrowsable attribute set to Never keeps the interface out of generated
 * documentation.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Enums;
using LBRelay = Ixvotor.Core.Model.LoadBoard;

namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// LoadBoardRelay的指令工厂类，继承于ICommandFactory
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public interface ILoadBoardRelayCommandFactory
    {

        #region 属性
        /// <summary>
        /// The flow runner context that the implementation was built with;
        /// LoadBoardRelayCommandFactoryBase sets it once in its constructor.
        /// </summary>
        IFlowRunnerContext Context { get; }
        #endregion

        #region 生成内部仪器继电器切换的指令集

        /// <summary>
        /// 基于指定的Channels，获取byte集合的LoadBoardRelay指令.该函数已过时请使用新函数GetLoadBoardRelayCmd(string[] pinNames, LBRelay.UTRelayMode utRelayMode)
        /// </summary>
        /// <param name="loadBoardRelayMode">继电器切换模式</param>
        /// <param name="channels">需要切换的通道号</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        List<byte> GetLoadBoardRelayCmd(LoadBoardRelayMode loadBoardRelayMode, params int[] channels);

        /// <summary>
        /// 基于指定的PinNames，获取byte集合的LoadBoardRelay指令
        /// </summary>
        /// <param name="pinNames">需要切换的Pin名数组</param>
        /// <param name="utRelayMode">继电器切换模式</param>
        /// <returns>byte集合，可直接发送的指令</returns>
        List<byte> GetLoadBoardRelayCmd(string[] pinNames, LBRelay.UTRelayMode utRelayMode);
        #endregion
    }
}
