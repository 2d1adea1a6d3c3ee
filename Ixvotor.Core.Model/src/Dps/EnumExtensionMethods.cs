/*
 * Classifies DpsMode values for callers. The methods tell whether a mode forces all channels,
 * forces voltage, is FV or is FZ. They also pick which all-channel mode to use for initial values,
 * and decide whether a 1A range needs a gang value. Only IsSetDPSGangValue can fail, and it logs
 * through the class logger before it throws.
 */
using NLog;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Measure;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Core.Model.Dps
{
    public static class EnumExtensionMethods
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 是否是所有通道Force模式
        /// </summary>
        public static bool IsForceAll(this DpsMode dpsMode)
        {
            return dpsMode == DpsMode.FIMV_All || dpsMode == DpsMode.FVMV_All || dpsMode == DpsMode.FVMI_All;
        }

        /// <summary>
        /// 是否是Force电压模式
        /// </summary>
        public static bool IsForceVoltage(this DpsMode dpsMode)
        {
            // Anything other than FIMV and FIMV_All counts as voltage here. So FZMV returns true
            // from this method, while IsFVMode returns false for it.
            return dpsMode == DpsMode.FIMV_All || dpsMode == DpsMode.FIMV ? false : true;
        }

        /// <summary>
        /// DPS模式转为初始化FV所有通道模式FVMI_All,FI转化为FVMV_All
        /// </summary>
        /// <param name="dpsMode"></param>
        /// <returns></returns>
        public static DpsMode GetInitValueAllMode(this DpsMode dpsMode)
        {
            // Example: FVMI gives FVMI_All, while FIMV and FZMV give FVMV_All. A value outside the
            // switch also falls through to FVMV_All.
            switch (dpsMode)
            {
                case DpsMode.FVMI_All:
                case DpsMode.FVMI:
                    return DpsMode.FVMI_All;
                case DpsMode.FVMV_All:
                case DpsMode.FIMV_All:
                case DpsMode.FVMV:
                case DpsMode.FIMV:
                case DpsMode.FZMV:
                    return DpsMode.FVMV_All;
            }
            return DpsMode.FVMV_All;
        }

        public static bool IsFVMode(this DpsMode dpsMode)
        {
            return dpsMode == DpsMode.FVMI_All
                || dpsMode == DpsMode.FVMI
                || dpsMode == DpsMode.FVMV_All
                || dpsMode == DpsMode.FVMV;
        }

        public static bool IsFZMode(this DpsMode dpsMode)
        {
            return dpsMode == DpsMode.FZMV;
        }

        /// <summary>
        /// 是否需要设置DPS的值：FVMI模式并且电流值为1A
        /// </summary>
        public static bool IsSetDPSGangValue(this DpsMode dpsMode, DpsIRange range)
        {
            // Any range other than _1A returns false before the mode is looked at. With _1A, the
            // FIMV modes throw, the FVMI modes return true and the rest return false. A mode not
            // listed in the switch also falls through to false.
            if (range == DpsIRange._1A)
            {
                switch (dpsMode)
                {
                    case DpsMode.FIMV_All:
                    case DpsMode.FIMV:
                        var exception = new IxvotorException(
                            Level.Error, 
                            Module.Dut, 
                            "_30027", 
                            null, 
                            dpsMode, range);
                        // Logging before the throw puts the error in the log even when a caller
                        // catches the exception.
                        logger.Error(exception);
                        throw exception;
                    case DpsMode.FVMI_All:
                    case DpsMode.FVMI:
                        return true;
                    case DpsMode.FVMV_All:
                    case DpsMode.FVMV:
                    case DpsMode.FZMV:
                        return false;
                }
            }
            return false;
        }
    }
}
