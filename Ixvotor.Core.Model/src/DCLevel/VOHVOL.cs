/*
 * ALL, VOH and VOL are 0 to 2, and All, NORMAL and VOH0 are all equal to ALL.
 */
namespace Ixvotor.Core.Model.DCLevel
{
    public enum VOHVOL
    {
        ALL = 0,
        VOH = 1,
        VOL = 2,
        All = ALL, NORMAL = ALL, VOH0 = ALL
    }
}
