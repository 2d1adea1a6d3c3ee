using Ixvotor.Core.Common.Attributes;
using System.Collections.Generic;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Interface
{

    /// <summary>
    /// ISystem命令创建接口
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public interface ISystemCommandFactory
    {
        /// <summary>
        /// Test程序上下文对象
        /// </summary>
        IFlowRunnerContext Context { get; }
        /// <summary>
        /// 获取System Reset命令
        /// </summary>
        /// <returns></returns>
        List<List<byte>> GetSystemResetCmds();
        /// <summary>
        /// Digital Card Reset配置
        /// </summary>
        /// <param name="k7Count"></param>
        /// <returns></returns>
        List<byte[]> GetDigitalCardResetCmd(int k7Count);

        /// <summary>
        /// 获取检查Busy命令
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        List<byte> GetSystemCheckBusyCmd(int timeout);

        /// <summary>
        /// 获取根据pattern判断的当前忙状态
        /// </summary>
        /// <param name="patternName"></param>
        /// <returns></returns>
        (List<byte>, double) GetSystemCheckBusyCmdByPatternName(string patternName);
        /// <summary>
        /// 获取根据pattern判断的当前忙状态,指定频率
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="period"></param>
        /// <returns></returns>
        (List<byte>, double) GetSystemCheckBusyCmdByPatternName(string patternName,double period);
        /// <summary>
        /// 获取System Open命令
        /// </summary>
        /// <returns></returns>
        List<List<byte>> GetSystemOpenCmds(System.Func<List<List<byte>>> func=null);
        /// <summary>
        /// 获取重设PPMU为默认状态命令（高阻，clamp0.5v）
        /// </summary>
        /// <returns></returns>
        List<List<byte>> GetSystemPPMUDefaultClampCmds();

        /// <summary>
        /// 获取System所有pin支持的AllReset命令
        /// </summary>
        /// <returns></returns>
        List<List<byte>> GetSystemAllResetCmds();
        /// <summary>
        /// Sends an already built check-busy command and returns the raw reply bytes. Here the
        /// timeout is a double, while GetSystemCheckBusyCmd takes an int timeout.
        /// </summary>
        byte[] SendCheckBusyCmd(double timeout, byte[] cmd);



    }
}
