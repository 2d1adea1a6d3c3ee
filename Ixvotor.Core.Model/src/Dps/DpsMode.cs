namespace Ixvotor.Core.Model.Dps
{
    /// <summary>
    /// DPS的工作模式:文档：MCU的DPS工作模式
    /// </summary>
    public enum DpsMode
    {
        /// <summary>
        /// 强制电压测量电流模式
        /// </summary>
        FVMI_All = 0x00,
        /// <summary>
        /// 强制电压测量电压模式
        /// </summary>
        FVMV_All = 0x01,
        /// <summary>
        /// 强制电流测量电压模式
        /// </summary>
        FIMV_All = 0x02,
        /// <summary>
        /// These modes without the _All suffix follow the all-channel modes, starting at 3.
        /// </summary>
        FVMI = 0x03,
        FVMV = 0x04,
        FIMV = 0x05,
        /// <summary>
        /// FZMV has no _All counterpart.
        /// </summary>
        FZMV = 0x06,
        CVME = 0x07,
        GND = 0x08,
        ChannelFV = 0x09,
        Protective = 0x0A,
        Vo = 0x0B,
        VFORCETOIRANGE = FVMI_All,
        DPS_VI_MERGE = 0x0D,
        DPS_V_MERGE = 0x0E,
        DPS_VA = 0x0F,
        /// <summary>
        /// Spellings of the other versions.
        /// </summary>
        DPS_I = FIMV_All, DPS_V = FVMV_All, DPS_VI = FVMI_All,
        CIMV = FIMV, CVMV = FVMV, CVMI = FVMI, FV = FVMI, FI = FIMV, HIGHZ = FZMV
    }
}
