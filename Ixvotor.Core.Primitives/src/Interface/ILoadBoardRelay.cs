using Ixvotor.Core.Model.Enums;
using LBRelay=Ixvotor.Core.Model.LoadBoard;

namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// LoadBoardRelay class performs an instrument level LoadBoardRelaying of the system.
    /// </summary>
    public interface ILoadBoardRelay
    {
        /// <summary>
        /// 获取 FPGARelay CommandFactory
        /// </summary>
        ILoadBoardRelayCommandFactory CommandFactory { get; }

        /// <summary>
        /// 内部仪器继电器切换.该函数已过时请使用新函数SetLoadBoard(LBRelay.UTRelayMode utRelayMode, string[] pinNames)
        /// </summary>
        /// <param name="loadBoardRelayMode">继电器切换模式</param>
        /// <param name="channels">需要切换的通道号</param>
        [System.Obsolete("Use LOADBOARDRELAY.SetLoadBoard(UTRelayMode utRelayMode, string[] pinNames) instead")]
        void SetLoadBoard(LoadBoardRelayMode loadBoardRelayMode, int[] channels);

        
        /// <summary>
        /// 内部仪器继电器动态切换
        /// </summary>
        /// <param name="utRelayMode"></param>
        /// <param name="pinNames"></param>
        void SetLoadBoard(LBRelay.UTRelayMode utRelayMode, string[] pinNames);

    }
}
