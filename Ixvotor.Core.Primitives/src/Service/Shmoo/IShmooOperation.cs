using System.Collections.Generic;

namespace Ixvotor.Core.Primitives.Service.Shmoo
{
    /// <summary>
    /// Shmoo操作接口
    /// </summary>
    interface IShmooOperation
    {      
        /// <summary>
        /// 通过命令返回结果
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="site"></param>
        /// <returns></returns>
        uint GetResult(double x, double y, int site);

        /// <summary>
        /// 通过命令返回结果
        /// </summary>
        /// <param name="xFrom">横坐标起始位置，单位ns</param>
        /// <param name="xTo">横坐标终止位置，单位ns</param>
        /// <param name="xStep">横坐标步数</param>
        /// <param name="yFrom">纵坐标起始位置单位V或A</param>
        /// <param name="yTo">纵坐标终止位置，单位V或A</param>
        /// <param name="yStep">纵坐标步数</param>
        /// <param name="site">site</param>
        /// <returns></returns>
        List<(double x, double y, uint result)> GetResult(double xFrom, double xTo, int xStep, double yFrom, double yTo, int yStep, int site);
    }
}
