/*
 * Collects four DC level values and a pin list through chained setters, each value range-checked
 * when set, then Execute checks all five are present and hands them to the wrapped IDCLevel in one
 * Set call. Setters may be called in any order, but all must come before Execute. Stored values
 * are kept after Execute, so the same batch can be changed in part and executed again.
 */
using System;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service.DcLevel
{
    internal class DCLevelBatch : IDCLevelBatch
    {
        private readonly IDCLevel _dcLevel;
        private string[] _pins;
        /// <summary>
        /// Nullable so Execute can tell a value never set from a legitimate 0.
        /// </summary>
        private double? _vih, _vil, _voh, _vol;

        public DCLevelBatch(IDCLevel dcLevel)
        {
            _dcLevel = dcLevel;
        }

        public IDCLevelBatch SetVIH(double vih)
        {
            // The range is inclusive: 0 and 5.8 pass, while -0.1 or 5.81 throws and leaves the
            // earlier stored value unchanged.
            if (vih < 0 || vih > 5.8)
            {
                throw new ArgumentOutOfRangeException("vih", "DCLevel VIH out of range: [0, 5.8]");
            }

            _vih = vih;
            return this;
        }

        public IDCLevelBatch SetVIL(double vil)
        {
            if (vil < 0 || vil > 5.8)
            {
                throw new ArgumentOutOfRangeException("vil", "DCLevel VIL out of range: [0, 5.8]");
            }

            _vil = vil;
            return this;
        }

        public IDCLevelBatch SetVOH(double voh)
        {
            // Output levels have a lower inclusive ceiling of 4.0, compared with 5.8 for the input
            // levels.
            if (voh < 0 || voh > 4.0)
            {
                throw new ArgumentOutOfRangeException("voh", "DCLevel VOH out of range: [0, 4]");
            }

            _voh = voh;
            return this;
        }

        public IDCLevelBatch SetVOL(double vol)
        {
            if (vol < 0 || vol > 4.0)
            {
                throw new ArgumentOutOfRangeException("vol", "DCLevel VOL out of range: [0, 4]");
            }

            _vol = vol;
            return this;
        }

        public IDCLevelBatch SetPin(params string[] pins)
        {
            if (pins == null || pins.Length == 0)
            {
                throw new ArgumentNullException("pin array is null or empty!");
            }

            // The array reference is kept as given, so changes the caller makes to that array
            // before Execute are seen by Execute.
            _pins = pins;
            return this;
        }

        public IDCLevelBatch Execute()
        {
            // Checks run in the order VIH, VIL, VOH, VOL, then pins, so only the first missing
            // value is reported.
            if (_vih == null)
            {
                throw new ArgumentNullException("VIH");
            }

            if (_vil == null)
            {
                throw new ArgumentNullException("VIL");
            }

            if (_voh == null)
            {
                throw new ArgumentNullException("VOH");
            }

            if (_vol == null)
            {
                throw new ArgumentNullException("VOL");
            }

            if (_pins == null || _pins.Length == 0)
            {
                throw new ArgumentNullException("Pin");
            }

            _dcLevel.Set(_pins, (double)_vih, (double)_vil, (double)_voh, (double)_vol);
            // Returning this allows chaining, and since no field is cleared, a second Execute
            // repeats the same Set.
            return this;
        }
    }
}
