namespace Ixvotor.Core.Model.Ppmu
{
    public enum PpmuSettingClampMode
    {
        Voltage,
        Current,
    }

    /// <summary>
    /// The five leakage members line up in order with the five PpmuIRange ranges, 0 to 4.
    /// </summary>
    public enum PpmuSettingMeasureMode
    {
        /// <summary>
        /// I_High_Precision 5uA
        /// </summary>
        IO_Leakage_5uA,

        /// <summary>
        /// I_Low_Precision 20uA
        /// </summary>
        IO_Leakage_20uA,
        /// <summary>
        /// I_Low_Precision 200uA
        /// </summary>
        IO_Leakage_200uA,

        /// <summary>
        /// Vout-2 2mA
        /// </summary>
        IO_Leakage_2mA,

        /// <summary>
        /// Vout-3 60mA
        /// </summary>
        IO_Leakage_60mA,


        /// <summary>
        /// OS and OS_PinToPin follow the leakage ranges as 5 and 6.
        /// </summary>
        OS,
        OS_PinToPin,
        MIMV_PinToPin = OS_PinToPin
    }
}
