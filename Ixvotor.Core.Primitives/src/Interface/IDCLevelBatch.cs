/*
 * Fluent batch for DC levels: choose pins, set VIH, VIL, VOH and VOL, then call Execute.
 */
namespace Ixvotor.Core.Primitives.Interface
{
    public interface IDCLevelBatch : IBatch<IDCLevelBatch>
    {
        IDCLevelBatch SetPin(params string[] pins);

        IDCLevelBatch SetVIH(double vih);

        IDCLevelBatch SetVIL(double vil);

        IDCLevelBatch SetVOH(double voh);

        IDCLevelBatch SetVOL(double vol);
    }
}
