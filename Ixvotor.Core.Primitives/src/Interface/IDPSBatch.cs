/*
 * Fluent DPS batch: set a whole DpsInfo, or set the pins, force, mode, ranges, clamps and step
 * values one by one, then call Execute.
 */
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;

namespace Ixvotor.Core.Primitives.Interface
{
    public interface IDPSBatch : IBatch<IDPSBatch>
    {
        IDPSBatch Set(DpsInfo dpsInfo);

        IDPSBatch SetPin(params string[] pins);

        IDPSBatch SetForce(double value);

        IDPSBatch SetMode(DpsMode mode);

        IDPSBatch SetIRange(DpsIRange iRange);

        IDPSBatch SetVRange(VRange vRange);

        /// <summary>
        /// Takes clampL before clampH, the reverse of the order in IDPS.SetClamp and IDPS.Force.
        /// </summary>
        IDPSBatch SetClamp(string clampL, string clampH);

        IDPSBatch SetStepCount(double stepCount);

        IDPSBatch SetStepValue(double stepValue);

        IDPSBatch SetStepDelay(double stepDelay);
    }
}
