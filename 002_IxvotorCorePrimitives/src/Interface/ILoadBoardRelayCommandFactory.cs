using System.Collections.Generic;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.LoadBoard;

namespace Ixvotor.Core.Primitives.Interface
{
    public interface ILoadBoardRelayCommandFactory
    {
        /// <summary>
        /// 获取继电器命令
        /// </summary>
        /// <param name="loadBoardRelayMode"></param>
        /// <param name="channels"></param>
        /// <returns></returns>
        List<byte> GetLoadBoardRelayCmd(LoadBoardRelayMode loadBoardRelayMode, int[] channels);
        /// <summary>
        /// 获取继电器命令
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="utRelayMode"></param>
        /// <returns></returns>
        List<byte> GetLoadBoardRelayCmd(string[] pinNames, UTRelayMode utRelayMode);
    }
}
