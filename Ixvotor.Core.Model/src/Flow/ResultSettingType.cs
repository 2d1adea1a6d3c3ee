/*
 * Lists five kinds, each named, up to letter case, after a Parameters group that has a Binning
 * key.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Flow
{
    public enum ResultSettingType
    {
        ReadErrorMemory,
        ReadFrequency,
        PpmuSetting,
        PpmuSettingGeneral,
        DCMeasure
    }
}
