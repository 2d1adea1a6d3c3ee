using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Core.Primitives.Service.Internal
{
    /// <summary>
    /// Internal接口
    /// </summary>
    public interface IInternal
    {
        /// <summary>
        /// 将internalPin译码并输出到对应的引脚
        /// </summary>
        void SwitchToShort(string[] pinNames);

        /// <summary>
        /// DPS模块：Force 电压/电流
        /// </summary>
        /// <param name="siteNo">site</param>
        /// <param name="pinName">pin名称</param>
        /// <param name="startValue">起始值，单位V/A</param>
        /// <param name="mode">模式，dpsVoltage/dpsCurrent</param>
        /// <param name="range">电流档位</param>
        /// <param name="vRange">电压档位</param>
        /// <param name="stepCount">板卡执行步数</param>
        /// <param name="stepDelay">步间延时ns为单位</param>
        /// <param name="stepValue">步间增量，FVMV: V,FVMI:A</param>
        void Force(int siteNo, string pinName, double startValue, DpsMode mode, DpsIRange range, VRange vRange, double stepCount = 1, double stepDelay = 1920, double stepValue = 1);

        /// <summary>
        /// PPMU VForce
        /// </summary>
        /// <param name="siteNo">site</param>
        /// <param name="pinName">pin名称</param>
        /// <param name="startValue">起始值，单位V/A</param>
        /// <param name="mode">模式，dpsVoltage/dpsCurrent</param>
        /// <param name="iRange">电流档位</param>
        /// <param name="vRange">电压档位</param>
        /// <param name="stepCount">板卡执行步数</param>
        /// <param name="stepDelay">步间延时ns为单位</param>
        /// <param name="stepValue">步间增量，FVMV: V,FVMI:A</param>
        void Force(int siteNo, string pinName, double startValue, PpmuMode mode, PpmuIRange iRange, VRange vRange, double stepCount = 1, double stepDelay = 1920, double stepValue = 1);

    }
}
