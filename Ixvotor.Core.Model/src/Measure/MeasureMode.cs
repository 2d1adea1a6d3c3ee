/*
 * Enumerates measurement modes by kind and current range. Apart from one explicit value, each
 * member's number comes from its position, so reordering members changes their values.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Measure
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum MeasureMode
    {
        IO_Leakage_5uA,
        IO_Leakage_20uA,
        IO_Leakage_200uA,
        IO_Leakage_2mA,
        IO_Leakage_60mA,
        IO_CallBack_Current_5uA,
        IO_CallBack_Current_20uA,
        IO_CallBack_Current_200uA,
        IO_CallBack_Current_2mA,
        IO_CallBack_Current_60mA,
        IO_CallBack_Voltage_5uA,
        IO_CallBack_Voltage_20uA,
        IO_CallBack_Voltage_200uA,
        IO_CallBack_Voltage_2mA,
        IO_CallBack_Voltage_60mA,
        Supply_Leakage_5uA,
        Supply_Leakage_20uA,
        Supply_Leakage_200uA,
        Supply_Leakage_2mA,
        Supply_Leakage_60mA,
        Supply_Leakage_1A,
        /// <summary>
        /// The explicit 22 skips 21, since Supply_Leakage_1A is 20. Later members count on from
        /// here, so Supply_Voltage_1A is 27, OS is 28 and FZMV is 41.
        /// </summary>
        Supply_Voltage_5uA = 22,
        Supply_Voltage_20uA,
        Supply_Voltage_200uA,
        Supply_Voltage_2mA,
        Supply_Voltage_60mA,
        Supply_Voltage_1A,
        OS,
        SMIC_2T,
        SMIC_3T,
        SMIC_Ri,
        SMIC_Ii,
        SMIC_Vf,
        SMIC_If,
        FVMI,
        FVMI_all,
        FVMV_all,
        FIMV_all,
        FVMV,
        FIMV,
        FZMV
    }
}
