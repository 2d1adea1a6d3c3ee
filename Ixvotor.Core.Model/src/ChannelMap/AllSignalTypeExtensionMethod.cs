/*
 * Classifies AllSignalType values for analog handling: which types count as analog pins, which run
 * in high precision, and which AnalogMode an analog type maps to. The four SRC/CAP types split
 * into an HP pair and an HS pair, while IO and Power fall outside the analog set. Call IsAnalogPin
 * before GetAnalogMode, because GetAnalogMode throws for any type that isn't analog.
 */
using System;
using Ixvotor.Core.Model.MixSignal;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.ChannelMap
{
    public static class AllSignalTypeExtensionMethod
    {
        /// <summary>
        /// Returns true only for SRC_HP and CAP_HP; IO, Power, the HS types and any unlisted value
        /// all give false, so false doesn't mean the type is non-analog.
        /// </summary>
        public static bool IsHighPrecisionMode(this AllSignalType type)
        {
            switch (type)
            {
                case AllSignalType.IO:
                case AllSignalType.Power:
                case AllSignalType.SRC_HS:
                case AllSignalType.CAP_HS:
                    {
                        return false;
                    }
                case AllSignalType.SRC_HP:
                case AllSignalType.CAP_HP:
                    {
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        public static AnalogMode GetAnalogMode(this AllSignalType type)
        {
            switch (type)
            {
                case AllSignalType.CAP_HP:
                case AllSignalType.SRC_HP:
                    {
                        return AnalogMode.HP;
                    }
                case AllSignalType.SRC_HS:
                case AllSignalType.CAP_HS:
                    {
                        return AnalogMode.HS;
                    }
                default:
                    {
                        // Reached by IO, Power and any other non-analog value; the message carries
                        // the enum name, e.g. "GetAnalogMode error type=IO".
                        throw new Exception("GetAnalogMode error type=" + type);
                    }
            }
        }

        public static bool IsAnalogPin(this AllSignalType type)
        {
            switch (type)
            {
                case AllSignalType.SRC_HP:
                case AllSignalType.SRC_HS:
                case AllSignalType.CAP_HP:
                case AllSignalType.CAP_HS:
                    {
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }
    }
}
