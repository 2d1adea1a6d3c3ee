/*
 * Accumulates the settings for one DPS force operation through chainable setters, each returning
 * the same instance, and applies them in Execute by passing every stored value to the IDPS Force
 * call. Settings can be given one by one or all at once from a DpsInfo through Set. Step count,
 * delay and value start from the constructor arguments, and the setters may override them. Execute
 * checks that mode, voltage range, current range, force value and pins have been given, and throws
 * before reaching the hardware if any is missing.
 */
using NLog;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service.Dps
{
    internal  class DpsBatch : IDPSBatch, IBatch<IDPSBatch>
    {
        private readonly IDPS _dps;
        /// <summary>
        /// Nullable so that Execute can tell a setting that was never given apart from a default
        /// enum or zero value.
        /// </summary>
        private DpsMode? _Mode;
        private VRange? _VRange;
        private DpsIRange? _IRange;
        private string[] _Pins;
        private double? _Force;
        private double _StepCount;
        private double _StepValue;
        private double _StepDelay;
        /// <summary>
        /// Clamps are passed to the hardware as text, and "NA" stays unless SetClamp or Set
        /// replaces it.
        /// </summary>
        public string _ClampMin = "NA"; // Not Specifed
        public string _ClampMax = "NA"; // Not Specifed

        public DpsBatch(IDPS dps, double stepCount, double stepDelay, double stepValue)
        {
            _dps = dps;
            _StepCount = stepCount;
            _StepValue = stepValue;
            _StepDelay = stepDelay;
        }

        public  IDPSBatch Set(DpsInfo dps)
        {
            // Fields are assigned in this order, so if SetPin throws for an empty signal list, the
            // mode, force and ranges already hold the new values while pins and clamps keep the
            // old ones.
            SetMode(dps.Mode);
            SetForce(dps.Force);
            SetIRange(dps.IRange);
            SetVRange(dps.VRange);
            SetPin(dps.GetSignalNames());

            // Value and unit are joined with no space, so a ClampMax of 5 with unit V gives "5V";
            // a null or empty unit yields "NA" whatever the value.
            var maxClamp = !string.IsNullOrEmpty(dps.ClampMaxUnit)
            ? string.Format("{0}{1}", dps.ClampMax, dps.ClampMaxUnit)
            : "NA";

            var minClamp = !string.IsNullOrEmpty(dps.ClampMinUnit)
                ? string.Format("{0}{1}", dps.ClampMin, dps.ClampMinUnit)
                : "NA";

            SetClamp(minClamp, maxClamp);

            return this;
        }

        public  IDPSBatch SetMode(DpsMode mode)
        {
            _Mode = mode;
            return this;
        }

        public  IDPSBatch SetVRange(VRange range)
        {
            _VRange = range;
            return this;
        }

        public IDPSBatch SetIRange(DpsIRange range)
        {
            _IRange = range;
            return this;
        }

        public IDPSBatch SetForce(double force)
        {
            _Force = force;
            return this;
        }

        public  IDPSBatch SetPin(params string[] pins)
        {
            if (pins == null || pins.Length == 0)
            {
                var ex = new IxvotorException(Level.Error, Module.Primitive, "_50025", args: "PinNames");
                logger.Error(ex);
                throw ex;
            }
            _Pins = pins;
            return this;
        }

        /// <summary>
        /// Parameters are low then high, while the IDPS Force call in Execute takes max before min.
        /// </summary>
        public  IDPSBatch SetClamp(string clampL, string clampH)
        {
             _ClampMax = clampH;
             _ClampMin = clampL;
             return this;
        }

        public  IDPSBatch SetStepCount(double count)
        {
            _StepCount = count;
            return this;
        }

        public IDPSBatch SetStepValue(double value)
        {
            _StepValue = value;
            return this;
        }

        public IDPSBatch SetStepDelay(double delay)
        {
            _StepDelay = delay;
            return this;
        }


        /// <summary>
        /// Checks run in a fixed order and only the first missing setting is named in the thrown
        /// error; the step values are not checked.
        /// </summary>
        public  IDPSBatch Execute()
        {
            if (!_Mode.HasValue)
            {
                var ex = new IxvotorException(Level.Error, Module.Primitive, "_50025", args: "DpsMode");
                logger.Error(ex);
                throw ex;
            }
            if (!_VRange.HasValue)
            {
                var ex = new IxvotorException(Level.Error, Module.Primitive, "_50025", args: "VRange");
                logger.Error(ex);
                throw ex;
            }
            if (!_IRange.HasValue)
            {
                var ex = new IxvotorException(Level.Error, Module.Primitive, "_50025", args: "IRange");
                logger.Error(ex);
                throw ex;
            }
            if (!_Force.HasValue)
            {
                var ex = new IxvotorException(Level.Error, Module.Primitive, "_50025", args: "Force");
                logger.Error(ex);
                throw ex;
            }
            // Still needed because SetPin rejects empty input but may never have been called.
            if (_Pins == null || _Pins.Length == 0)
            {
                var ex = new IxvotorException(Level.Error, Module.Primitive, "_50025", args: "PinNames");
                logger.Error(ex);
                throw ex;
            }
            _dps.Force(_Pins, _Force.Value, _Mode.Value, _IRange.Value, _VRange.Value, _ClampMax, _ClampMin,_StepCount,_StepDelay,_StepValue);
            return this;
        }

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    }
}
