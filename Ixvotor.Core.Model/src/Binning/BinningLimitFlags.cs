using System;
using System.ComponentModel;

namespace Ixvotor.Core.Model.Binning
{
    /// <summary>
    /// 在FPGA中，精确值的截断方式
    /// ALL---LowOpen---HighOpen---Open
    /// </summary>
    [Flags]
    public enum BinningLimitFlags
    {
        /// <summary>
        /// 闭区间，小于Low或大于High均不包含
        /// </summary>
        [Description("[low, high]")]
        Close = 0x00,
        /// <summary>
        /// Low开区间，小于等于Low不包含，大于High不包含
        /// </summary>
        [Description("(low, high]")]
        LowOpen = 0x01,
        /// <summary>
        /// 右开区间，小于Low不饱和，大于等于High不包含
        /// </summary>
        [Description("[low, high)")]
        HighOpen = 0x02,
        /// <summary>
        /// 开区间，小于等于Low不包含，大于等于High不包含
        /// </summary>
        [Description("(low, high)")]
        Open = 0x03
    }
}
