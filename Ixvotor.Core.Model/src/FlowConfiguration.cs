/*
 * Keeps a tester flow configuration as typed public properties, each tagged with a private
 * attribute that gives a config name, a default value, a browsable state and major and minor
 * sections. The static constructor scans the class once by reflection and builds a shared,
 * case-insensitive map from config name to property and metadata, converting string defaults where
 * ConvertEx supports the property type. Each instance starts by running Reset, which writes every
 * default through that map. Update and Set change values by name, and Get reads them.
 * GetAllConfigs and GetStorableConfigs turn the values back into text. Names the map lacks are
 * kept in ExtensionConfigMap, and IsEnabled checks an entry's minor section against FlowMode.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Model.VT;
using NLog;

namespace Ixvotor.Core.Model
{
    [DocBrowsable(DocBrowsableState.Never)]
    public sealed class FlowConfiguration : IFlowConfiguration
    {
        /// <summary>
        /// Decides what GetStorableConfigs emits. Always entries are written every time. Never
        /// entries are never written. NotDefaultValue entries are written only when the current
        /// value is not object.Equals to the stored default.
        /// </summary>
        private enum STILBrowsableState
        {
            Always,
            Never,
            NotDefaultValue
        }

        /// <summary>
        /// Metadata for one configuration property, at most one per property. Only properties that
        /// carry it enter the name map, so Reset, Update, Get, Set, GetAllConfigs and
        /// GetStorableConfigs ignore every untagged property, such as Offline or DirectionMaxCount.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
        private sealed class ConfigurationPropertyAttribute : Attribute
        {
            /// <summary>
            /// Key in the shared name map, matched ignoring case. It can differ from the property
            /// name: "EnableSecondPhase" maps to EnableL2FreqCoef, "Resend_Next_Pkt" to
            /// ResendNextPkt, and "HardwareVersion" to HardwareAbstractVersion.
            /// </summary>
            public string ConfigName { get; }

            /// <summary>
            /// Value that Reset assigns through reflection, and the baseline for the
            /// NotDefaultValue test. Attribute arguments must be compile-time constants, so
            /// structured types such as RangeDouble are given here as text and converted by the
            /// static constructor.
            /// </summary>
            public object DefaultValue { get; }

            /// <summary>
            /// Read only by GetStorableConfigs, to decide whether this entry is written out.
            /// </summary>
            public STILBrowsableState BrowsableState { get; }

            /// <summary>
            /// Copied into each FlowConfigurationStorage that GetStorableConfigs builds.
            /// </summary>
            public FlowConfigMajorSection MajorSection { get; } // 所属配置哪个页

            /// <summary>
            /// 可用于萤火和蓝火
            /// </summary>
            public FlowConfigMinorSection MinorSection { get; set; } // 所属配置哪个模式

            /// <summary>
            /// When minorSection is omitted it defaults to Both. The minor section is what
            /// IsEnabled later tests against FlowMode.
            /// </summary>
            public ConfigurationPropertyAttribute(string configName, object defaultValue, STILBrowsableState browsableState, FlowConfigMajorSection majorSection,
                FlowConfigMinorSection minorSection = FlowConfigMinorSection.Both)
            {
                ConfigName     = configName;
                DefaultValue   = defaultValue;
                BrowsableState = browsableState;
                MajorSection   = majorSection;
                MinorSection   = minorSection;
            }
        }

        /// <summary>
        /// Used only by the private Update overload, to log a value that could not be converted or
        /// assigned.
        /// </summary>
        private static readonly Logger Logger;

        /// <summary>
        /// Built once in the static constructor, shared by every instance and only read afterwards.
        /// Because of OrdinalIgnoreCase, Update("hardwareversion", ...) and
        /// Update("HardwareVersion", ...) reach the same property.
        /// </summary>
        private static readonly Dictionary<string, (PropertyInfo propertyInfo, ConfigurationPropertyAttribute configMetaData)> _PropertyByNameDictionary;

        public const int MaxCommunicationCommandLength = 65527; //RFC要求65507, TCP限制 65535 - 8 = 65527

        /// <summary>
        /// FlowMode holds this value, or PRODUCTION_MODE, and IsEnabled compares FlowMode with the
        /// literals 0 and 1. These constants have to keep those values for the two to agree.
        /// </summary>
        internal const int ENGINEER_MODE = 0;

        internal const int PRODUCTION_MODE = 1;

        /// <summary>
        /// Runs once before any instance exists, so every FlowConfiguration shares one map that
        /// already holds converted defaults.
        /// </summary>
        static FlowConfiguration()
        {
            // Assigned first, before the property scan, so the logger is ready once type
            // initialisation completes.
            Logger = LogManager.GetCurrentClassLogger();
            _PropertyByNameDictionary = new Dictionary<string, (PropertyInfo, ConfigurationPropertyAttribute)>(StringComparer.OrdinalIgnoreCase);
            // Only public instance properties are scanned. Reflection does not promise an order,
            // so the order in which Reset assigns defaults, and the order of the output
            // dictionaries, should not be relied on.
            var propertyInfos = typeof(FlowConfiguration).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var propertyInfo in propertyInfos)
            {
                var config = propertyInfo.GetCustomAttribute<ConfigurationPropertyAttribute>();
                // Properties with no ConfigurationPropertyAttribute, such as Offline, SlotNoRange
                // or BurninDps60MaResistance, are skipped and cannot be reached by name.
                if (config == null) continue;
                // A string default is converted only for property types that ConvertEx reports it
                // supports. Otherwise the attribute is stored unchanged, and Reset later assigns
                // its default as it is.
                if (ConvertEx.IsSupport(propertyInfo.PropertyType))
                {
                    // Only string defaults need converting. Enum, bool, int, ushort, float and
                    // double defaults are already boxed as the property's own type. For example,
                    // "[-8,13]" on DpsForceRange becomes a RangeDouble here.
                    if (config.DefaultValue is string strDefaultValue)
                    {
                        var obj = ConvertEx.ChangeType(strDefaultValue, propertyInfo.PropertyType);
                        // The attribute's properties are get-only, so a new attribute carries the
                        // converted default. The map stores this copy, so Reset and
                        // GetStorableConfigs see the converted object rather than the text.
                        config = new ConfigurationPropertyAttribute(config.ConfigName, obj, config.BrowsableState, config.MajorSection, config.MinorSection);
                    }
                }
                // Add throws when two properties share a config name, even when the names differ
                // only in case. A throw inside a static constructor surfaces as
                // TypeInitializationException, and the whole class becomes unusable.
                _PropertyByNameDictionary.Add(config.ConfigName, (propertyInfo, config));
            }
        }

        #region Ixvotor-Protocol定义的配置属性

        /// <summary>
        /// Backing field, needed because the setter has a side effect.
        /// </summary>
        private HardwareAbstractVersion _HardwareAbstractVersion;

        [ConfigurationProperty("HardwareVersion", HardwareAbstractVersion.V120Sync, STILBrowsableState.Always, FlowConfigMajorSection.Firmware, FlowConfigMinorSection.Both)]
        public HardwareAbstractVersion HardwareAbstractVersion
        {
            get => _HardwareAbstractVersion;
            set
            {
                _HardwareAbstractVersion = value;
                // Runs on every assignment, including the default written by Reset and values
                // written through reflection by Update or Set. The field is stored first, so
                // anything that reads HardwareAbstractVersion during this call sees the new value.
                // During Reset, other properties may still hold their previous values at this
                // point.
                HardwareAbstractVersionHelper.HardwareAbstractVersionChanged(this, value);
            }
        }

        /// <summary>
        /// DirectionMaxCount, and so Direction2048Version, are derived from this value.
        /// </summary>
        [ConfigurationProperty("PatternVersion", PatternVersion.Origin_K7_Sync, STILBrowsableState.Never, FlowConfigMajorSection.Firmware, FlowConfigMinorSection.Both)]
        public PatternVersion PatternVersion { get; set; }

        /// <summary>
        /// Selects the range returned by DpsChannelRange and decides whether
        /// BurninDps60MaResistance returns its stored value or 1.
        /// </summary>
        [ConfigurationProperty("DpsVersion", DpsVersion.Dps32, STILBrowsableState.Never, FlowConfigMajorSection.Firmware, FlowConfigMinorSection.Both)]
        public DpsVersion DpsVersion { get; set; }

        /// <summary>
        /// Selects the range returned by PpmuChannelRange.
        /// </summary>
        [ConfigurationProperty("PpmuVersion", PpmuVersion.Origin, STILBrowsableState.Never, FlowConfigMajorSection.Firmware, FlowConfigMinorSection.Both)]
        public PpmuVersion PpmuVersion { get; set; }

        /// <summary>
        /// Always browsable, so GetStorableConfigs writes it even when it still holds its default.
        /// </summary>
        [ConfigurationProperty("VTVersion", VTVersion.VT88C_A, STILBrowsableState.Always, FlowConfigMajorSection.Firmware, FlowConfigMinorSection.Both)]
        public VTVersion VTVersion { get; set; }

        /// <summary>
        /// Never browsable: GetStorableConfigs skips it even after Update has changed it. The same
        /// applies to every Never entry below.
        /// </summary>
        [ConfigurationProperty("DCLevelVersion", DCLevelVersion.V_1_1_1_3, STILBrowsableState.Never, FlowConfigMajorSection.Firmware, FlowConfigMinorSection.Both)]
        public DCLevelVersion DCLevelVersion { get; set; }

        [ConfigurationProperty("RelayVersion", RelayVersion.Origin, STILBrowsableState.Never, FlowConfigMajorSection.Firmware, FlowConfigMinorSection.Both)]
        public RelayVersion RelayVersion { get; set; }

        [ConfigurationProperty("MixSignalVersion", MixSignalVersion.None, STILBrowsableState.Never, FlowConfigMajorSection.Firmware, FlowConfigMinorSection.Both)]
        public MixSignalVersion MixSignalVersion { get; set; }

        [ConfigurationProperty("FrequencyVersion", FrequencyVersion.V1_1_1_2_1_13, STILBrowsableState.Never, FlowConfigMajorSection.Firmware, FlowConfigMinorSection.Both)]
        public FrequencyVersion FrequencyVersion { get; set; }

        #endregion

        #region Ixvotor-Protocol未定义-64字节可存储的配置属性


    //根据不同的板子,配置Erase的时候,OpOR的脉冲宽度,如果碰到BD7和AC7控制不断电,可以设置MaxEraseCount来走出Erase 盲区
        [ConfigurationProperty("ERASE_OSR_BDF", (ushort)2, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public ushort ERASE_OSR_BDF { get; set; }

        /// <summary>
        /// The ushort defaults in this group are written as (ushort) casts so the boxed default has
        /// the property's exact type. object.Equals on boxed int 2 and boxed ushort 2 returns
        /// false, so without the cast GetStorableConfigs would write the entry even at its default.
        /// </summary>
        [ConfigurationProperty("ERASE_OSR_ACE", (ushort)2, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public ushort ERASE_OSR_ACE { get; set; }

        [ConfigurationProperty("ERASE_DQS_BDF", (ushort)0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public ushort ERASE_DQS_BDF { get; set; }

        [ConfigurationProperty("ERASE_DQS_ACE", (ushort)0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public ushort ERASE_DQS_ACE { get; set; }

        /// <summary>
        /// Declared as int, so a plain integer literal already matches the property type and needs
        /// no cast.
        /// </summary>
        [ConfigurationProperty("DDSBefore", 15, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int DDSBefore { get; set; }

        [ConfigurationProperty("DDSAfter", 160, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int DDSAfter { get; set; }

        [ConfigurationProperty("ERASE_IDELAY_BDF", (ushort)0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public ushort ERASE_IDELAY_BDF { get; set; }

        [ConfigurationProperty("ERASE_IDELAY_ACE", (ushort)0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public ushort ERASE_IDELAY_ACE { get; set; }

        [ConfigurationProperty("ERASE_BITSLIP_BDF", (ushort)0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public ushort ERASE_BITSLIP_BDF { get; set; }

        [ConfigurationProperty("ERASE_BITSLIP_ACE", (ushort)0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public ushort ERASE_BITSLIP_ACE { get; set; }

   
        /// <summary>
        ///  用于控制Erase Blcok的是否需要延时擦除，解决有的板子用的flash ，OPOR 脉冲不够，BD 或者AC通道偶发性样品往返电流过大
        /// </summary>
        [ConfigurationProperty("MaxEraseCount", 150, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int MaxEraseCount { get; set; }

        /// <summary>
        /// Same (ushort) pattern as the erase group: a default of 4 stays unwritten by
        /// GetStorableConfigs until it changes.
        /// </summary>
        [ConfigurationProperty("READID_OSR_BDF", (ushort)4,
                               STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public ushort READID_OSR_BDF { get; set; }

        [ConfigurationProperty("READID_OSR_ACE", (ushort)4,
                               STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public ushort READID_OSR_ACE { get; set; }

        [ConfigurationProperty("READID_DQS_BDF", (ushort)0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public ushort READID_DQS_BDF { get; set; }

        [ConfigurationProperty("READID_DQS_ACE", (ushort)0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public ushort READID_DQS_ACE { get; set; }

        [ConfigurationProperty("READID_IDELAY_BDF", (ushort)25, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public ushort READID_IDELAY_BDF { get; set; }

        [ConfigurationProperty("READID_IDELAY_ACE", (ushort)25, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public ushort READID_IDELAY_ACE { get; set; }

        [ConfigurationProperty("READID_BITSLIP_BDF", (ushort)1, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public ushort READID_BITSLIP_BDF { get; set; }

        [ConfigurationProperty("READID_BITSLIP_ACE", (ushort)1, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public ushort READID_BITSLIP_ACE { get; set; }

        /// <summary>
        /// A bool default is boxed as bool, so the NotDefaultValue test works directly. Setting it
        /// to false causes it to be written as "False".
        /// </summary>
        [ConfigurationProperty("CheckReadId", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public bool CheckReadId { get; set; }

        /// <summary>
        /// Always browsable, so it is written even when true.
        /// </summary>
        [ConfigurationProperty("ActiveTDRDriverOn", true, STILBrowsableState.Always, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public bool ActiveTDRDriverOn { get; set; }

        [ConfigurationProperty("ActiveTDREdge", true, STILBrowsableState.Always, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public bool ActiveTDREdge { get; set; }

        [ConfigurationProperty("TDRPath", "", STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public string TDRPath { get; set; }

        /// <summary>
        /// NotDefaultValue int: written only when it is not 2047.
        /// </summary>
        [ConfigurationProperty("PatternPreSettingPageCount", 2047, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int PatternPreSettingPageCount { get; set; }

        //4路6路卡的通道间IDELAY TAP值相差如果大于15(2NS),
        //那么PatternLoading会失败. 通过这个配置可以让任意卡内通道IDELAY TAP的差超过15(2NS).
        // 值越大,则在Erase和读ID时,用户可能要用IDELAY大范围扫描,否则Erase和读ID会有失败的风险(读ID失败,erase错.)
        [ConfigurationProperty("IDELAYTOTAPE", 15, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int IDELAYTOTAPE { get; set; }

        /// <summary>
        /// The config name differs from the property name, so Update, Get, Set and IsEnabled must
        /// be given "EnableSecondPhase", not "EnableL2FreqCoef".
        /// </summary>
        [ConfigurationProperty("EnableSecondPhase", false, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public bool EnableL2FreqCoef { get; set; }

        /// <summary>
        /// The double default is compared with object.Equals, so the entry counts as changed unless
        /// the stored double matches this literal bit for bit.
        /// </summary>
        [ConfigurationProperty("SingleEdgePeriod", 66.66666666666667, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public double SingleEdgePeriod { get; set; }

        [ConfigurationProperty("TTR_TRIM", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public bool TTR_TRIM { get; set; }

        [ConfigurationProperty("DIGITALCARD_INPUT_DELAY", "16/32", STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern,
                               FlowConfigMinorSection.Both)]
        public string DIGITALCARD_INPUT_DELAY { get; set; }

        [ConfigurationProperty("ONOR_NUMBER", 16, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int ONOR_NUMBER { get; set; }

        /// <summary>
        /// 0x1_0000 is 65536. The defaults of this group agree with one another: 16 sectors × 4096
        /// bytes = 65536 bytes per block, and 16 pages × 256 bytes = 4096 bytes per sector. Nothing
        /// in this class checks that they stay consistent when one of them is changed.
        /// </summary>
        [ConfigurationProperty("PAT_BLOCK_SIZE_BYTES", 0x1_0000, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int PAT_BLOCK_SIZE_BYTES { get; set; }

        [ConfigurationProperty("PAT_SECTOR_SIZE_BYTES", 4096, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int PAT_SECTOR_SIZE_BYTES { get; set; }

        [ConfigurationProperty("PAT_PAGE_SIZE_BYTES", 256, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int PAT_PAGE_SIZE_BYTES { get; set; }

        /// <summary>
        /// With the defaults, these two counts of 16 match the block, sector and page sizes above.
        /// </summary>
        [ConfigurationProperty("PAR_BLOCK_HAVE_SECTOR_COUNT", 16, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int PAR_BLOCK_HAVE_SECTOR_COUNT { get; set; }

        [ConfigurationProperty("PAR_SECTOR_HAVE_PAGE_COUNT", 16, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int PAR_SECTOR_HAVE_PAGE_COUNT { get; set; }

        /// <summary>
        /// With the defaults, 2048 sector lines / 128 page lines = 16, which matches
        /// PAR_SECTOR_HAVE_PAGE_COUNT.
        /// </summary>
        [ConfigurationProperty("PAT_SECTOR_SIZE_LINES", 2048, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int PAT_SECTOR_SIZE_LINES { get; set; }

        [ConfigurationProperty("PAT_PAGE_SIZE_LINES", 128, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int PAT_PAGE_SIZE_LINES { get; set; }

        [ConfigurationProperty("FIRSTPAT_START_SECTOR_ADDR", 0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int FIRSTPAT_START_SECTOR_ADDR { get; set; }

        [ConfigurationProperty("SNOR_SPI_RECVSTR_BYTES", "C2 80 3B C2 ,C2 80 3C C2 ", STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public string SNOR_SPI_RECVSTR_BYTES { get; set; }

        [ConfigurationProperty("IS_PRINT_RAM_INFO", false, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public bool IS_PRINT_RAM_INFO { get; set; }

        [ConfigurationProperty("IS_CHECK_ONOR_ERASE", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public bool IS_CHECK_ONOR_ERASE { get; set; }

        //是否装载RAMATP , 一般BD通道的Flash需要开启,AC通道开启后,有时候偶发性样品Erase往返电流不过,需要再多测试.
        [ConfigurationProperty("IS_CHECK_PATTERN_LOADING", false, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern,
                               FlowConfigMinorSection.Both)]
        public bool IS_CHECK_PATTERN_LOADING { get; set; }

        /// <summary>
        /// From the _MS suffix, 1000 here means one second.
        /// </summary>
        [ConfigurationProperty("DELAY_ERASE_BLOCK_MS", 1000, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int DELAY_ERASE_BLOCK_MS { get; set; }

        [ConfigurationProperty("DELAY_FAST_READ_FF_MS", 10, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int DELAY_FAST_READ_FF_MS { get; set; }

        [ConfigurationProperty("DELAY_LOADING_CHECKBUSY_MS", 1, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int DELAY_LOADING_CHECKBUSY_MS { get; set; }

        [ConfigurationProperty("DELAY_BEFORE_READ_ID_MS", 200, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int DELAY_BEFORE_READ_ID_MS { get; set; }

        [ConfigurationProperty("DELAY_AFTER_LOADING_ONE_PAGE_MS", 1, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int DELAY_AFTER_LOADING_ONE_PAGE_MS { get; set; }

        [ConfigurationProperty("FLOW_CONFIG_FIFO_CHECK_STEP", (ushort)1, STILBrowsableState.NotDefaultValue,
                               FlowConfigMajorSection.Pattern,
                               FlowConfigMinorSection.Both)]
        public ushort FLOW_CONFIG_FIFO_CHECK_STEP { get; set; }

        /// <summary>
        /// 300000 ms is five minutes, far longer than the single-block delay above.
        /// </summary>
        [ConfigurationProperty("DELAY_ERASE_ALL_BLOCK_MS", 300000, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int DELAY_ERASE_ALL_BLOCK_MS { get; set; }

        [ConfigurationProperty("LA_READMEMORY_STEP", 54, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int LA_READMEMORY_STEP { get; set; }

        /// <summary>
        /// Besides being a setting of its own, this feeds StartK7Type: the default 4 yields
        /// (K7Type)8.
        /// </summary>
        [ConfigurationProperty("MAX_K7_COUNT", 4, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int MAX_K7_COUNT { get; set; }

        /// <summary>
        /// Plain int default. Like most entries in this region it is NotDefaultValue, so it is
        /// stored only after it changes.
        /// </summary>
        [ConfigurationProperty("CheckBusyTimeout", 2000, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int CheckBusyTimeout { get; set; }

        #endregion

        #region Ixvotor-OI.Flow定义的配置属性

        /// <summary>
        /// Default 0, so the entry is absent from GetStorableConfigs until set to a non-zero value.
        /// </summary>
        [ConfigurationProperty("CheckCrcDelayTime", 0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int CheckCrcDelayTime { get; set; }


        [ConfigurationProperty("AllSlotMaxLine", 64000000, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int AllSlotMaxLine { get; set; } // 所有Slot Pattern行数应限制在64M内

        /// <summary>
        /// 是否自动编辑caplcm()
        /// </summary>
        [ConfigurationProperty("AutoEditCap", false, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public bool AutoEditCap { get; set; }

        //编译图形, 一般只有超长图形才需要关闭,msc500图形不需要
        [ConfigurationProperty("CompileHighSpeed", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public bool CompileHighSpeed { get; set; }

        /// <summary>
        /// 1_000_000 is one million; the underscores are only digit separators.
        /// </summary>
        [ConfigurationProperty("PatternCompileSkipLinePage", 1_000_000, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int PatternCompileSkipLinePage { get; set; }

        [ConfigurationProperty("AutoExpendRviWhenLessThan4", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public bool AutoExpendRviWhenLessThan4 { get; set; }

        [ConfigurationProperty("AutoExpendRviWhenErrorArea", false, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public bool AutoExpendRviWhenErrorArea { get; set; }

        /// <summary>
        /// 启用PatternCompile行为规范检查
        /// </summary>
        [ConfigurationProperty("PatternCompileValidation", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public bool PatternCompileValidation { get; set; }

        /// <summary>
        /// Never browsable, so a changed count is never written by GetStorableConfigs.
        /// </summary>
        [ConfigurationProperty("CHECK_LOADING_CHECKBUSY_COUNT", 20, STILBrowsableState.Never, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public int CHECK_LOADING_CHECKBUSY_COUNT { get; set; }


        /// <summary>
        /// 是否装载图形后自动清除局部捕捉
        /// </summary>
        [ConfigurationProperty("AUTO_CLEAR_CAP", true, STILBrowsableState.Never, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public bool AUTO_CLEAR_CAP { get; set; }

        

        /// <summary>
        /// 装载RAMPAT之后是否读ATP检查..
        /// </summary>
        [ConfigurationProperty("IS_CHECK_RAMPAT_LOADING", false, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public bool IS_CHECK_RAMPAT_LOADING { get; set; }

        /// <summary>
        /// Always browsable and in the Flow major section, so the path is written every time, even
        /// at its default.
        /// </summary>
        [ConfigurationProperty("IxvotorCodePath", "C:\\Program Files\\Ixvotor\\ATE_Tester\\UserProgram.dll", STILBrowsableState.Always,
                               FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public string IxvotorCodePath { get; set; }


        /// <summary>
        /// 机台偏移文件
        /// </summary>
        [ConfigurationProperty("MeasureOffsetPath", "offset.csv", STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public string MeasureOffsetPath { get; set; }
        /// <summary>
        ///  波形定义文件名，在Wave界面库里所在的文件名. 目前WV support计划暂定5种不同的CLK Driver时序，F2默认,复位
        ///  F3 , F2BOND 可以配置此文件，选用不同的Header  和Tailer
        /// </summary>
        [ConfigurationProperty("WaveDefinitionFileName", "WaveDefinitionTestDemo.txt", STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public string WaveDefinitionFileName { get; set; }


        /// <summary>
        /// Per-bag limit. Its default of 500 is a tenth of MaxFlowCmdCount's default of 5000.
        /// </summary>
        [ConfigurationProperty("MaxFlowBagCmdCount", 500, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public int MaxFlowBagCmdCount { get; set; }

        [ConfigurationProperty("MaxFlowCmdCount", 5000, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public int MaxFlowCmdCount { get; set; }

        /// <summary>
        /// 两次开始Flow之间需要间隔的时间
        /// </summary>
        [ConfigurationProperty("CycleTimeMs", 0, STILBrowsableState.Never, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Eng)]
        public int CycleTimeMs { get; set; }
        
        /// <summary>
        /// Bool default true, so the entry is written only when it is set to false.
        /// </summary>
        [ConfigurationProperty("GCPerLoop", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public bool GCPerLoop { get; set; }

        /// <summary>
        /// Minor section Eng only: IsEnabled("EnableFlowExecutionStats") is true when FlowMode is 0
        /// and false when FlowMode is 1.
        /// </summary>
        [ConfigurationProperty("EnableFlowExecutionStats", false, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Eng)]
        /// <summary>
        /// 启用Flow执行统计
        /// </summary>
        public bool EnableFlowExecutionStats { get; set; }

        /// <summary>
        /// 启用ItemFlow执行统计
        /// </summary>
        [ConfigurationProperty("EnableItemExecStats", false, STILBrowsableState.Never, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Eng)]
        public bool EnableItemExecStats { get; set; }

        /// <summary>
        /// 检查 固件和电脑端SW协议兼容性
        /// </summary>
        [ConfigurationProperty("CheckFirmwareCompatible", true, STILBrowsableState.Never,  FlowConfigMajorSection.Connection, FlowConfigMinorSection.Both)]
        public bool CheckFirmwareCompatible { get; set; }



        /// <summary>
        /// Enum default. Update parses enum text with EnumEx.Parse, and GetStorableConfigs writes
        /// it back with EnumEx.Format.
        /// </summary>
        [ConfigurationProperty("DelayMode", DelayMode.Unreliable, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public DelayMode DelayMode { get; set; }

      
        /// <summary>
        /// Start of the Datalog major section. GetStorableConfigs tags each of these entries with
        /// that section.
        /// </summary>
        [ConfigurationProperty("DATALOG_ENABLED", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Datalog, FlowConfigMinorSection.Both)]
        public bool DATALOG_ENABLED { get; set; }


        /// <summary>
        /// Default 0, so the entry is written only when it is non-zero.
        /// </summary>
        [ConfigurationProperty("DATALOG_BUFFER_SIZE", 0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Datalog, FlowConfigMinorSection.Both)]
        public int DATALOG_BUFFER_SIZE { get; set; }


        [ConfigurationProperty("DATALOG_CSV_ENABLED", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Datalog, FlowConfigMinorSection.Both)]
        public bool DATALOG_CSV_ENABLED { get; set; }


        [ConfigurationProperty("DATALOG_PART_THRESHOLD", 0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Datalog, FlowConfigMinorSection.Both)]
        public int DATALOG_PART_THRESHOLD { get; set; }


        [ConfigurationProperty("DATALOG_ASYNC_WRITER", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Datalog, FlowConfigMinorSection.Both)]
        public bool DATALOG_ASYNC_WRITER { get; set; }


        [ConfigurationProperty("STDF_TSR_ENABLED", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Datalog, FlowConfigMinorSection.Both)]
        public bool STDF_TSR_ENABLED { get; set; }


        [ConfigurationProperty("STDF_MPR_ENABLED", false, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Datalog, FlowConfigMinorSection.Both)]
        public bool STDF_MPR_ENABLED { get; set; }


        /// <summary>
        /// The property is a string, so any text is accepted; this class does no check against a
        /// set of modes.
        /// </summary>
        [ConfigurationProperty("STDF_WRITE_MODE", "Orderly", STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Datalog, FlowConfigMinorSection.Both)]
        public string STDF_WRITE_MODE { get; set; }


        [ConfigurationProperty("STDF_SAVE_SPACE", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Datalog, FlowConfigMinorSection.Both)]
        public bool STDF_SAVE_SPACE { get; set; }


        [ConfigurationProperty("CSV_FTR_PASS_PRINT", "PASS", STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Datalog, FlowConfigMinorSection.Both)]
        public string CSV_FTR_PASS_PRINT { get; set; }


        [ConfigurationProperty("CSV_FTR_FAIL_PRINT", "FAIL", STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Datalog, FlowConfigMinorSection.Both)]
        public string CSV_FTR_FAIL_PRINT { get; set; }


        /// <summary>
        /// Two independent bools. Nothing here stops both from being set at once.
        /// </summary>
        [ConfigurationProperty("RunToEndEnable", false, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public bool RunToEndEnable { get; set; }

        [ConfigurationProperty("StopOnFail", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public bool StopOnFail { get; set; }

        [ConfigurationProperty("EnableSharePin", false, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public bool EnableSharePin { get; set; }

        /// <summary>
        /// Int defaults of 400 for both this and StartVohVolDelay below.
        /// </summary>
        [ConfigurationProperty("StartVihVilDelay", 400, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public int StartVihVilDelay { get; set; }

       
        [ConfigurationProperty("StartVohVolDelay", 400, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public int StartVohVolDelay { get; set; }

        /// <summary>
        /// A double literal 1.0 is needed so the boxed default is a double. A boxed int 1 would not
        /// be object.Equals to the double property value.
        /// </summary>
        [ConfigurationProperty("VihGain", 1.0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public double VihGain { get; set; }


        [ConfigurationProperty("VilGain", 1.0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public double VilGain { get; set; }


        [ConfigurationProperty("VTInitEnable", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public bool VTInitEnable { get; set; }

        /// <summary>
        /// Selects VTResistanceRange: _100K gives 0..100000, and any other mode gives 0..10000.
        /// </summary>
        [ConfigurationProperty("VTResistanceMode", VTResistanceMode._10K, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow,
                               FlowConfigMinorSection.Both)]
        public VTResistanceMode VTResistanceMode { get; set; }

        // VT 88C-A
        [ConfigurationProperty("VTResistanceUnit", 40.0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public double VTResistanceUnit { get; set; }

       
        [ConfigurationProperty("HighVoltageMode", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public bool HighVoltageMode { get; set; }

        [ConfigurationProperty("IsTTRDPSPPMU", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public bool IsTTRDPSPPMU { get; set; }

        [ConfigurationProperty("EnableIROffset", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public bool EnableIROffset { get; set; }

        /// <summary>
        /// The text "[-8,13]" is converted to a RangeDouble once, in the static constructor. Update
        /// converts new text of the same form through ConvertEx.
        /// </summary>
        [ConfigurationProperty("DpsForceRange", "[-8,13]", STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public RangeDouble DpsForceRange { get; set; }


        [ConfigurationProperty("PpmuForceRange", "[-8,13]", STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public RangeDouble PpmuForceRange { get; set; }


        /// <summary>
        /// Converted in the same way from "[0,5]".
        /// </summary>
        [ConfigurationProperty("VTVRange", "[0,5]", STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public RangeDouble VTVRange { get; set; }

        /// <summary>
        /// A Never-browsable range converted from "[10,16000000]".
        /// </summary>
        [ConfigurationProperty("ACTimingPeriodRange", "[10,16000000]", STILBrowsableState.Never, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public RangeDouble ACTimingPeriodRange { get; set; }

        //这个表示在一个DCLevelGroup内，Strobe edge的范围
        [ConfigurationProperty("ACTimingStrobeEdgeRange", "[0,8]", STILBrowsableState.Never, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public RangeDouble ACTimingStrobeEdgeRange { get; set; }


        /// <summary>
        /// Declared as string, so this class never parses the semicolon-separated groups into
        /// ranges.
        /// </summary>
        [ConfigurationProperty("ACTimingSingeEdgeRangeForMiSC", "[16,20,10,30,1];(20,40,13,30,1];(40,80,10,18,0];(80,100,13,18,0]",
                               STILBrowsableState.Never,  FlowConfigMajorSection.Pattern, FlowConfigMinorSection.Both)]
        public string ACTimingSingeEdgeRangeForMiSC { get; set; }

        /// <summary>
        /// This and the clamp ranges below are all Never browsable, and each default text is
        /// converted to RangeDouble in the static constructor.
        /// </summary>
        [ConfigurationProperty("ClampHighVoltageRange", "[-8.70,13.74]", STILBrowsableState.Never,  FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public RangeDouble ClampHighVoltageRange { get; set; }

        [ConfigurationProperty("ClampHighVoltageCurrent5uARange", "[-0.000005625,0.00000562]", STILBrowsableState.Never,  FlowConfigMajorSection.Flow,
                               FlowConfigMinorSection.Both)]
        public RangeDouble ClampHighVoltageCurrent5uARange { get; set; }

        [ConfigurationProperty("ClampHighVoltageCurrent20uARange", "[-0.0000225,0.00002249]", STILBrowsableState.Never,  FlowConfigMajorSection.Flow,
                               FlowConfigMinorSection.Both)]
        public RangeDouble ClampHighVoltageCurrent20uARange { get; set; }

        [ConfigurationProperty("ClampHighVoltageCurrent200uARange", "[-0.000225,0.0002245]", STILBrowsableState.Never,   FlowConfigMajorSection.Flow,
                               FlowConfigMinorSection.Both)]
        public RangeDouble ClampHighVoltageCurrent200uARange { get; set; }

        [ConfigurationProperty("ClampHighVoltageCurrent2mARange", "[-0.00225,0.002245]", STILBrowsableState.Never,   FlowConfigMajorSection.Flow,
                               FlowConfigMinorSection.Both)]
        public RangeDouble ClampHighVoltageCurrent2mARange { get; set; }

        [ConfigurationProperty("ClampHighVoltageCurrent60mARange", "[-0.1125,0.11245]", STILBrowsableState.Never,   FlowConfigMajorSection.Flow,
                               FlowConfigMinorSection.Both)]
        public RangeDouble ClampHighVoltageCurrent60mARange { get; set; }

        [ConfigurationProperty("ClampHighVoltageCurrent1ARange", "[-1.115,1.115]", STILBrowsableState.Never,  FlowConfigMajorSection.Flow,
                               FlowConfigMinorSection.Both)]
        public RangeDouble ClampHighVoltageCurrent1ARange { get; set; }

        /// <summary>
        /// The low-voltage clamp range has its own bounds, while its current ranges below repeat
        /// the high-voltage ones.
        /// </summary>
        [ConfigurationProperty("ClampLowVoltageRange", "[-11.2,11.2]", STILBrowsableState.Never,  FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public RangeDouble ClampLowVoltageRange { get; set; }

        [ConfigurationProperty("ClampLowVoltageCurrent5uARange", "[-0.000005625,0.00000562]", STILBrowsableState.Never,  FlowConfigMajorSection.Flow,
                               FlowConfigMinorSection.Both)]
        public RangeDouble ClampLowVoltageCurrent5uARange { get; set; }

        [ConfigurationProperty("ClampLowVoltageCurrent20uARange", "[-0.0000225,0.00002249]", STILBrowsableState.Never,   FlowConfigMajorSection.Flow,
                               FlowConfigMinorSection.Both)]
        public RangeDouble ClampLowVoltageCurrent20uARange { get; set; }

        [ConfigurationProperty("ClampLowVoltageCurrent200uARange", "[-0.000225,0.0002245]", STILBrowsableState.Never,  FlowConfigMajorSection.Flow,
                               FlowConfigMinorSection.Both)]
        public RangeDouble ClampLowVoltageCurrent200uARange { get; set; }

        [ConfigurationProperty("ClampLowVoltageCurrent2mARange", "[-0.00225,0.002245]", STILBrowsableState.Never,   FlowConfigMajorSection.Flow,
                               FlowConfigMinorSection.Both)]
        public RangeDouble ClampLowVoltageCurrent2mARange { get; set; }

        [ConfigurationProperty("ClampLowVoltageCurrent60mARange", "[-0.1125,0.11245]", STILBrowsableState.Never,   FlowConfigMajorSection.Flow,
                               FlowConfigMinorSection.Both)]
        public RangeDouble ClampLowVoltageCurrent60mARange { get; set; }

        [ConfigurationProperty("ClampLowVoltageCurrent1ARange", "[-1.115,1.115]", STILBrowsableState.Never,   FlowConfigMajorSection.Flow,
                               FlowConfigMinorSection.Both)]
        public RangeDouble ClampLowVoltageCurrent1ARange { get; set; }

        [ConfigurationProperty("SlotResourceMultiples", false, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public bool SlotResourceMultiples { get; set; }

        /// <summary>
        /// Int default of 60. The unit comes only from the name; nothing here converts it.
        /// </summary>
        [ConfigurationProperty("SlotSyncTimeoutMinutes", 60, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public int SlotSyncTimeoutMinutes { get; set; }

        [ConfigurationProperty("AC_FMT_MODE", false, STILBrowsableState.Never, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public bool AC_FMT_MODE { get; set; }


        /// <summary>
        /// Never browsable, so GetStorableConfigs does not write it.
        /// </summary>
        [ConfigurationProperty("SupportFirmwareV1_1_1_2_1_15_2AndLater", false, STILBrowsableState.Never,  FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public bool SupportFirmwareV1_1_1_2_1_15_2AndLater { get; set; }

        [ConfigurationProperty("MaxTTRDCLevelGroup", 7, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public int MaxTTRDCLevelGroup { get; set; }

        /// <summary>
        /// This and StartFlowTimeoutGain below are doubles with a 1.0 literal default, for the same
        /// Equals reason as VihGain.
        /// </summary>
        [ConfigurationProperty("CheckBusyTimeGain", 1.0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public double CheckBusyTimeGain { get; set; }

        [ConfigurationProperty("StartFlowTimeoutGain", 1.0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public double StartFlowTimeoutGain { get; set; }

        /// <summary>
        /// Never browsable, with an int default of 8.
        /// </summary>
        [ConfigurationProperty("FrequencyDoubling", 8, STILBrowsableState.Never, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public int FrequencyDoubling { get; set; }


        /// <summary>
        /// The config name lacks the Us suffix the property has, so it is addressed as
        /// "DPSForceSwicthRelayDelay".
        /// </summary>
        [ConfigurationProperty("DPSForceSwicthRelayDelay", 3000, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public int DPSForceSwicthRelayDelayUs { get; set; }

        [ConfigurationProperty("DPSGangFZMV5uADelayUs", 0, STILBrowsableState.NotDefaultValue,   FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public int DPSGangFZMV5uADelayUs { get; set; }
        
        [ConfigurationProperty("RestoreFlowStatus", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public bool RestoreFlowStatus { get; set; }

        [ConfigurationProperty("EnableRelayTTR", false, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public bool EnableRelayTTR { get; set; }

        [ConfigurationProperty("WindowSize", 7, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public int WindowSize { get; set; }

        /// <summary>
        /// The default is written as 7f so it is boxed as float, matching the property. That keeps
        /// the NotDefaultValue comparison true while the value is unchanged.
        /// </summary>
        [ConfigurationProperty("Stringency", 7f, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public float Stringency { get; set; }

        [ConfigurationProperty("AddDCLevelCombinedCmd", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public bool AddDCLevelCombinedCmd { get; set; }

        [ConfigurationProperty("RelocationInitMode", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public bool RelocationInitMode { get; set; }

        /// <summary>
        /// In the Connection major section, like the socket settings further down.
        /// </summary>
        [ConfigurationProperty("ReinitializationOnConnection", false,STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Connection, FlowConfigMinorSection.Both)]
        public bool ReinitializationOnConnection { get; set; }

        [ConfigurationProperty("ReadInitValueDelay", 100, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Connection, FlowConfigMinorSection.Both)]
        public int ReadInitValueDelay { get; set; }


        [ConfigurationProperty("LevelShiftVIHBorderValue", 3.6, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public double LevelShiftVIHBorderValue { get; set; }

        [ConfigurationProperty("IsLoadOffsetFileFromArm", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Connection, FlowConfigMinorSection.Both)]
        public bool IsLoadOffsetFileFromArm { get; set; }

        [ConfigurationProperty("FVMIDelayUs", 0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public int FVMIDelayUs { get; set; }

        [ConfigurationProperty("FVMIAvgTimes", 0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public int FVMIAvgTimes { get; set; }

        [ConfigurationProperty("FVMIAvgDelayUs", 0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public int FVMIAvgDelayUs { get; set; }

        /// <summary>
        /// Kept as a string. No check against known log levels is done here.
        /// </summary>
        [ConfigurationProperty("WaitHandlerLogLevel", "Debug", STILBrowsableState.Never, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public string WaitHandlerLogLevel { get; set; }
    

        /// <summary>
        /// Offline reads and writes this same property.
        /// </summary>
        [ConfigurationProperty("SocketProtocol",  CommunicateWorkMode.Tcp, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Connection,
                               FlowConfigMinorSection.Both)]
        public CommunicateWorkMode SocketProtocol { get; set; }

        [ConfigurationProperty("CrcErrorResendCount", 0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Connection, FlowConfigMinorSection.Both)]
        public int CrcErrorResendCount { get; set; }

        
        [ConfigurationProperty("TimeoutRetransmissionRetry", 5, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Connection,
                               FlowConfigMinorSection.Both)]
        public int TimeoutRetransmissionRetry { get; set; }

       
        [ConfigurationProperty("TimeoutReconnect", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Connection, FlowConfigMinorSection.Both)]
        public bool TimeoutReconnect { get; set; }


        [ConfigurationProperty("TimeoutReconnectDelay", 500, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Connection,
                               FlowConfigMinorSection.Both)]
        public int TimeoutReconnectDelay { get; set; }

       
        /// <summary>
        /// The config name "Resend_Next_Pkt" differs from the property name ResendNextPkt.
        /// </summary>
        [ConfigurationProperty("Resend_Next_Pkt", false, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Connection, FlowConfigMinorSection.Both)]
        public bool ResendNextPkt { get; set; }

        [ConfigurationProperty("UDPCrcCheck", true, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Connection, FlowConfigMinorSection.Both)]
        public bool UDPCrcCheck { get; set; }


        [ConfigurationProperty("LocalIp", "0.0.0.0", STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Connection,
                               FlowConfigMinorSection.Both)]
        public string LocalIp { get; set; }

        /// <summary>
        /// Int default 0, so the entry is stored only when it is set to a non-zero value.
        /// </summary>
        [ConfigurationProperty("LocalPort", 0, STILBrowsableState.NotDefaultValue, FlowConfigMajorSection.Connection, FlowConfigMinorSection.Both)]
        public int LocalPort { get; set; }

        #endregion

        #region 辅助方法属性

        /// <summary>
        /// Carries no configuration attribute, so it cannot be reached by name. It exists only as a
        /// view of SocketProtocol.
        /// </summary>
        public bool Offline
        {
            get => SocketProtocol == CommunicateWorkMode.Offline;
            // Setting false always selects Tcp, even if SocketProtocol held a different
            // non-offline mode before.
            set => SocketProtocol = value ? CommunicateWorkMode.Offline : CommunicateWorkMode.Tcp;
        }

        /// <summary>
        /// Pattern存储支持最大的向量行数
        /// </summary>
        public int DirectionMaxCount
        {
            get
            {
                // Relies on the numeric order of PatternVersion members: any version at or above
                // Level16_K7_sync gets 2048 rows, and every earlier one gets 256.
                if (PatternVersion >= PatternVersion.Level16_K7_sync)
                {
                    return 2048;
                }
                return 256;
            }
        }

        /// <summary>
        /// VT阻值范围
        /// </summary>
        public RangeDouble VTResistanceRange
        {
            get
            {
                // A new RangeDouble is built on each call, so changing the returned object does
                // not alter this configuration.
                switch (VTResistanceMode)
                {
                    // The default branch covers _10K and any other mode except _100K.
                    default:
                        return new RangeDouble
                        {
                            Min = 0,
                            Max = 10000
                        };
                    case VTResistanceMode._100K:
                        return new RangeDouble
                        {
                            Min = 0,
                            Max = 100000
                        };
                }
            }
        }

        /// <summary>
        /// DPS通道号范围
        /// </summary>
        public RangeInt DpsChannelRange
        {
            get
            {
                // Only the four named DPS versions get narrower ranges. Every other DpsVersion,
                // including ones added later, falls to 1..64.
                switch (DpsVersion)
                {
                    default:
                        return new RangeInt
                        {
                            Min = 1,
                            Max = 64
                        };
                    case DpsVersion.Dps4:
                        return new RangeInt
                        {
                            Min = 1,
                            Max = 4
                        };
                    case DpsVersion.Dps12:
                        return new RangeInt
                        {
                            Min = 1,
                            Max = 12
                        };
                    case DpsVersion.Dps32:
                        return new RangeInt
                        {
                            Min = 1,
                            Max = 32
                        };
                    case DpsVersion.Dps40:
                        return new RangeInt
                        {
                            Min = 1,
                            Max = 40
                        };
                }
            }
        }

        /// <summary>
        /// PPMU通道号范围
        /// </summary>
        public RangeInt PpmuChannelRange
        {
            get
            {
                // PPMU32 and PPMU128 are named explicitly; any other version gets 1..256.
                switch (PpmuVersion)
                {
                    default:
                        return new RangeInt
                        {
                            Min = 1,
                            Max = 256
                        };
                    case PpmuVersion.PPMU32:
                        return new RangeInt
                        {
                            Min = 1,
                            Max = 32
                        };
                    case PpmuVersion.PPMU128:
                        return new RangeInt
                        {
                            Min = 1,
                            Max = 128
                        };
                }
            }
        }

        /// <summary>
        /// Unlike the derived ranges around it, this one is a stored setting. Its default text
        /// "[1,8]" is converted to RangeInt in the static constructor.
        /// </summary>
        [ConfigurationProperty("UTChannelRange", "[1,8]", STILBrowsableState.Never, FlowConfigMajorSection.Flow, FlowConfigMinorSection.Both)]
        public RangeInt UTChannelRange { get; set; }

        public RangeInt SlotNoRange
        {
            get
            {
                // Only Education narrows the range, to a single slot; every other hardware version
                // allows 1..16.
                switch (HardwareAbstractVersion)
                {
                    default:
                        return new RangeInt
                        {
                            Min = 1,
                            Max = 16
                        };
                    case HardwareAbstractVersion.Education:
                        return new RangeInt
                        {
                            Min = 1,
                            Max = 1
                        };
                }
            }
        }

        /// <summary>
        /// True exactly when DirectionMaxCount is 2048, because the only other value it returns is
        /// 256.
        /// </summary>
        public bool Direction2048Version { get { return this.DirectionMaxCount > 256; } }

        /// <summary>
        /// Twice MAX_K7_COUNT cast to K7Type without a range check. The default 4 gives (K7Type)8,
        /// and the cast does not require the result to be a defined member.
        /// </summary>
        public K7Type StartK7Type => (K7Type)(MAX_K7_COUNT * 2);
        
        /// <summary>
        /// Not part of the name map, so Reset does not restore it; only the field initializer sets
        /// 0.4.
        /// </summary>
        private double _BurninDps1AResistance = 0.4;
        public double BurninDps60MaResistance
        {
            get
            {
                // Returns the stored value only for Dps12 and returns 1 for every other
                // DpsVersion. For example, setting 0.5 while DpsVersion is Dps32 still reads 1,
                // until DpsVersion becomes Dps12.
                return this.DpsVersion == DpsVersion.Dps12 ? _BurninDps1AResistance : 1;
            }
            set
            {
                // Stores the value whatever the DpsVersion is, so a value set earlier takes effect
                // once DpsVersion changes to Dps12.
                _BurninDps1AResistance = value;
            }
        }

        /// <summary>
        /// Bit mask of supported hardware versions. Reset fills it with every defined flag,
        /// UpdateSupportHardwareAbstractVersion replaces it, and IsSupport and
        /// SupportHardwareAbstractVersions read it.
        /// </summary>
        private HardwareAbstractVersion _SupportHardwareAbstractVersion;

        public List<HardwareAbstractVersion> SupportHardwareAbstractVersions
        {
            get
            {
                // A fresh list on each call, so callers can modify it without changing the mask.
                var size = new List<HardwareAbstractVersion>();
                // A member is listed when all of its bits are in the mask. With a mask of A|B,
                // both A and B are listed, and so is any member whose value equals A|B.
                foreach (var hardwarever in EnumEx.GetAll<HardwareAbstractVersion>())
                    if ((hardwarever & _SupportHardwareAbstractVersion) == hardwarever)
                        size.Add(hardwarever);
                return size;
            }
        }

        #endregion


        /// <summary>
        /// 其他流程配置
        /// </summary>
        internal Dictionary<string, FlowConfigurationStorage> ExtensionConfigMap { get; } = new Dictionary<string, FlowConfigurationStorage>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 程序运行的不同模式：萤火、蓝火
        /// 默认：ENGINEER_MODE = 0，PRODUCTION_MODE = 1
        /// </summary>
        internal int FlowMode { get; }

        /// <summary>
        /// Reset runs here, so every mapped property holds its default as soon as the object
        /// exists.
        /// </summary>
        internal FlowConfiguration(int flowMode = 0)
        {
            // Assigned before Reset, and get-only, so the mode that IsEnabled tests stays fixed
            // for the object's lifetime.
            FlowMode = flowMode;
            Reset();
        }

        /// <summary>
        /// Clears extension entries first, then restores the full support mask, then writes all
        /// defaults. The defaults include HardwareAbstractVersion, whose setter calls the helper.
        /// </summary>
        internal void Reset()
        {
            ExtensionConfigMap.Clear();
            ResetSupportHardwareAbstractVersion();
            ResetConfigurationProperties();
        }

        private void ResetSupportHardwareAbstractVersion()
        {
            // Starts from zero because the loop only adds bits with |=.
            _SupportHardwareAbstractVersion = 0;
            foreach (var version in EnumEx.GetAll<HardwareAbstractVersion>())
            {
                // ORs in every defined member. For members 1, 2 and 4 the mask becomes 7, and
                // IsSupport then returns true for each of them.
                _SupportHardwareAbstractVersion |= version;
            }
        }
        
        private void ResetConfigurationProperties()
        {
            foreach (var param in _PropertyByNameDictionary.Values)
            {
                // Assigns each stored default through reflection. These are the converted objects
                // from the static constructor, not the attribute text. An exception from a setter
                // here would leave the constructor.
                param.propertyInfo.SetValue(this, param.configMetaData.DefaultValue);
            }
        }

        internal void UpdateSupportHardwareAbstractVersion(ulong supportVersion)
        {
            // supportVersion is unsigned, so this test is true only for 0. A zero mask is treated
            // as "support everything", not as "support nothing".
            if (supportVersion <= 0)
            {
                this.ResetSupportHardwareAbstractVersion();
                return;
            }
            // Any non-zero value replaces the whole mask, with no merge. For example, 6 leaves
            // only bits 2 and 4 supported.
            if (supportVersion != (ulong)_SupportHardwareAbstractVersion)
                _SupportHardwareAbstractVersion = (HardwareAbstractVersion)supportVersion;
        }


        internal bool IsHardwareAbstractVersionSupport()
        {
            // Checks the currently configured HardwareAbstractVersion against the support mask.
            return IsSupport(HardwareAbstractVersion);
        }

        internal bool IsSupport(HardwareAbstractVersion version)
        {
            // True only when every bit of version is in the mask, so a version value of 0 always
            // counts as supported.
            return (_SupportHardwareAbstractVersion & version) == version;
        }


        /// <summary>
        /// Known names are converted and assigned. Unknown names become extension entries and
        /// always return true, replacing any earlier entry of the same name. A null name throws
        /// from Dictionary.TryGetValue.
        /// </summary>
        public bool Update(string name, string value)
        {
            bool isOk = false;
            if (_PropertyByNameDictionary.TryGetValue(name, out var tuple))
            {
                isOk = Update(tuple.propertyInfo, value);
            }
            else
            {
                // The minor section is byte.MaxValue cast to the enum, so every bit in the low
                // byte is set. In IsEnabled that passes both the Eng and OI tests, as long as
                // those flags lie in that byte.
                ExtensionConfigMap[name] = new FlowConfigurationStorage(name, value, FlowConfigMajorSection.Extension, (FlowConfigMinorSection)byte.MaxValue);
                isOk = true;
            }
            return isOk;
        }


        /// <summary>
        /// Picks a parser by property type: enums through EnumEx.Parse, ConvertEx-supported types
        /// through ConvertEx.ChangeType, and everything else through Convert.ChangeType.
        /// </summary>
        private bool Update(PropertyInfo propertyInfo, string value)
        {
            try
            {
                object val;
                if (propertyInfo.PropertyType.IsEnum)
                {
                    val = EnumEx.Parse(propertyInfo.PropertyType, value, true);
                }
                else if (ConvertEx.IsSupport(propertyInfo.PropertyType))
                {
                    val = ConvertEx.ChangeType(value, propertyInfo.PropertyType);
                }
                else
                {
                    val = Convert.ChangeType(value, propertyInfo.PropertyType);
                }
                // Reached only if conversion succeeded, so a failed parse leaves the previous
                // value in place.
                propertyInfo.SetValue(this, val);
                return true;
            }
            catch (Exception e)
            {
                // Any exception is logged with the property and the raw text and reported as
                // false. That includes errors from conversion, from SetValue, and from a setter's
                // side effect such as the HardwareAbstractVersion helper.
                Logger.Warn(e, "Update configuration failed. " +
                               "Property Name: [" + propertyInfo.Name + "], " +
                               "Value: " + value);
            }
            return false;
        }

        /// <summary>
        /// Returns the boxed property value for a mapped name, the FlowConfigurationStorage object
        /// itself for an extension name, and null when neither holds the name. Callers must handle
        /// all three.
        /// </summary>
        internal object Get(string name)
        {
            if (_PropertyByNameDictionary.TryGetValue(name, out var propertyMeta))
            {
                return propertyMeta.propertyInfo.GetValue(this);
            }

            if (ExtensionConfigMap.TryGetValue(name, out var storage))
            {
                return storage;
            }
            return null;
        }

        /// <summary>
        /// Unlike Update, this does no text conversion: value must already be of the property's
        /// type, or reflection rejects it.
        /// </summary>
        internal void Set(string name, object value)
        {
            if (_PropertyByNameDictionary.TryGetValue(name, out var propertyMeta))
            {
                propertyMeta.propertyInfo.SetValue(this, value);
            }
            else
            {
                // Unknown names throw instead of being added to ExtensionConfigMap as Update would
                // do.
                throw new NotSupportedException(name);
            }

        }


        /// <summary>
        /// Lists every mapped property whatever its browsable state, and leaves out extension
        /// entries. Every mapped property must be non-null here, because non-enum values are turned
        /// into text with ToString.
        /// </summary>
        public Dictionary<string, string> GetAllConfigs()
        {
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var pair in _PropertyByNameDictionary)
            {
                var key = pair.Key;
                var val = pair.Value.propertyInfo.GetValue(this);
                string valueStr;
                if (pair.Value.propertyInfo.PropertyType.IsEnum)
                {
                    // Enums are formatted through EnumEx, so the text uses the same form Update
                    // parses back.
                    valueStr = EnumEx.Format(pair.Value.propertyInfo.PropertyType, val);
                }
                else
                {
                    valueStr = val.ToString();
                }
                dict.Add(key, valueStr);
            }

            return dict;
        }

        /// <summary>
        /// Builds what is to be saved. It takes mapped entries that pass the browsable test, then
        /// adds every extension entry.
        /// </summary>
        internal Dictionary<string, FlowConfigurationStorage> GetStorableConfigs()
        {
            var dict = new Dictionary<string, FlowConfigurationStorage>(StringComparer.OrdinalIgnoreCase);

            foreach (var pair in _PropertyByNameDictionary)
            {
                var metadata = pair.Value.configMetaData;
                var state = metadata.BrowsableState;
                var value = pair.Value.propertyInfo.GetValue(this);
                // && binds tighter than ||, so an entry is skipped when it is Never, or when it is
                // NotDefaultValue and still equal to its default. For example, ERASE_OSR_BDF at 2
                // is skipped, while at 3 it is stored as "3" with Pattern and Both.
                if (state == STILBrowsableState.Never || state == STILBrowsableState.NotDefaultValue && Equals(value, metadata.DefaultValue))
                {
                    continue;
                }

                string valueStr;
                if (pair.Value.propertyInfo.PropertyType.IsEnum)
                {
                    valueStr = EnumEx.Format(pair.Value.propertyInfo.PropertyType, value);
                }
                else
                {
                    // Non-enum values use ToString, so a null value in a browsable property would
                    // throw here.
                    valueStr = value.ToString();
                }

                var key = pair.Key;
                var storage = new FlowConfigurationStorage(key, valueStr, metadata.MajorSection, metadata.MinorSection);
                dict[key] = storage;
            }

            // Update adds extension entries only for names the map lacks, ignoring case in both
            // places, so these keys do not replace the mapped entries added above.
            foreach (var kv in ExtensionConfigMap)
            {
                dict[kv.Key] = kv.Value;
            }
            return dict;
        }

        /// <summary>
        /// Looks up the minor section first in the attribute map, then among extension entries, and
        /// falls back to Both for names found in neither.
        /// </summary>
        private FlowConfigMinorSection GetMinorSection(string config)
        {
            if (_PropertyByNameDictionary.TryGetValue(config, out var propertyMeta))
            {
                return propertyMeta.configMetaData.MinorSection;
            }
            if (ExtensionConfigMap.TryGetValue(config, out var storage))
            {
                return storage.MinorSection;
            }
            return FlowConfigMinorSection.Both;
        }
        
        public bool IsEnabled(string config)
        {
            var minorSection = GetMinorSection(config);
            // Mode 0 requires the Eng flag and mode 1 requires the OI flag. Any other FlowMode
            // never passes, so IsEnabled returns false for every name in that case.
            if ((minorSection & FlowConfigMinorSection.Eng) == FlowConfigMinorSection.Eng && FlowMode == 0
                || (minorSection & FlowConfigMinorSection.OI) == FlowConfigMinorSection.OI && FlowMode == 1)
            {
                return true;
            }
            return false;
        }
    }

}
