/*
 * Describes one PPMU test setup: mode, force value, current and voltage ranges, clamp limits with
 * their units, and the signal group it applies to. The force mode is not stored but derived from
 * Mode on each read, and the two extension methods sort clamp modes by side and by kind. Signals
 * and GetSignalNames read through SignalGroup, which the constructor sets to a new group. Clone
 * goes through DataHelper.Copy, while CopyFrom and UpdateFrom share one helper that assigns every
 * stored field from the source and passes only SignalGroup through DataHelper.
 */
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvotor.Core.Model.Ppmu
{
    public static class EnumExtensionMethods
    {
        /// <summary>
        /// True only for the two high-side clamp modes; low-side clamps, NotClamp and any other
        /// value give false.
        /// </summary>
        public static bool IsClampHighMode(this PpmuClampMode mode)
        {
            switch (mode)
            {
                case PpmuClampMode.PpmuClampHighCurrent:
                case PpmuClampMode.PpmuClampHighVoltage:
                    return true;
                case PpmuClampMode.PpmuClampLowCurrent:
                case PpmuClampMode.PpmuClampLowVoltage:
                    return false;
                case PpmuClampMode.NotClamp:
                default:
                    return false;
            }
        }
        /// <summary>
        /// True for the high and low voltage clamps; current clamps and every other value give
        /// false.
        /// </summary>
        public static bool IsClampVoltage(this PpmuClampMode mode)
        {
            switch (mode)
            {
                case PpmuClampMode.PpmuClampHighVoltage:
                case PpmuClampMode.PpmuClampLowVoltage:
                    return true;
                default:
                    return false;
            }
        }
    }
    /// <summary>
    /// PpmuInfo
    /// </summary>
    [Storable]
    public sealed class PpmuInfo : ICopiable<PpmuInfo>, IForceDefinition<PpmuMode, PpmuIRange>
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }

        public PpmuMode Mode { get; set; }
        /// <summary>
        /// 其中，为电压时，单位为V；为电流时，单位为mA
        /// </summary>
        public Expressionable<double> Force { get; set; }
        public ForceMode ForceMode
        {
            // Computed on every read from Mode; a mode outside the listed cases throws
            // IxvotorException instead of returning a default.
            get
            {
                switch (this.Mode)
                {
                    //FIMV_all和FIMV，为电流给电压测试，强制电流，测电压，单位为"mA"和"V"
                    case PpmuMode.FIMV_all:
                    case PpmuMode.FIMV:
                        return ForceMode.Current;
                    //FVMI_all,FVMV_all,FVMI,FVMV，为电压模式，单位为'uV'和“uA”
                    case PpmuMode.FVMI_all:
                    case PpmuMode.FVMV_all:
                    case PpmuMode.FVMI:
                    case PpmuMode.FVMV:
                        return ForceMode.Voltage;
                    //FZMV，为FZ模式，测阻抗，单位为“Ohm"
                    case PpmuMode.FZMV:
                        return ForceMode.Z;
                    default:
                        throw new IxvotorException(Level.Error, Module.IO, "_70139",null,$"PPMU {this.Mode}", Module.Relay);
                }
            }
        }
        /// <summary>
        /// 当能够强制电流时，电流Range，当能够强制电压时，为0。
        /// </summary>
        public PpmuIRange IRange { get; set; }
        public Enums.VRange VRange { get; set; }

        /// <summary>
        /// PPMU检测值单位
        /// </summary>
        public string Unit { get; set; }

        public Expressionable<double> ClampMin { get; set; }
        public Expressionable<double> ClampMax { get; set; }

        [Obsolete]
        public Expressionable<double> Limit { get; set; }

        /// <summary>
        /// 钳位值Clamp HighMax单位
        /// </summary>
        public string ClampMaxUnit { get; set; }
        /// <summary>
        /// 钳位值Clamp LowMin单位
        /// </summary>
        public string ClampMinUnit { get; set; }

        /// <summary>
        /// 一个signal, 或者 多个单选signal
        /// </summary>
        /// <coments>DistinctFromSignalGroupedSignal</coments>
        public ChannelMap.DummySignalGroupInfo SignalGroup { get; set; }
        /// <summary>
        /// 获取SignalGroup下的所有Signal
        /// </summary>
        /// <returns></returns>
        /// <displayVisible>false</displayVisible>
        public List<ChannelMap.SignalInfo> Signals
        {
            get
            {
                // Builds a new list from SignalGroup.AllPins on every read, so adding to or
                // removing from the returned list leaves the group as it is; a null SignalGroup
                // throws here.
                return this.SignalGroup.AllPins.ToList();
            }
        }
        public PpmuInfo()
        {
            // Each instance gets a fresh Guid; Name, IRange, VRange and both clamp unit strings
            // keep their defaults, so Name and the unit strings start as null.
            this.Guid = Guid.NewGuid();
            this.Force = new Expressionable<double>(0);
            this.ClampMin = new Expressionable<double> (0);
            this.ClampMax = new Expressionable<double>(0);
            this.Limit = new Expressionable<double>(0);
            this.Unit = string.Empty;
            this.SignalGroup = new ChannelMap.DummySignalGroupInfo();
        }

        /// <summary>
        /// Returns the signal names.
        /// </summary>
        /// <returns></returns>
        public string[] GetSignalNames()
        {
            // Names come back in the order AllPins yields the signals.
            return this.Signals.Select(t => t.Name).ToArray();
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>PpmuInfo.</returns>
        public PpmuInfo Clone()
        {
            return DataHelper.Copy<PpmuInfo>(this);
        }

        private void UpdatePayloadFieldsFrom(PpmuInfo source)
        {
            this.Guid = source.Guid;
            this.Name = source.Name;
            this.Mode = source.Mode;
            this.Force = source.Force;
            this.IRange = source.IRange;
            this.ClampMin = source.ClampMin;
            this.ClampMax = source.ClampMax;
            this.ClampMaxUnit = source.ClampMaxUnit;
            this.ClampMinUnit = source.ClampMinUnit;
            this.Limit = source.Limit;
            this.VRange = source.VRange;
            this.Unit = source.Unit;         
            this.SignalGroup = DataHelper.Copy<ChannelMap.DummySignalGroupInfo>(source.SignalGroup);
        }

        public void CopyFrom(PpmuInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        /// <summary>
        /// Same effect as CopyFrom; both run the one shared helper.
        /// </summary>
        public void UpdateFrom(PpmuInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public override string ToString()
        {
            return "PPMU: " + this.Name;
        }
    }
}
