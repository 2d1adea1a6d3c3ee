/*
 * Collects AC timing parameters through chainable setters and sends them to the timing service as
 * one setting. Each setter stores its value in a nullable field and returns the same instance, so
 * calls can be chained in any order. Period and strobe edge values are checked against ranges
 * taken from the flow configuration, and pin lists against null or empty. Execute then requires
 * every parameter to be present before it builds one ACTimingSetting and passes it to the injected
 * IACTiming. Values are never cleared, so later Execute calls resend them unless a setter changes
 * them first.
 */
using System;
using NLog;
using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service.AcTiming
{
    /// <summary>
    /// 批量设置参数
    /// </summary>
    internal class ACTimingBatch : IACTimingBatch, IBatch<IACTimingBatch>
    {
        /// <summary>
        /// Shared by all instances; every missing or invalid parameter is logged here before its
        /// IxvotorException is thrown.
        /// </summary>
        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #region Private Fields

        private readonly IACTiming                  _acTiming;
        /// <summary>
        /// Bounds for SetPeriod, captured from the flow configuration when the batch is built.
        /// </summary>
        private readonly RangeDouble                _periodRange;
        /// <summary>
        /// Bounds for SetStrobeEdge, which SetOpen and SetClose also go through.
        /// </summary>
        private readonly RangeDouble                _strobeEdgeRange;

        /// <summary>
        /// Each parameter stays null until its setter is called, so HasValue records whether the
        /// caller supplied it, and Execute refuses to run while any is null.
        /// </summary>
        private Nullable<CompareMode>               _CompareMode;
        private Nullable<double>                    _DriverOn;
        private Nullable<double>                    _Open;
        private Nullable<double>                    _Close;
        private Nullable<double>                    _DriverData;
        private Nullable<double>                    _DriverReturn;
        /// <summary>
        /// Holds the exact array given to SetPin; Execute copies this reference into the setting's
        /// PinName.
        /// </summary>
        private string[]                            _Pins;
        private Nullable<double>                    _Period;
        private Nullable<FmtMode>                   _FmtMode;

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public ACTimingBatch(IACTiming acTiming, IFlowRunnerContext context)
        {
            _acTiming = acTiming;
            _periodRange = context.FlowConfiguration.ACTimingPeriodRange;
            _strobeEdgeRange = context.FlowConfiguration.ACTimingStrobeEdgeRange;
        }

        #region IACTimingBatch Members

        /// <summary>
        /// 设置ACTiming的Period参数
        /// </summary>
        public IACTimingBatch SetPeriod(double value)
        {
            // Out-of-range values throw before the field is written, so an earlier valid period is
            // kept; the message shows the configured range, not the rejected value.
            if (!_periodRange.IsInRange(value))
            {
                throw new global::System.ArgumentOutOfRangeException("value", string.Format("ACTiming period(ns) out of range: {0}", _periodRange));
            }

            _Period = value;
            // Returning the same instance lets calls chain, for example
            // SetPeriod(100).SetFormat(mode).SetPin("A").Execute().
            return this;
        }

        /// <summary>
        /// 设置ACTiming的Format参数
        /// </summary>
        public IACTimingBatch SetFormat(FmtMode value)
        {
            _FmtMode = value;
            return this;
        }

        /// <summary>
        /// 设置ACTiming的Driver的DriverOn参数
        /// </summary>
        public IACTimingBatch SetDriveOn(float value)
        {
            // The float is widened into the double field; unlike period and strobe edge, the
            // driver edges get no range check here.
            _DriverOn = value;
            return this;
        }

        /// <summary>
        /// 设置ACTiming的Driver的DriverData参数
        /// </summary>
        public IACTimingBatch SetDriveData(float value)
        {
            _DriverData = value;
            return this;
        }

        /// <summary>
        /// 设置ACTiming的Driver的DriverReturn参数
        /// </summary>
        public IACTimingBatch SetDriveReturn(float value)
        {
            _DriverReturn = value;
            return this;
        }

        /// <summary>
        /// 设置ACTiming的Comparison的CompareMode参数
        /// </summary>
        public IACTimingBatch SetCompareMode(CompareMode mode)
        {
            _CompareMode = mode;
            return this;
        }

        /// <summary>
        /// 设置ACTiming的Comparison的Open参数
        /// </summary>
        /// <param name="value">Open值，范围在0-100之间，单位：%</param>
        public IACTimingBatch SetOpen(float value)
        {
            // Delegates to SetStrobeEdge, which writes both Open and Close, so SetOpen(10)
            // followed by SetClose(20) leaves both at 20.
            return SetStrobeEdge(value);
        }

        /// <summary>
        /// 设置ACTiming的Comparison的Close参数
        /// </summary>
        /// <param name="value">Close值，范围在0-100之间，单位：%</param>
        public IACTimingBatch SetClose(float value)
        {
            return SetStrobeEdge(value);
        }

        /// <summary>
        /// 设置ACTiming的Comparison的Open and Close参数
        /// </summary>
        /// <param name="value">Open and Close值，范围在0 - 100之间，单位：％</param>
        public IACTimingBatch SetStrobeEdge(float value)
        {
            // The bounds come from the configuration, not from the 0-100 in the parameter doc.
            if (!_strobeEdgeRange.IsInRange(value))
            {
                throw new global::System.ArgumentOutOfRangeException("value", string.Format("ACTiming strobe edge out of range: {0}", _strobeEdgeRange));
            }

            // Open and Close always receive the same value, the last one passed through any of the
            // three strobe setters.
            _Open = value;
            _Close = value;
            return this;
        }

        /// <summary>
        /// 设置当前的Pin
        /// </summary>
        /// <param name="pins">Pin名称</param>
        public IACTimingBatch SetPin(params string[] pins)
        {
            // A call with no arguments gives an empty params array and is rejected here, as is an
            // explicit null.
            if (pins == null || pins.Length == 0)
            {
                IxvotorException excp = new IxvotorException(Level.Error, Module.Primitives, "_50025", null,"PinNames");
                logger.Error(excp);
                throw excp;
            }

            // The array itself is stored, so changes the caller makes to it before Execute show up
            // in the sent setting.
            _Pins = pins;
            return this;
        }

        /// <summary>
        /// 执行当前批设置
        /// </summary>
        public IACTimingBatch Execute()
        {
            // Parameters are checked one by one in this order; only the first missing one is
            // reported, with error code _50025 and its label as the argument.
            if (!_FmtMode.HasValue)
            {
                IxvotorException excp = new IxvotorException(Level.Error, Module.Primitives, "_50025", null, "FmtMode");
                logger.Error(excp);
                throw excp;
            }

            if (!_CompareMode.HasValue)
            {
                IxvotorException excp = new IxvotorException(Level.Error, Module.Primitives, "_50025", null, "CompareMode");
                logger.Error(excp);
                throw excp;
            }

            if (!_Period.HasValue)
            {
                IxvotorException excp = new IxvotorException(Level.Error, Module.Primitives, "_50025", null,"Period");
                logger.Error(excp);
                throw excp;
            }

            if (!_DriverOn.HasValue)
            {
                IxvotorException excp = new IxvotorException(Level.Error, Module.Primitives, "_50025", null, "Driver DriverOn");
                logger.Error(excp);
                throw excp;
            }

            if (!_Open.HasValue)
            {
                IxvotorException excp = new IxvotorException(Level.Error, Module.Primitives, "_50025", null, "Driver Open");
                logger.Error(excp);
                throw excp;
            }

            if (!_Close.HasValue)
            {
                IxvotorException excp = new IxvotorException(Level.Error, Module.Primitives, "_50025", null, "Driver Close");
                logger.Error(excp);
                throw excp;
            }

            if (!_DriverData.HasValue)
            {
                IxvotorException excp = new IxvotorException(Level.Error, Module.Primitives, "_50025", null, "Driver DriverData");
                logger.Error(excp);
                throw excp;
            }

            if (!_DriverReturn.HasValue)
            {
                IxvotorException excp = new IxvotorException(Level.Error, Module.Primitives, "_50025", null,"Driver DriverReturn");
                logger.Error(excp);
                throw excp;
            }

            // Checked again because SetPin may never have been called, leaving _Pins null.
            if (_Pins == null || _Pins.Length == 0)
            {
                IxvotorException excp = new IxvotorException(Level.Error, Module.Primitives, "_50025", null,"PinNames");
                logger.Error(excp);
                throw excp;
            }

            var setting = new ACTimingSetting();
            // Every setting sent by this class carries the class name as its name.
            setting.Name = nameof(ACTimingBatch);
            setting.PinName = _Pins;
            setting.Period = _Period.Value;
            setting.FmtMode = _FmtMode.Value;
            setting.EdgeInfo.CompareMode = _CompareMode.Value;
            setting.EdgeInfo.DriverOn = _DriverOn.Value;
            setting.EdgeInfo.Open = _Open.Value;
            setting.EdgeInfo.Close = _Close.Value;
            setting.EdgeInfo.DriverData = _DriverData.Value;
            setting.EdgeInfo.DriverReturn = _DriverReturn.Value;
            // The timing service always receives a one-element array, so all pins share a single
            // period, format and edge set.
            _acTiming.Execute(new ACTimingSetting[] { setting });
            return this;
        }

        #endregion
    }
}
