/*
 * Six major function kinds with implicit values 0 to 5. PPMU is 0 here but 1 in MyFunctionType.
 */
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Core.Model.Flow
{
    public enum MajorFunction
    {
        PPMU,
        DPS,
        ACTiming,
        DCLevel,
        Pattern,
        Relay
    }
}
