/*
 * Fills the pre-setting fields of a compiled pattern order from the hardware command factory and
 * resolves the free-running clock tap values for a pattern from its AC pages. GetConfig starts the
 * taps at defaults and lets ClkFreeChangeTaps1 overwrite them from any matching page. It then asks
 * the factory for direction, driver-value and CPLD pre-setting bytes and stores them on the order.
 */
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;
using System;
using System.Collections.Generic;
using Ixvotor.Core.Model.ACTiming;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    public class PatternOrderInfoDomainBase
    {
        private IPatternHardware commandFactory;

        public PatternOrderInfoDomainBase(IPatternHardware patternCommandFactory)
        {
            this.commandFactory = patternCommandFactory;
        }

        /// <summary>
        /// firstStr.Dirs must hold at least three entries, since indices 1 and 2 are read. None of
        /// the three factory calls receives the tap values.
        /// </summary>
        protected void GetConfig(string patName, PatternOrderInfoCompile patternOrderInfo, (byte[] InstrsData, byte[] Parameter, byte[][] Dirs) firstStr,
                                             K7Type k7Type, PatternContext patternContext, int cpld)
        {
            // These defaults are kept when no AC page names this pattern.
            ushort ClkFreeChangeTaps = 0x60;
            ushort ClkFreeReturnTaps = 0x09;
            List<ACPageInfo> acPages = patternContext.ACPages;
            // Throws for a matching page whose format mode has no case, so such a page is rejected
            // before any pre-setting is built.
            ClkFreeChangeTaps1(patName, k7Type, acPages, ref ClkFreeChangeTaps, ref ClkFreeReturnTaps);
            byte[] PreSettingDir = this.commandFactory.GetPatternPreSettingDir(firstStr.Dirs[1], k7Type);
            byte[] PreSettingDriverValue = this.commandFactory.GetPatternPreSettingDriverValue(firstStr.Dirs[2], k7Type);
            byte[] PreSettingCPLD = this.commandFactory.GetPatternPreSettingCPLD(cpld, k7Type);
            patternOrderInfo.PreSettingDir = PreSettingDir;
            patternOrderInfo.PreSettingDriverValue = PreSettingDriverValue;
            patternOrderInfo.PreSettingCPLD = PreSettingCPLD;
        }


        /// <summary>
        /// Every page whose PatName equals patName (case-sensitive, ordinal) overwrites both taps,
        /// so the last match wins.
        /// </summary>
        private ushort ClkFreeChangeTaps1(string patName, K7Type k7Type, List<ACPageInfo> acPages,
                                          ref ushort ClkFreeChangeTaps0, ref ushort ClkFreeReturnTaps0)
        {
            for (int i = 0; i < acPages.Count; i++)
            {
                if (acPages[i].PatName.Equals(patName))
                {
                    // For every handled mode, the switch below replaces the page's Change_taps: 0
                    // for Off, RZ and HR, and 1 for RZFull, HRFull and NRZ. Only Return_taps keeps
                    // the page's value.
                    ClkFreeChangeTaps0 = (ushort)acPages[i].Change_taps;
                    ClkFreeReturnTaps0 = (ushort)acPages[i].Return_taps;
                    switch (acPages[i].FmtType)
                    {
                        case FmtMode.OffMode:
                            {
                                ClkFreeChangeTaps0 = 0;
                            }
                            break;
                        case FmtMode.RZMode:
                            {
                                ClkFreeChangeTaps0 = 0;
                            }
                            break;
                        case FmtMode.RZFullMode:
                            {
                                ClkFreeChangeTaps0 = 1;
                            }
                            break;
                        case FmtMode.HRMode:
                            {
                                ClkFreeChangeTaps0 = 0;
                            }
                            break;
                        case FmtMode.HRFullMode:
                            {
                                ClkFreeChangeTaps0 = 1;
                            }
                            break;
                        case FmtMode.NRZMode:
                            {
                                ClkFreeChangeTaps0 = 1;
                            }
                            break;
                        default:
                            {
                                // Any other mode raises error _10036 at warning level, carrying
                                // the pattern name, the K7 type and the mode.
                                throw new IxvotorException(Level.Warn, Module.Pattern, "_10036",
                                                            null, patName, k7Type, acPages[i].FmtType);
                            }
                    }
                }
            }
            // Also returned; this is the same value left in the ref argument.
            return ClkFreeChangeTaps0;
        }
    }
}
