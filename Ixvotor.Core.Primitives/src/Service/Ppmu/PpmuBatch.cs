/*
 * Collects the settings for one PPMU force call in a reusable builder and passes them all to an
 * injected IPPMU at once. Each setter stores one value and returns the same instance, so calls
 * chain in any order, and SetPMU copies a whole PpmuInfo through those setters. Execute checks
 * that mode, voltage range, current range, force and pins are all present, then logs and throws
 * for the first missing one or forwards everything to IPPMU.Force.
 */
using NLog;
using System;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.Enums;
namespace Ixvotor.Core.Primitives.Service.Ppmu
{
    class PpmuBatch : IPPMUBatch
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly IPPMU _ppmu;

        /// <summary>
        /// Mode, ranges and force are nullable so Execute can tell a value that was never set from
        /// a zero or a default enum value.
        /// </summary>
        private PpmuMode? _Mode;
        private VRange? _VRange;
        private PpmuIRange? _IRange;
        private string[] _Pins;
        private Double? _Force;
        /// <summary>
        /// Clamp strings start as "NA", the same text SetPMU uses when a clamp unit is empty, and
        /// they reach the device call unchanged.
        /// </summary>
        public string _ClampMin = "NA";
        public string _ClampMax = "NA";
        /// <summary>
        /// Step settings come from the constructor, may be replaced by the step setters, and are
        /// never checked by Execute.
        /// </summary>
        private double _StepCount;
        private double _StepValue;
        private double _StepDelay;
        public PpmuBatch(IPPMU ppmu, double stepCount, double stepDelay, double stepValue)
        {
            _ppmu = ppmu;
            _StepCount = stepCount;
            _StepValue = stepValue;
            _StepDelay = stepDelay;
        }
        //设置PPMU信息
        public IPPMUBatch SetPMU(PpmuInfo ppmu)
        {
            SetMode(ppmu.Mode);
            SetForce((double)ppmu.Force);
            SetIRange(ppmu.IRange);
            SetVRange(ppmu.VRange);
            SetPin(ppmu.GetSignalNames());
            // A clamp string is the value followed directly by its unit, so a ClampMax of 1.5 with
            // unit "V" gives "1.5V". A null or empty unit gives "NA" whatever the value is.
            string clampHtring = string.IsNullOrEmpty(ppmu.ClampMaxUnit) ? "NA" : $"{ppmu.ClampMax}" + $"{ppmu.ClampMaxUnit}";
            string clampLString = string.IsNullOrEmpty(ppmu.ClampMinUnit) ? "NA" : $"{ppmu.ClampMin}" + $"{ppmu.ClampMinUnit}";
            // SetClamp takes the low clamp first and the high clamp second.
            SetClamp(clampLString, clampHtring);
            return this;
        }
        //设置PPMU模式
        public IPPMUBatch SetMode(PpmuMode mode)
        {
            this._Mode = mode;
            return this;
        }
        /// <summary>
        /// 设置VRange
        /// </summary>
        /// <param name="range">电压档位</param>
        public IPPMUBatch SetVRange(VRange range)
        {
            _VRange = range;
            return this;
        }
        /// <summary>
        /// 设置IRange
        /// </summary>
        /// <param name="range">电流档位</param>
        public IPPMUBatch SetIRange(PpmuIRange range)
        {
            _IRange = range;
            return this;
        }
        /// <summary>
        /// 设置强制值
        /// </summary>
        /// <param name="force">电压值或电流值</param>
        public IPPMUBatch SetForce(double force)
        {
            _Force = force;
            return this;
        }
        public IPPMUBatch SetPin(params string[] pins)
        {
            // Because of params, calling SetPin() with no arguments passes an empty array, which
            // fails here with code "_50025" naming pinNames.
            if (pins == null || pins.Length == 0)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Execute, "_50025", null, "pinNames");
                logger.Error(ex);
                throw ex;
            }
            // Only the array reference is kept, so later changes by the caller to its elements
            // show up in Execute.
            this._Pins = pins;
            return this;
        }
        public IPPMUBatch SetClamp(string clampL, string clampH)
        {
            _ClampMax = clampH;
            _ClampMin = clampL;
            return this;
        }
        /// <summary>
        /// 设置PPMU电平步进计数
        /// </summary>
        public IPPMUBatch SetStepCount(double count)
        {
            _StepCount = count;
            return this;
        }
        /// <summary>
        /// 设置PPMU电平步进值--下一刻的电平
        /// </summary>
        public IPPMUBatch SetStepValue(double value)
        {
            _StepValue = value;
            return this;
        }
        /// <summary>
        /// 设置PPMU阶梯电平之间的时间
        /// </summary>
        public IPPMUBatch SetStepDelay(double delay)
        {
            _StepDelay = delay;
            return this;
        }
        /// <summary>
        /// 出
        /// </summary>
        public IPPMUBatch Execute()
        {
            // The checks run in this order, and only the first missing setting is logged and
            // thrown.
            if (this._Mode == null)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Execute, "_50025", null, "PpmuMode");
                logger.Error(ex);
                throw ex;
            }
            if (this._VRange == null)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Execute, "_50025", null, "VRange");
                logger.Error(ex);
                throw ex;
            }
            if (this._IRange == null)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Execute, "_50025", null, "IRange");
                logger.Error(ex);
                throw ex;
            }
            if (this._Force == null)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Execute, "_50025", null, "Force");
                logger.Error(ex);
                throw ex;
            }
            // Pins are checked again because SetPin may never have been called.
            if (this._Pins == null || _Pins.Length == 0)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Execute, "_50025", null, "PinNames");
                logger.Error(ex);
                throw ex;
            }
            //调用ppmu
            this._ppmu.Force(_Pins, this._Force.Value, this._Mode.Value, _IRange.Value, _VRange.Value, _ClampMax, _ClampMin, _StepCount, _StepDelay, _StepValue);
            // No field is cleared, so the same batch can be executed again or changed through the
            // setters and rerun.
            return this;
        }
    }
}
