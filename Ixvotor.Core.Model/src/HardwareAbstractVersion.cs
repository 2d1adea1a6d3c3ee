/*
 * Lists the hardware abstract versions as single-bit values of a ulong flags enum and attaches its
 * configuration to each member as string key/value pairs. HardwareAbstractVersionAttribute entries
 * name board and protocol versions, FlowConfigurationAttribute entries give flow settings, and
 * AliasName entries give display names, one of which is marked Default. The keys match property
 * names on IFlowConfiguration, such as DpsVersion, FrequencyDoubling and ACTimingPeriodRange. The
 * members from _8_X through AutoMount carry none of these attributes, and V16 is a second name for
 * V160's bit.
 */
using System;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model
{
    /// <summary>
    /// 硬件抽象版本
    /// </summary>
    [Alias]
    [Flags]
    public enum HardwareAbstractVersion : ulong
    {
        /// <summary>
        /// Bit 0 has the value 1, and each later member shifts one place further, so AutoMount at 1
        /// &lt;&lt; 17 is 131072, well inside the 64 bits of ulong. Because of [Flags], members can
        /// be ORed into a set; for example, V120 | V130 = 5. Every attribute value is a string,
        /// even booleans such as "False" and numbers such as "8". Ranges are written as a bracketed
        /// "[min,max]" pair.
        /// </summary>
        [HardwareAbstractVersionAttribute("PatternVersion", "Origin_TTR")]
        [HardwareAbstractVersionAttribute("DpsVersion", "Dps32")]
        [HardwareAbstractVersionAttribute("PpmuVersion", "Origin")]
        [HardwareAbstractVersionAttribute("RelayVersion", "Origin")]
        [HardwareAbstractVersionAttribute("DCLevelVersion", "V_1_1_1_2")]
        [HardwareAbstractVersionAttribute("MixSignalVersion", "None")]
        [HardwareAbstractVersionAttribute("FrequencyVersion", "V1_1_1_2_1_13")]
        [FlowConfigurationAttribute("CheckFirmwareCompatible", "False")]
        [FlowConfigurationAttribute("SupportFirmwareV1_1_1_2_1_15_2AndLater", "False")]
        [FlowConfigurationAttribute("AC_FMT_MODE", "False")]
        [FlowConfigurationAttribute("FrequencyDoubling", "8")]
        [FlowConfigurationAttribute("ACTimingPeriodRange", "[12.5,16000000]")]/*时序的范围12.5~16000000NS*/
        [FlowConfigurationAttribute("ACTimingStrobeEdgeRange", "[0,4]")]/*时序的选通沿范围0~4NS*/
        [AliasName("FW v1.1.2.1_11_06", Default = true)]
        [AliasName("Origin_TTR")]
        V120 = 1,
        /// <summary>
        /// Differs from V120 only in PatternVersion, DCLevelVersion and its aliases; all its
        /// FlowConfiguration entries are the same.
        /// </summary>
        [HardwareAbstractVersionAttribute("PatternVersion", "Origin_K7_Sync")]
        [HardwareAbstractVersionAttribute("DpsVersion", "Dps32")]
        [HardwareAbstractVersionAttribute("PpmuVersion", "Origin")]
        [HardwareAbstractVersionAttribute("RelayVersion", "Origin")]
        [HardwareAbstractVersionAttribute("DCLevelVersion", "V_1_1_1_3")]
        [HardwareAbstractVersionAttribute("MixSignalVersion", "None")]
        [HardwareAbstractVersionAttribute("FrequencyVersion", "V1_1_1_2_1_13")]
        [FlowConfigurationAttribute("CheckFirmwareCompatible", "False")]
        [FlowConfigurationAttribute("SupportFirmwareV1_1_1_2_1_15_2AndLater", "False")]
        [FlowConfigurationAttribute("AC_FMT_MODE", "False")]
        [FlowConfigurationAttribute("FrequencyDoubling", "8")]
        [FlowConfigurationAttribute("ACTimingPeriodRange", "[12.5,16000000]")]
        [FlowConfigurationAttribute("ACTimingStrobeEdgeRange", "[0,4]")]
        [AliasName("FW v1.1.2.1_13_11", Default = true)]
        [AliasName("K7_Sync")]
        V120Sync = 1 << 1,
        /// <summary>
        /// The first member with SupportFirmwareV1_1_1_2_1_15_2AndLater and AC_FMT_MODE set to
        /// "True". Its FrequencyDoubling is "32" instead of "8", and its period range starts at 10
        /// rather than 12.5. DCLevelVersion and FrequencyVersion also change here.
        /// </summary>
        [HardwareAbstractVersionAttribute("PatternVersion", "K7_Sync_V2")]
        [HardwareAbstractVersionAttribute("DpsVersion", "Dps32")]
        [HardwareAbstractVersionAttribute("PpmuVersion", "Origin")]
        [HardwareAbstractVersionAttribute("RelayVersion", "Origin")]
        [HardwareAbstractVersionAttribute("DCLevelVersion", "V_1_1_1_4")]
        [HardwareAbstractVersionAttribute("MixSignalVersion", "None")]
        [HardwareAbstractVersionAttribute("FrequencyVersion", "V1_1_1_2_1_15")]
        [FlowConfigurationAttribute("CheckFirmwareCompatible", "False")]
        [FlowConfigurationAttribute("SupportFirmwareV1_1_1_2_1_15_2AndLater", "True")]
        [FlowConfigurationAttribute("AC_FMT_MODE", "True")]
        [FlowConfigurationAttribute("FrequencyDoubling", "32")]
        [FlowConfigurationAttribute("ACTimingPeriodRange", "[10,16000000]")]
        [FlowConfigurationAttribute("ACTimingStrobeEdgeRange", "[0,4]")]
        [AliasName("FW v1.1.1.2.1_15_00", Default = true)]
        [AliasName("K7_Sync_V2")]
        V130 = 1 << 2,
        /// <summary>
        /// Unlike the members before it, it lists a VTVersion key and pairs Dps4 with PPMU32. It is
        /// the only attributed member that carries no AliasName at all.
        /// </summary>
        [HardwareAbstractVersionAttribute("PatternVersion", "K7_Sync_V2")]
        [HardwareAbstractVersionAttribute("DpsVersion", "Dps4")]
        [HardwareAbstractVersionAttribute("PpmuVersion", "PPMU32")]
        [HardwareAbstractVersionAttribute("VTVersion", "None")]
        [HardwareAbstractVersionAttribute("RelayVersion", "Origin")]
        [HardwareAbstractVersionAttribute("DCLevelVersion", "V_1_1_1_4")]
        [HardwareAbstractVersionAttribute("MixSignalVersion", "None")]
        [HardwareAbstractVersionAttribute("FrequencyVersion", "V1_1_1_2_1_15")]
        [FlowConfigurationAttribute("CheckFirmwareCompatible", "False")]
        [FlowConfigurationAttribute("SupportFirmwareV1_1_1_2_1_15_2AndLater", "True")]
        [FlowConfigurationAttribute("AC_FMT_MODE", "True")]
        [FlowConfigurationAttribute("FrequencyDoubling", "32")]
        [FlowConfigurationAttribute("ACTimingPeriodRange", "[12.5,16000000]")]
        [FlowConfigurationAttribute("ACTimingStrobeEdgeRange", "[0,4]")]
        Education = 1 << 3,
        /// <summary>
        /// Its HardwareAbstractVersion and FlowConfiguration entries are identical to V150's, so
        /// the two differ only in their aliases and their bit. Here the Default alias is the second
        /// one, and it equals the member name.
        /// </summary>
        [HardwareAbstractVersionAttribute("PatternVersion", "K7_Sync_V2")]
        [HardwareAbstractVersionAttribute("DpsVersion", "Dps64")]
        [HardwareAbstractVersionAttribute("PpmuVersion", "Origin")]
        [HardwareAbstractVersionAttribute("RelayVersion", "Origin")]
        [HardwareAbstractVersionAttribute("DCLevelVersion", "V_1_1_1_4")]
        [HardwareAbstractVersionAttribute("MixSignalVersion", "None")]
        [HardwareAbstractVersionAttribute("FrequencyVersion", "V1_1_1_2_1_15")]
        [FlowConfigurationAttribute("CheckFirmwareCompatible", "False")]
        [FlowConfigurationAttribute("SupportFirmwareV1_1_1_2_1_15_2AndLater", "True")]
        [FlowConfigurationAttribute("AC_FMT_MODE", "True")]
        [FlowConfigurationAttribute("FrequencyDoubling", "32")]
        [FlowConfigurationAttribute("ACTimingPeriodRange", "[12.5,16000000]")]
        [FlowConfigurationAttribute("ACTimingStrobeEdgeRange", "[0,4]")]
        [AliasName("V1.2.1.2.1_11_x")]
        [AliasName("Mars2K_DPS_V2", Default = true)]
        Mars2K_DPS_V2 = 1 << 4,//K7_Sync_V2
        /// <summary>
        /// Uses K7_Sync_V3 with FrequencyVersion V1_1_1_2_1_15_33 and sets FrequencyDoubling back
        /// to "8". Its timing ranges are the widest so far: the period starts at 7.5 and the strobe
        /// edge goes to 8. Its Default alias text also appears on V180, where it is not the
        /// default.
        /// </summary>
        [HardwareAbstractVersionAttribute("PatternVersion", "K7_Sync_V3")]
        [HardwareAbstractVersionAttribute("DpsVersion", "Dps32")]
        [HardwareAbstractVersionAttribute("PpmuVersion", "Origin")]
        [HardwareAbstractVersionAttribute("RelayVersion", "Origin")]
        [HardwareAbstractVersionAttribute("DCLevelVersion", "V_1_1_1_4")]
        [HardwareAbstractVersionAttribute("MixSignalVersion", "None")]
        [HardwareAbstractVersionAttribute("FrequencyVersion", "V1_1_1_2_1_15_33")]
        [FlowConfigurationAttribute("CheckFirmwareCompatible", "False")]
        [FlowConfigurationAttribute("SupportFirmwareV1_1_1_2_1_15_2AndLater", "True")]
        [FlowConfigurationAttribute("AC_FMT_MODE", "True")]
        [FlowConfigurationAttribute("FrequencyDoubling", "8")]
        [FlowConfigurationAttribute("ACTimingPeriodRange", "[7.5,16000000]")]
        [FlowConfigurationAttribute("ACTimingStrobeEdgeRange", "[0,8]")]
        [AliasName("FW v1.1.1.2.1_15_33B", Default = true)]
        [AliasName("K7_Sync_V3")]
        V140 = 1 << 5,
        /// <summary>
        /// Has a single alias, marked Default. Mars2K_DPS_V2 above has exactly the same settings.
        /// </summary>
        [HardwareAbstractVersionAttribute("PatternVersion", "K7_Sync_V2")]
        [HardwareAbstractVersionAttribute("DpsVersion", "Dps64")]
        [HardwareAbstractVersionAttribute("PpmuVersion", "Origin")]
        [HardwareAbstractVersionAttribute("RelayVersion", "Origin")]
        [HardwareAbstractVersionAttribute("DCLevelVersion", "V_1_1_1_4")]
        [HardwareAbstractVersionAttribute("MixSignalVersion", "None")]
        [HardwareAbstractVersionAttribute("FrequencyVersion", "V1_1_1_2_1_15")]
        [FlowConfigurationAttribute("CheckFirmwareCompatible", "False")]
        [FlowConfigurationAttribute("SupportFirmwareV1_1_1_2_1_15_2AndLater", "True")]
        [FlowConfigurationAttribute("AC_FMT_MODE", "True")]
        [FlowConfigurationAttribute("FrequencyDoubling", "32")]
        [FlowConfigurationAttribute("ACTimingPeriodRange", "[12.5,16000000]")]
        [FlowConfigurationAttribute("ACTimingStrobeEdgeRange", "[0,4]")]
        [AliasName("FW v1.2.1.2.1_11_05", Default = true)]
        V150 = 1 << 6,
        /// <summary>
        /// Identical to V130 apart from PpmuVersion PPMU256 and its aliases. V16 below reuses this
        /// value, 128.
        /// </summary>
        [HardwareAbstractVersionAttribute("PatternVersion", "K7_Sync_V2")]
        [HardwareAbstractVersionAttribute("DpsVersion", "Dps32")]
        [HardwareAbstractVersionAttribute("PpmuVersion", "PPMU256")]
        [HardwareAbstractVersionAttribute("RelayVersion", "Origin")]
        [HardwareAbstractVersionAttribute("DCLevelVersion", "V_1_1_1_4")]
        [HardwareAbstractVersionAttribute("MixSignalVersion", "None")]
        [HardwareAbstractVersionAttribute("FrequencyVersion", "V1_1_1_2_1_15")]
        [FlowConfigurationAttribute("CheckFirmwareCompatible", "False")]
        [FlowConfigurationAttribute("SupportFirmwareV1_1_1_2_1_15_2AndLater", "True")]
        [FlowConfigurationAttribute("AC_FMT_MODE", "True")]
        [FlowConfigurationAttribute("FrequencyDoubling", "32")]
        [FlowConfigurationAttribute("ACTimingPeriodRange", "[10,16000000]")]
        [FlowConfigurationAttribute("ACTimingStrobeEdgeRange", "[0,4]")]
        [AliasName("FW v1.3.1.2.1_01_xx", Default = true)]
        [AliasName("PPMU 256")]
        V160 = 1 << 7,
        /// <summary>
        /// The only member whose PpmuVersion and RelayVersion are both "None". It pairs Dps12 with
        /// a VTVersion entry and carries three aliases, the first of which is the Default.
        /// </summary>
        [HardwareAbstractVersionAttribute("PatternVersion", "K7_Sync_V2")]
        [HardwareAbstractVersionAttribute("DpsVersion", "Dps12")]
        [HardwareAbstractVersionAttribute("PpmuVersion", "None")]
        [HardwareAbstractVersionAttribute("RelayVersion", "None")]
        [HardwareAbstractVersionAttribute("VTVersion", "None")]
        [HardwareAbstractVersionAttribute("DCLevelVersion", "V_1_1_1_4")]
        [HardwareAbstractVersionAttribute("MixSignalVersion", "None")]
        [HardwareAbstractVersionAttribute("FrequencyVersion", "V1_1_1_2_1_15")]
        [FlowConfigurationAttribute("CheckFirmwareCompatible", "False")]
        [FlowConfigurationAttribute("SupportFirmwareV1_1_1_2_1_15_2AndLater", "True")]
        [FlowConfigurationAttribute("AC_FMT_MODE", "True")]
        [FlowConfigurationAttribute("FrequencyDoubling", "32")]
        [FlowConfigurationAttribute("ACTimingPeriodRange", "[10,16000000]")]
        [FlowConfigurationAttribute("ACTimingStrobeEdgeRange", "[0,4]")]
        [AliasName("FW v1.0.2.0.2_01_xx", Default = true)]
        [AliasName("Laohua")]
        [AliasName("Burnin")]
        V170 = 1 << 8,
        /// <summary>
        /// Matches V140 except for Dps64 and its aliases. Because both members carry "FW
        /// v1.1.1.2.1_15_33B", a search by that alias text finds two members; only V140 marks it
        /// Default.
        /// </summary>
        [HardwareAbstractVersionAttribute("PatternVersion", "K7_Sync_V3")]
        [HardwareAbstractVersionAttribute("DpsVersion", "Dps64")]
        [HardwareAbstractVersionAttribute("PpmuVersion", "Origin")]
        [HardwareAbstractVersionAttribute("RelayVersion", "Origin")]
        [HardwareAbstractVersionAttribute("DCLevelVersion", "V_1_1_1_4")]
        [HardwareAbstractVersionAttribute("MixSignalVersion", "None")]
        [HardwareAbstractVersionAttribute("FrequencyVersion", "V1_1_1_2_1_15_33")]
        [FlowConfigurationAttribute("CheckFirmwareCompatible", "False")]
        [FlowConfigurationAttribute("SupportFirmwareV1_1_1_2_1_15_2AndLater", "True")]
        [FlowConfigurationAttribute("AC_FMT_MODE", "True")]
        [FlowConfigurationAttribute("FrequencyDoubling", "8")]
        [FlowConfigurationAttribute("ACTimingPeriodRange", "[7.5,16000000]")]
        [FlowConfigurationAttribute("ACTimingStrobeEdgeRange", "[0,8]")]
        [AliasName("FW v1.1.1.2.1_15_33B")]
        [AliasName("Mars2K_100M", Default = true)]
        V180 = 1 << 9,
        /// <summary>
        /// The only member with FrequencyVersion V1_3_1_2_2_05_01 and FrequencyDoubling "4". It
        /// uses the same timing ranges as V140 and V180 but combines them with K7_Sync_V2 and
        /// PPMU256. Its Default is the last of three aliases.
        /// </summary>
        [HardwareAbstractVersionAttribute("PatternVersion", "K7_Sync_V2")]
        [HardwareAbstractVersionAttribute("DpsVersion", "Dps64")]
        [HardwareAbstractVersionAttribute("PpmuVersion", "PPMU256")]
        [HardwareAbstractVersionAttribute("RelayVersion", "Origin")]
        [HardwareAbstractVersionAttribute("DCLevelVersion", "V_1_1_1_4")]
        [HardwareAbstractVersionAttribute("MixSignalVersion", "None")]
        [HardwareAbstractVersionAttribute("FrequencyVersion", "V1_3_1_2_2_05_01")]
        [FlowConfigurationAttribute("CheckFirmwareCompatible", "False")]
        [FlowConfigurationAttribute("SupportFirmwareV1_1_1_2_1_15_2AndLater", "True")]
        [FlowConfigurationAttribute("AC_FMT_MODE", "True")]
        [FlowConfigurationAttribute("FrequencyDoubling", "4")]
        [FlowConfigurationAttribute("ACTimingPeriodRange", "[7.5,16000000]")]
        [FlowConfigurationAttribute("ACTimingStrobeEdgeRange", "[0,8]")]
        [AliasName("V1.3.1.2.2_10_xx")]
        [AliasName("PPMU_PerPin256_100M")]
        [AliasName("PPMU_PerPin256_50M", Default = true)]
        V190 = 1 << 10,
        /// <summary>
        /// From here to AutoMount the members are plain bits, 2048 up to 131072. They carry no
        /// version keys, flow settings or aliases to read.
        /// </summary>
        _8_X = 1 << 11,
        PrimitivesV5 = 1 << 12,
        PGB002 = 1 << 13,
        Ltx = 1 << 14,
        PinElectronicsCard = 1 << 15,
        KTS8 = 1 << 16,
        AutoMount = 1 << 17,
        /// <summary>
        /// A second name for V160's value 128, not a new bit. Because two names share that value,
        /// Enum.GetName and ToString on 128 may return either name. Reflection over the V16 field
        /// finds none of V160's attributes.
        /// </summary>
        V16 = V160
    }

}
