/*
 * Describes one DPS setup: a mode, a forced value, current and voltage ranges, clamp limits with
 * their units, and the signal group it drives. The constructor gives each Expressionable a zero
 * value, each unit string an empty value and SignalGroup an empty group, so Signals and
 * GetSignalNames work on a new instance. ForceMode derives the forced quantity from Mode. Clone
 * goes through DataHelper.Copy. CopyFrom and UpdateFrom both run the same field copy, which
 * assigns most fields directly but takes a DataHelper copy of the signal group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;


namespace Ixvotor.Core.Model.Dps
{
    /// <summary>
    /// Dps基本信息
    /// </summary>
    [Storable]
    public sealed class DpsInfo : ICopiable<DpsInfo>,IForceDefinition<DpsMode, DpsIRange>
    {
        /// <summary>
        /// Dps的GUID
        /// </summary>
        public System.Guid Guid { get; set; }

        /// <summary>
        /// Dps的名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Dps的模式
        /// </summary>
        public DpsMode Mode { get; set; }

        /// <summary>
        /// Dps的Mode为FIMV时，此参数为Force某个电流值，Mode为FVMV时，此参数为Force某个电压值
        /// </summary>
        public Expressionable<double> Force { get; set; }

        /// <summary>
        /// Dps的电流Range
        /// </summary>
        public DpsIRange IRange { get; set; }
        /// <summary>
        /// Dps的电压Range
        /// </summary>
        public VRange VRange { get; set; }
        /// <summary>
        /// Dps的单位
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// 此参数已废弃，不在使用
        /// </summary>
        [Obsolete]
        public Expressionable<int> Repeated { get; set; }

        /// <summary>
        /// Dps的ClampMin，当模式为FIMV时，此参数代表Clamp某个电压范围的下限；当模式为FVMV时，此参数代表Clamp某个电流范围的下限
        /// </summary>
        public Expressionable<double> ClampMin { get; set; }

        /// <summary>
        /// Dps的ClampMax，当模式为FIMV时，此参数代表Clamp某个电压范围的上限；当模式为FVMV时，此参数代表Clamp某个电流范围的上限
        /// </summary>
        public Expressionable<double> ClampMax { get; set; }

        /// <summary>
        /// 此参数已废弃，不在使用
        /// </summary>
        [Obsolete]
        public Expressionable<double> Limit { get; set; }

        /// <summary>
        /// Dps的ClampMax的值的单位
        /// </summary>
        public string ClampMaxUnit { get; set; }

        /// <summary>
        /// Dps的ClampMin的值的单位
        /// </summary>
        public string ClampMinUnit { get; set; }

        public DummySignalGroupInfo SignalGroup { get; set; }

        public List<SignalInfo> Signals
        {
            // Builds a new list from the group's pins on every read, so adding to or removing from
            // the returned list leaves the group unchanged. A null SignalGroup throws here.
            get => SignalGroup.AllPins.ToList(); 
        }

        /// <summary>
        /// Example: FVMI_All gives Voltage, FIMV gives Current and FZMV gives Z. A Mode outside the
        /// seven listed values throws instead of falling back to a default.
        /// </summary>
        public ForceMode ForceMode
        {
            get
            {
                switch (Mode)
                {
                    case DpsMode.FIMV:
                    case DpsMode.FIMV_All:
                        return ForceMode.Current;
                    case DpsMode.FVMI:
                    case DpsMode.FVMI_All:
                    case DpsMode.FVMV:
                    case DpsMode.FVMV_All:
                        return ForceMode.Voltage;
                    case DpsMode.FZMV:
                        return ForceMode.Z;
                    default:
                        throw new IxvotorException(Level.Error, Module.IxvotorUnitTest, "_70139", null, $"DPS {Mode.Format()}", Module.Dut);
                }
            }
        }

        /// <summary>
        /// Dps的初始化函数
        /// </summary>
        public DpsInfo()
        {
            // Each new instance gets a fresh Guid. UpdatePayloadFieldsFrom later overwrites it
            // with the source's Guid, so a target updated that way carries the same identity as
            // its source.
            Guid = System.Guid.NewGuid();
            Force = new Expressionable<double>(0d);
            Repeated = new Expressionable<int>(0);
            ClampMin = new Expressionable<double>(0d);
            ClampMax = new Expressionable<double>(0d);
            Limit = new Expressionable<double>(0d);
            Unit = "";
            ClampMaxUnit = "";
            ClampMinUnit = "";
            SignalGroup = new DummySignalGroupInfo();
        }

        /// <summary>
        /// Dps的GetSignalNames
        /// </summary>
        public string[] GetSignalNames()
        {
            // Names come out in the order of the group's AllPins; an empty group yields an empty
            // array.
            return this.Signals.Select(t => t.Name).ToArray();
        }

        /// <summary>
        /// Dps的Clone函数
        /// </summary>
        public DpsInfo Clone()
        {
            return DataHelper.Copy(this);
        }

        /// <summary>
        /// Every field except SignalGroup is assigned straight from source; SignalGroup alone goes
        /// through DataHelper.Copy. Signals is not touched because it is derived from SignalGroup.
        /// A null source throws on the first read.
        /// </summary>
        private void UpdatePayloadFieldsFrom(DpsInfo source)
        {
            Guid = source.Guid;
            Name = source.Name;
            Mode = source.Mode;
            Force = source.Force;
            IRange = source.IRange;
            Repeated = source.Repeated;
            ClampMin = source.ClampMin;
            ClampMax = source.ClampMax;
            ClampMaxUnit = source.ClampMaxUnit;
            ClampMinUnit = source.ClampMinUnit;
            Limit = source.Limit;
            VRange = source.VRange;
            Unit = source.Unit;
            SignalGroup = DataHelper.Copy(source.SignalGroup);
        }

        /// <summary>
        /// Has the same effect as UpdateFrom, since both run UpdatePayloadFieldsFrom with no extra
        /// step.
        /// </summary>
        public void CopyFrom(DpsInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(DpsInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        /// <summary>
        /// Dps的ToString函数
        /// </summary>
        public override string ToString()
        {
            return "DPS: " + Name;
        }
    }
}
