/*
 * Gathers small mappings over measure, DC level, DPS and PPMU enums. They include membership tests
 * such as IsSupply and IsForceAll, mode conversions for measuring or initialising all channels,
 * clamp mode choice from a mode and a high/low flag, and a fixed resistance per current range.
 * Each method reads only its arguments and keeps no state. Several methods mirror each other
 * across DPS and PPMU, but their defaults and tested cases differ, so check each switch before
 * assuming the same result.
 */
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Model.LoadBoard;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.Measure;

namespace Ixvotor.Core.Model.Enums
{
    [DocBrowsable(DocBrowsableState.Never)]
    public static class EnumExtensionMethods
    {
        /// <summary>
        /// Measure Mode是否是电源电流类型
        /// </summary>
        /// <param name="measureMode"></param>        
        /// <returns></returns>
        public static bool IsSupply(this MeasureMode measureMode)
        {
            // The SMIC variants and the listed force/measure modes return true; every other
            // MeasureMode takes the default and returns false.
            switch (measureMode)
            {
                case MeasureMode.SMIC_2T:
                case MeasureMode.SMIC_3T:
                case MeasureMode.SMIC_Ri:
                case MeasureMode.SMIC_Ii:
                case MeasureMode.SMIC_Vf:
                case MeasureMode.SMIC_If:
                case MeasureMode.FVMI:
                case MeasureMode.FVMI_all:
                case MeasureMode.FVMV_all:
                case MeasureMode.FIMV_all:
                case MeasureMode.FVMV:
                case MeasureMode.FIMV:
                case MeasureMode.FZMV:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        ///DC_level是否是Per_pin模式
        /// </summary>    
        /// <param name="dcLevelMode"></param> 
        /// <returns></returns>
        public static bool IsPerPin(this DCLevelMode dcLevelMode)
        {
            return dcLevelMode == DCLevelMode.Per_Pin;
        }

        /// <summary>
        ///DPS电流模式等级转化成钳位电压模式等级
        /// </summary>    
        /// <param name="dpsMode"></param> 
        /// <param name="isHigh"></param>
        /// <returns></returns>
        public static DpsClampMode ConvertToDpsClampModeEnum(this DpsMode dpsMode, bool isHigh)
        {
            // Only FIMV picks the voltage clamps; FIMV_All, FZMV and every other mode pick the
            // current clamps. Example: FVMI with isHigh true gives DpsClampHighCurrent.
            if (dpsMode == DpsMode.FIMV)
            {
                return isHigh ? Dps.DpsClampMode.DpsClampHighVoltage : Dps.DpsClampMode.DpsClampLowVoltage;
            }
            else
            {
                return isHigh ? Dps.DpsClampMode.DpsClampHighCurrent : Dps.DpsClampMode.DpsClampLowCurrent;
            }
        }

        /// <summary>
        ///PPMU电流模式等级转化成钳位电压模式等级（电压才有）
        /// </summary>    
        /// <param name="ppmuMode"></param>
        /// <param name="isHigh"></param>
        /// <returns></returns>
        public static PpmuClampMode ConvertToPpmuClampMode(this PpmuMode ppmuMode, bool isHigh)
        {
            // As with the DPS version, only FIMV selects voltage clamps; FIMV_all falls to the
            // current clamps like every other mode.
            if (ppmuMode == PpmuMode.FIMV)
            {
                return isHigh ? PpmuClampMode.PpmuClampHighVoltage : PpmuClampMode.PpmuClampLowVoltage;
            }
            else
            {
                return isHigh ? PpmuClampMode.PpmuClampHighCurrent : PpmuClampMode.PpmuClampLowCurrent;
            }
        }
        /// <summary>
        /// 根据FV FI 的模式分别转换为FVMV_all.FVMI_All模式【FV->FVMI_All,FI->FVMV_All】
        /// </summary>
        /// <param name="ppmuMode"></param>
        /// <returns></returns>
        public static PpmuMode GetMeasureVoltageOrCurrentMode(this PpmuMode ppmuMode)
        {
            // Only plain FVMI maps to FVMI_all. FVMI_all itself, and every other mode, maps to
            // FVMV_all, unlike GetInitValueAllMode below, which keeps FVMI_all.
            return ppmuMode == PpmuMode.FVMI ? PpmuMode.FVMI_all : PpmuMode.FVMV_all;
        }
        /// <summary>
        /// Ppmu模式转为初始化FV所有通道模式FVMI_All,FI转化为FVMV_All
        /// </summary>
        /// <param name="ppmuMode"></param>
        /// <returns></returns>
        public static PpmuMode GetInitValueAllMode(this PpmuMode ppmuMode)
        {
            // The FI, voltage-measuring and FZ modes listed here map to FVMV_all. The default
            // branch, which FVMI and FVMI_all reach, maps to FVMI_all.
            switch (ppmuMode)
            {
                case PpmuMode.FIMV_all:
                case PpmuMode.FVMV_all:
                case PpmuMode.FIMV:
                case PpmuMode.FVMV:
                case PpmuMode.FZMV:
                    return PpmuMode.FVMV_all;
                default:
                    return PpmuMode.FVMI_all;
            }
        }

        /// <summary>
        ///DPS模式（FIMV/FVMI）转化为电压电流模式（FIMV_ALL/FVMV_ALL）
        /// </summary>    
        /// <param name="dpsMode"></param>
        /// <returns></returns>
        public static DpsMode GetMeasureVoltageOrCurrentDPSMode(this DpsMode dpsMode)
        {
            // Only plain FVMI is tested, so FVMI_All maps to FVMV_All here. The DPS
            // GetInitValueAllMode maps FVMI_All to FVMI_All instead.
            return dpsMode == DpsMode.FVMI ? DpsMode.FVMI_All : DpsMode.FVMV_All;
        }
        /// <summary>
        /// 通过ppmurange获取纵坐标
        /// </summary>
        /// <param name="ppmuMode"></param>
        /// <returns></returns>
        public static int GetResistanceValue(this PpmuIRange ppmuMode)
        {
            // Example: _2mA gives 500 and _5uA gives 200000. _60mA and any range not listed share
            // the default 10, so a new range silently gets 10 unless a case is added.
            int resistance = 10;
            switch (ppmuMode)
            {
                case PpmuIRange._5uA:
                    resistance = 200000;
                    break;
                case PpmuIRange._20uA:
                    resistance = 50000;
                    break;
                case PpmuIRange._200uA:
                    resistance = 5000;
                    break;
                case PpmuIRange._2mA:
                    resistance = 500;
                    break;
                case PpmuIRange._60mA:
                default:
                    resistance = 10;
                    break;
            }
            return resistance;
        }

        /// <summary>
        /// 通过Dpsrange获取纵坐标
        /// </summary>
        /// <param name="dpsRange"></param>
        /// <param name="_60MaResistance"></param>
        /// <returns></returns>
        public static double GetResistanceValue(this DpsIRange dpsRange, double _60MaResistance)
        {
            // _5uA to _60mA use the same values as the PPMU overload. _1A returns the caller's
            // value unchanged, and a range not listed keeps the starting 1.0.
            var resistance = 1.0;
            switch (dpsRange)
            {
                case DpsIRange._5uA:
                    resistance = 200000;
                    break;
                case DpsIRange._20uA:
                    resistance = 50000;
                    break;
                case DpsIRange._200uA:
                    resistance = 5000;
                    break;
                case DpsIRange._2mA:
                    resistance = 500;
                    break;
                case DpsIRange._60mA:
                    resistance = 10;
                    break;
                case DpsIRange._1A:
                    return _60MaResistance;
                default:
                    break;
            }
            return resistance;
        }
        /// <summary>
        /// FVMI_All,FVMI 是测电流，其他模式是测电压
        /// </summary>
        /// <param name="dpsMode"></param>
        /// <returns></returns>
        public static bool IsMeasureVoltage(this DpsMode dpsMode)
        {
            // Only FVMI and FVMI_All measure current. FZMV and every other mode count as measuring
            // voltage.
            return dpsMode == DpsMode.FVMI_All || dpsMode == DpsMode.FVMI ? false : true;
        }
        /// <summary>
        /// FVMI_all,FVMI 是测电流，其他模式是测电压
        /// </summary>
        /// <param name="ppmuMode"></param>
        /// <returns></returns>
        public static bool IsMeasureVoltage(this PpmuMode ppmuMode)
        {
            // Mirrors the DPS version: only FVMI and FVMI_all return false.
            return ppmuMode == PpmuMode.FVMI_all || ppmuMode == PpmuMode.FVMI ? false : true;
        }
        public static bool IsFZMV(this PpmuMode ppmuMode)
        {
            return ppmuMode == PpmuMode.FZMV;
        }
        /// <summary>
        /// Returns _fi for the two FI modes and _fz for FZMV. Every other mode, including values
        /// not listed, gets an empty string.
        /// </summary>
        public static string GetOffsetForceModeStr(this PpmuMode ppmuMode)
        {
            switch (ppmuMode)
            {
                case PpmuMode.FIMV_all:
                case PpmuMode.FIMV:
                    return "_fi";
                case PpmuMode.FZMV:
                    return "_fz";
                case PpmuMode.FVMI_all:
                case PpmuMode.FVMV_all:
                case PpmuMode.FVMI:
                case PpmuMode.FVMV:
                default:
                    return "";
            }
        }
        public static bool IsFIMV(this PpmuMode ppmuMode)
        {
            return ppmuMode == PpmuMode.FIMV_all || ppmuMode == PpmuMode.FIMV;
        }
        public static bool IsForceVoltage(this PpmuMode ppmuMode)
        {
            // FZMV counts as forcing voltage here, because only the two FI modes return false.
            return ppmuMode == PpmuMode.FIMV_all || ppmuMode == PpmuMode.FIMV ? false : true;
        }
        public static bool IsForceAll(this PpmuMode mode)
        {
            // Only the three _all modes return true; FZMV is never treated as all-channel by this
            // test.
            return mode == PpmuMode.FIMV_all || mode == PpmuMode.FVMV_all || mode == PpmuMode.FVMI_all;
        }
    }
}
