/*
 * Seven PPMU modes, with HighZ, ForceI and VFIL as alternate names.
 */
namespace Ixvotor.Core.Model.Ppmu
{
    public enum PpmuMode
    {
        FIMV_all,
        FVMI_all,
        FVMV_all,
        FIMV,
        FVMI,
        FVMV,
        FZMV,
        HighZ = FZMV,
        ForceI = FIMV_all,
        VFIL = FVMI
    }
}
