/*
 * Maps a PPMU measure setting to a channel mode: the two OS settings give FVMV_all, and every
 * other setting gives FVMI_all.
 */
namespace Ixvotor.Core.Model.Ppmu
{
    public static class ExtensionMethods
    {
        public static PpmuMode GetMeasureMode(this PpmuSettingMeasureMode mode)
        {
            if (mode == PpmuSettingMeasureMode.OS || mode == PpmuSettingMeasureMode.OS_PinToPin)
            {
                return PpmuMode.FVMV_all;
            }

            return PpmuMode.FVMI_all;
        }
    }
}
