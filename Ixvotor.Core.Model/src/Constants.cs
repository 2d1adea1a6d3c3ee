using System;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model {
    [DocBrowsable(DocBrowsableState.Never)]
    public static class Constants {
        /// <summary> DataLog Test Name Separator </summary>
        /// <remarks> Test name cannot contain SeparatorChar, Please check SeparatorChar in OI 'Extension\Off-Line\DataLog.cs' </remarks>
        public const string DATALOG_TEST_NAME_SEPARATOR = "_";
        /// <summary> SD卡中文件名字长度 </summary>
        public const int MAX_SYS_FILELENTH = 255;

        public const ushort REPEAT_BIT_WIDTH = 28;
        /// <summary>
        /// Largest count that fits in REPEAT_BIT_WIDTH bits: 2^28 - 1 = 268435455.
        /// </summary>
        public const int REPEAT_MAX_COUNT = 0xFFFFFFF; // 2^28-1
        
        public const ushort CPLD_BIT_WIDTH = 8;      
        /// <summary>
        /// Fits CPLD_BIT_WIDTH: 2^8 - 1 = 255.
        /// </summary>
        public const ushort CPLD_MAX_COUNT = 0xFF; //2^8-1

        public const ushort REPEAT_NUMBER_WIDTH = 9;

        /// <summary> 最大物理通道数量 </summary>
        public const int MAX_K7_CHANNEL = 64;

        /// <summary> 最大插卡数量 </summary>
        public const int MAX_SLOT_COUNT = 16;

        public const int MAX_SUPPLY_CHANNEL = 64;
        public const int MAX_PPMU_CMD_CHANNEL = 32; //最大PPMU执行通道数

        // AC time setting pin scype
        public const double Single_Edge = 66.66666666666667;
        /// <summary>
        /// Converts a delay into taps at 15 units per tap; callers depend on this scale.
        /// </summary>
        public const int iDelayToTap = 15;

        #region Clock Frequency
        /// <summary> 10mhz </summary>
        public const double DDS10M = 10000.0;
        /// <summary> 1 / SOPClock_Freq = 16 MHz </summary>
        public const double Period16M = 1000.0 / 16.0;
        /// <summary> 1 / UTILITY_CLOCK_FREQ = 20 MHz </summary>
        public const double Period20M = 1000.0 / 20.0;
        /// <summary> Clock = 4MHz </summary>
        public const double Period4M = 1000.0 / 4.0;
        /// <summary> Utility Clock = 40MHz </summary>
        public const double Period40M = 1000.0 / 40.0;
        /// <summary> Utility Clock = 80MHz </summary>
        public const double Period80M = 1000.0 / 80.0;
        /// <summary> Utility Clock = 100MHz </summary>
        public const double Period100M = 1000.0 / 100.0;
        /// <summary> Utility Clock = 120MHz </summary>
        public const double Period120M = 1000.0 / 120.0;
        /// <summary> Utility Clock = 50MHz </summary>
        public const double Period50M = 1000.0 / 50.0;
        /// <summary> Utility Clock = 90MHz </summary>
        public const double Period90M = 1000.0 / 90.0;
        /// <summary> Utility Clock = 31kHz </summary>
        public const double Period31K = 1000.0 / 0.031;

        #endregion Clock Frequency

        /// <summary> PATTERN INFO 起始地址 </summary>
        public const int Read_ID_ADDR = 0x00D0;
        /// <summary>
        /// Same address as Read_ID_ADDR.
        /// </summary>
        public const int Start_PAGE_ADDR = 0x00D0;

        #region Pattern

        /// <summary>
        /// 16 KiB lines minus 6 reserved lines gives 16378.
        /// </summary>
        public const int MAX_RAM_CYCLE = 1024 * 16 - 6;
        public const int MAX_RAM_LINES = 1024 * 16 - 6;

        /// <summary> Max pattern count 2 bytes </summary>
        public const int MAX_PATTERN_COUNT = 0xFFFF;

        /// <summary> Sector size 4096 bytes </summary>
        public const int PATTERN_SECTOR_SIZE = 0x1000;

        /// <summary> 最大存储pattern的Page Index </summary>
        public const int MAX_PATTERN_PAGECOUNT = 2047;

        /// <summary> 2048 + 2 = 2050 (pattern0, pattern0_Child0, pattern0_Child1, ....」 </summary>
        /// <remarks> 同一个Pattern中，IxvoTor平台有许多称之为“Pattern”的数据，受到各类属性影响的，他们有自己的名字，我们为了用于生成pattern所有行的串
        /// 1. IxvoTor平台定义的“Pattern”
        /// 2. loop "Pattern", including TestcaseSeq and subroutine call
        /// 3. loops "Pattern" with properties of repeat etc.
        /// 4. 随着3中，touch bit 的适用
        /// 5. close/far from prober（柱状图使用）.
        /// </remarks>
        public const string PATTERN_CHILD_IDENTIFY = "_Child_";

        /// <summary>
        /// Marker names for the first and last child patterns; they must not clash with user
        /// pattern names.
        /// </summary>
        public const string PATTERN_CHILD_FIRST = "__FIRST__";
        public const string PATTERN_CHILD_LAST = "__LAST__";
        #endregion Pattern

        /// <summary>
        /// 8192 errors.
        /// </summary>
        public const int MAX_READ_ERROR_COUNT = 1024 * 8;

        public const int START_MEMORY_INDEX_FORM_1 = 1;
        public const int START_K7_INDEX_FROM_0 = 0;

        public const int EDUCATION_K7_COUNT = 1; // Eng暂时规定使用的板卡数量

        /// <summary>
        /// 物理频率 7.5ns
        /// </summary>
        public const double FRC_PERIOD_MIN = 7.5;
        /// <summary>
        /// 物理频率 420ns
        /// </summary>
        public const double FRC_PERIOD_MAX = 420.0;
        /// <summary>
        /// 分频系数
        /// </summary>
        public const double FRC_DIV_COUNT_MIN = 2;
        /// <summary>
        /// 分频系数
        /// </summary>
        public const double FRC_DIV_COUNT_MAX = 126;

        /// <summary> 默认清除Memory的命令延迟10ms </summary>
        public const int CLEAR_ALL_MEMORY_DEFAULT_DELAY = 10;
        /// <summary> TCP接口发送指令最大的长度为65536，减去一个指令最大超过了24000，保险起见设置成37000. </summary>
        public const int TCP_MAX_CMD_LEN = 37 * 1000;

        /// <summary> MEMORY_READID 返回值长度为参考值（物理节点下发实验均确认） </summary>
        public const int RECV_READID_LENGTH = 4;

        /// <summary> MEMORY_READ 返回值长度PRE参考值 </summary>
        public const int RECV_READ_MEMORY_FIRST_LENGTH = 48;

        /// <summary> MEMORY_READ 返回值长度PRE参考值 </summary>
        public const int RECV_RAM_LINE_LENGTH = 32;
    }
}
