namespace Ixvotor.Core.Hardware
{
    /// <summary>
    /// The one table of tester commands. Every command is <c>0x0E opcode fields</c>; every reply is
    /// the bytes given for it here, or empty for a write.
    /// <para>Field types, all big-endian: u8, u16, u32, i32 (two's complement), f64 (IEEE-754
    /// double), b (u8 0/1), en (u8 holding the numeric value of the Model enum), ch (channel list:
    /// u16 n, then n x u16 channel; n = <see cref="ALL_CHANNELS"/> with no channels means every
    /// channel), blk (u16 length, then the bytes).</para>
    /// <para>Codes: an ADC code is u16, one per channel of the instrument, channel 1 first; the
    /// services convert it with the range and the init value of that channel.</para>
    /// <para>Packed bags: commands framed as <c>u16 (length+2), u16 sequence from 1, command</c>
    /// are sent in bags <c>0xFF 0xEE u16 frame-count frames</c> (<see cref="FunctionHandler.GetPackCmdBagsByMaxCmdCount"/>);
    /// the device runs the frames in order and answers the bag with an empty reply.</para>
    /// Opcodes in the region "fixed by the callers" have their layout fixed by the callers in Primitives.
    /// </summary>
    public static class HardwareOpcodes
    {
        /// <summary>First byte of every command.</summary>
        public const byte HEAD = 0x0E;

        /// <summary>Channel count meaning every channel of the instrument.</summary>
        public const int ALL_CHANNELS = 0xFFFF;

        /// <summary>K7 byte meaning every K7.</summary>
        public const byte ALL_K7 = 0xFF;

        /// <summary>Target byte of <see cref="READ_VERSION"/>: the ARM controller.</summary>
        public const byte TARGET_ARM = 0;

        /// <summary>Target byte of <see cref="READ_VERSION"/>, <see cref="READ_TEMPERATURE"/>, <see cref="DAC_CODE_OFFSET"/>: the DPS board.</summary>
        public const byte TARGET_DPS = 1;

        /// <summary>Target byte: the PPMU board.</summary>
        public const byte TARGET_PPMU = 2;

        /// <summary>Target byte: the Molex (VT) board.</summary>
        public const byte TARGET_MOLEX = 3;

        #region system 0x01-0x0A

        /// <summary>0x01 u32 delayUs: the device waits delayUs microseconds before the next command.</summary>
        public const byte FLOW_DELAY = 0x01;

        /// <summary>0x02: resets the slot boards.</summary>
        public const byte SYSTEM_RESET = 0x02;

        /// <summary>0x03 u8 k7 (0..3, or <see cref="ALL_K7"/>): resets the K7 FPGA; stops its pattern.</summary>
        public const byte K7_RESET = 0x03;

        /// <summary>0x04 u8 target: reply is the version as ASCII text.</summary>
        public const byte READ_VERSION = 0x04;

        /// <summary>0x05 u8 target: reply is u16 per sensor, 0.0625 degC per count.</summary>
        public const byte READ_TEMPERATURE = 0x05;

        /// <summary>0x06 u8 target: loads the DAC code offsets of the DPS or PPMU board.</summary>
        public const byte DAC_CODE_OFFSET = 0x06;

        /// <summary>0x07 b highVoltage: DPS voltage mode.</summary>
        public const byte DPS_VOLTAGE_MODE = 0x07;

        /// <summary>0x08 u8 range: level shifter range, 0x01 when VIH is above the border, 0x03 otherwise.</summary>
        public const byte LEVEL_SHIFT = 0x08;

        /// <summary>0x09: VT sources back to their defaults (0 V, relays normal).</summary>
        public const byte VT_INIT = 0x09;

        /// <summary>0x0A: leakage read, reply is an ADC code per PPMU channel.</summary>
        public const byte IO_LEAKAGE_READ = 0x0A;

        #endregion

        #region fixed by the callers

        /// <summary>0x0F u8 sub-code, then the rest of a 14-byte frame (ReadFPGARegValue: a setting command with byte 1 replaced and byte 3 cleared): reads back from FPGA U9 the <see cref="CONFIG_WRITE"/> configuration of that sub-code; reply is that configuration command as written (0x0E 0xE6 sub-code data), empty when none was.</summary>
        public const byte FPGA_READ_U9 = 0x0F;

        /// <summary>0x12 as <see cref="FPGA_READ_U9"/>, from the other FPGA.</summary>
        public const byte FPGA_READ_U10 = 0x12;

        /// <summary>0x1E u32 timeoutMs: waits until the pattern ends; reply 2 bytes, [0] = 1 on timeout, else 0.</summary>
        public const byte CHECK_BUSY = 0x1E;

        /// <summary>0x25 b0 b1 b2 b3: load-board relay bitmap, channel c at byte 3-(c-1)/8 bit 7-(c-1)%8, a set bit = relay enabled.</summary>
        public const byte LOAD_BOARD_RELAY = 0x25;

        /// <summary>0x31 u8 times, u16 intervalUs, b updateAPI (may be absent, then 0): PPMU average read; reply per PPMU channel: u16 mean ADC code, u32 sum of the times codes.</summary>
        public const byte PPMU_READ_AVERAGE = 0x31;

        /// <summary>0x32 u8 times, u16 intervalUs: DPS average read; reply is the mean ADC code per DPS channel.</summary>
        public const byte DPS_READ_AVERAGE = 0x32;

        /// <summary>0x3C: 0x01 trim compare data of vector lines (TrimCompareRegister), 0x02 end of that data.</summary>
        public const byte TRIM = 0x3C;

        /// <summary>0x70: K7 channel map.</summary>
        public const byte K7_MAP = 0x70;

        /// <summary>0x71: ONOR command of K7U1.</summary>
        public const byte ONOR_CMD = 0x71;

        /// <summary>0x94: ready for start trim.</summary>
        public const byte READY_FOR_START_TRIM = 0x94;

        /// <summary>0xE0 0x0A 0x63 0x8E: PMU init after force offsets.</summary>
        public const byte PMU_INIT = 0xE0;

        /// <summary>0xE1 0x0A 0x63 0x8E: DPS init after force offsets.</summary>
        public const byte DPS_INIT = 0xE1;

        /// <summary>0xE4 u8 n, n x (u8 startChannel, u8 count): DPS gang.</summary>
        public const byte DPS_GANG = 0xE4;

        /// <summary>0xE6 u8 sub-code: configuration writes, see the CONFIG_ sub-codes.</summary>
        public const byte CONFIG_WRITE = 0xE6;

        /// <summary>0xE6 0x01 ...: channel VOH/VOL defaults before Fpga_V2.</summary>
        public const byte CONFIG_CHANNEL_LEVEL = 0x01;

        /// <summary>0xE6 0x04 u16 patternIndex: starts the pattern.</summary>
        public const byte CONFIG_START_PATTERN = 0x04;

        /// <summary>0xE6 0x06 u16 count, then per pattern its presetting data and driver data: presetting table.</summary>
        public const byte CONFIG_PRESETTING = 0x06;

        /// <summary>0xE6 0x07 u16 page, u16 count, entries as 0x06: one page of the presetting table.</summary>
        public const byte CONFIG_PRESETTING_PAGE = 0x07;

        /// <summary>0xE6 0x18 0x00 u8 register, u8 k7, 0x00, u8 address, u16 value: K7/FPGA register write.</summary>
        public const byte CONFIG_REGISTER = 0x18;

        /// <summary>Register of <see cref="CONFIG_REGISTER"/>: system clock divider (address 0x00).</summary>
        public const byte REG_SYSTEM_CLOCK = 0xA1;

        /// <summary>Register of <see cref="CONFIG_REGISTER"/>: slave sync phase (address 0x01).</summary>
        public const byte REG_SLV_SYNC_PHASE = 0xA2;

        /// <summary>Register of <see cref="CONFIG_REGISTER"/>: SOC reset (address <see cref="ADDR_SOC_RESET"/>, value 1 = hold).</summary>
        public const byte REG_SOC_RESET = 0xAA;

        /// <summary>Address of the SOC reset value in register <see cref="REG_SOC_RESET"/>.</summary>
        public const byte ADDR_SOC_RESET = 0x00;

        #endregion

        #region DPS 0x40-0x46

        /// <summary>0x40 en mode, en iRange, en vRange, f64 force, b offset, u16 repeatCount, u32 delayNs, f64 repeatOffset, ch (all for a force-all mode).</summary>
        public const byte DPS_FORCE = 0x40;

        /// <summary>0x41 en mode, en iRange, en vRange, b isHigh, f64 value, ch: high or low clamp.</summary>
        public const byte DPS_CLAMP = 0x41;

        /// <summary>0x42 en clampMode (0xFF = all four clamps), f64 value: clamp of every channel.</summary>
        public const byte DPS_CLAMP_VALUE = 0x42;

        /// <summary>0x43 en relayState, ch: DPS output relays.</summary>
        public const byte DPS_RELAY = 0x43;

        /// <summary>0x44 en measureType, u16 times, u16 intervalUs, ch: reply is, for each set MeasureType bit (Average, Max, Min in that order), an ADC code per DPS channel.</summary>
        public const byte DPS_READ_ANALOG = 0x44;

        /// <summary>0x45 f64 startV, f64 endV, f64 stepV, f64 startSleep, f64 stepSleep, en measureMode, ch: voltage sweep in the 60 mA range; reply u8 groups, per group u8 startChannel, u8 n, n x (u16 currentCode, u16 voltageCode).</summary>
        public const byte DPS_CONTINUOUS_READBACK = 0x45;

        /// <summary>0x46 u16 channel, en iRange, en vRange, b enSample, b clearError, u32 sampleIntervalMs, f64 overV, f64 underV, f64 currentLimit, i32 warnLevel, i32 lowLevel, f64 resistance: current monitoring.</summary>
        public const byte DPS_CURRENT_MONITOR = 0x46;

        #endregion

        #region PPMU 0x50-0x60

        /// <summary>0x50 en mode, en iRange, en vRange, f64 force, f64 clampHigh, f64 clampLow, u8 regFlag, b offset, u16 repeatCount, u32 delayNs, f64 repeatOffset, ch (all for a force-all mode).</summary>
        public const byte PPMU_FORCE = 0x50;

        /// <summary>0x51 en mode, en iRange, en vRange, b isHigh, b osPinToPin, f64 value, ch: high or low clamp.</summary>
        public const byte PPMU_CLAMP = 0x51;

        /// <summary>0x52 en clampMode, f64 value: clamp of every channel.</summary>
        public const byte PPMU_CLAMP_VALUE = 0x52;

        /// <summary>0x53: reply is an ADC code per PPMU channel.</summary>
        public const byte PPMU_READ = 0x53;

        /// <summary>0x54 b stopOnFail, ch: channels of failed sites, left out of the next setting measure.</summary>
        public const byte PPMU_SETTING_MARK = 0x54;

        /// <summary>0x55 en mode, en iRange, en vRange (0xFF none), f64 force, en measureMode (0xFF none), f64 delayUs, en testMode (0xFF none), f64 otherPinVoltage, u16 groups, groups x ch: forces, waits, measures; reply 0x0E 0x55 then an ADC code per PPMU channel.</summary>
        public const byte PPMU_SETTING_MEASURE = 0x55;

        /// <summary>0x56 en mode, en iRange, f64 value, f64 delayUs, ch: pin-to-pin measure; reply 0x0E 0x56 then an ADC code per PPMU channel.</summary>
        public const byte PPMU_PIN_TO_PIN_MEASURE = 0x56;

        /// <summary>0x57 u16 averageCount, u32 delay, ch: trigger measurement of these channels.</summary>
        public const byte PPMU_TRIGGER_SETTING = 0x57;

        /// <summary>0x58: reply is one group per trigger, each an ADC code per channel of the last 0x57, in channel order.</summary>
        public const byte PPMU_TRIGGER_READ = 0x58;

        /// <summary>0x59 en measureType, u16 times, u16 intervalUs, u16 readGroup, ch: reply as <see cref="DPS_READ_ANALOG"/> with PPMU channels.</summary>
        public const byte PPMU_READ_ANALOG = 0x59;

        /// <summary>0x5A u16 delayUs: force offset settle delay.</summary>
        public const byte PPMU_FORCE_OFFSET_CONFIG = 0x5A;

        /// <summary>0x5B u16 averageTimes, u16 averageDelayUs: force offset read.</summary>
        public const byte PPMU_FORCE_OFFSET_READ_CONFIG = 0x5B;

        /// <summary>0x5C en signalType, f64 frequencyHz, f64 amplitudeV, f64 offsetV, f64 dutyRatio, u16 channel: starts the signal generator.</summary>
        public const byte ANALOG_SIGNAL_START = 0x5C;

        /// <summary>0x5D u16 channel: stops the signal generator.</summary>
        public const byte ANALOG_SIGNAL_STOP = 0x5D;

        /// <summary>0x5E u16 channel, u32 sampleCount, u16 interval (4 us units): starts the digitiser.</summary>
        public const byte ANALOG_COLLECT_START = 0x5E;

        /// <summary>0x5F u16 channel: reply u32 samples collected so far.</summary>
        public const byte ANALOG_COLLECT_STATISTIC = 0x5F;

        /// <summary>0x60 u16 channel, u16 group: reply u8 0, u8 last (1 on the last group), u16 n, n x i16 millivolts.</summary>
        public const byte ANALOG_COLLECT_VALUE = 0x60;

        #endregion

        #region relays 0x61-0x64, VT 0x68-0x6A

        /// <summary>0x61 b enable, u16 n, n x (u16 channel, en relayState): instrument relays.</summary>
        public const byte RELAY_SET = 0x61;

        /// <summary>0x62 ch ppmuChannels, ch dpsChannels: opens the relays of failed sites.</summary>
        public const byte RELAY_STOP_ON_FAIL = 0x62;

        /// <summary>0x63 b stopOnFail, ch: marks the channels of failed sites for open/short and leakage.</summary>
        public const byte RELAY_OS_LEAKAGE_MARK = 0x63;

        /// <summary>0x64 en relayMode, ch: relays of these channels only.</summary>
        public const byte RELAY_PER_PIN = 0x64;

        /// <summary>0x68 en channelMode, en tmuxRelayMode, ch: VT TMUX relays.</summary>
        public const byte VT_TMUX = 0x68;

        /// <summary>0x69 en resistanceMode, f64 ohms, ch (all for the all form): VT load resistor.</summary>
        public const byte VT_RESISTANCE = 0x69;

        /// <summary>0x6A f64 volts, ch (all for the all form): VT voltage.</summary>
        public const byte VT_VOLTAGE = 0x6A;

        #endregion

        #region DC levels 0x72-0x7D

        /// <summary>0x72 b isVih, u16 n, n x f64 (value x gain): VIH or VIL preset table, address = index.</summary>
        public const byte DCL_PRESET_VIHVIL = 0x72;

        /// <summary>0x73 u16 n, n x (f64 voh, f64 vol): VOH/VOL preset table, address = index.</summary>
        public const byte DCL_PRESET_VOHVOL = 0x73;

        /// <summary>0x7E b isVih, u16 address, u8 k7Count, u32 delay: every channel takes the preset VIH (or VIL) at address
        /// (0x74 is the callers' multi-K7 page write).</summary>
        public const byte DCL_FLOW_VIHVIL = 0x7E;

        /// <summary>0x75 en vohVol, u16 address, u8 k7Count, u32 delay: every channel takes the preset VOH/VOL pair at address (VOH, VOL or both by vohVol).</summary>
        public const byte DCL_FLOW_VOHVOL = 0x75;

        /// <summary>0x76 en paraType (DCLevelParaType), f64 value, ch (all for the all form): one level of these channels.</summary>
        public const byte DCL_SET = 0x76;

        /// <summary>0x77 b short: compare TMUX, short when VOH equals VOL.</summary>
        public const byte DCL_TMUX = 0x77;

        /// <summary>0x78 b vohEqualsVol: compare source.</summary>
        public const byte DCL_COMPARE_SOURCE = 0x78;

        /// <summary>0x79 b combined: default level addresses.</summary>
        public const byte DCL_DEFAULT = 0x79;

        /// <summary>0x7A en paraType, u16 group: every channel takes the preset level at index group (VIH/VIL from the 0x72 tables, VOH/VOL from the pairs of 0x73).</summary>
        public const byte DCL_START_GROUP = 0x7A;

        /// <summary>0x7B f64 volts: VIH border of the level shifter.</summary>
        public const byte DCL_LEVEL_SHIFT_BORDER = 0x7B;

        /// <summary>0x7C u16 slot, f64 vih x gain, f64 vil x gain, f64 voh, f64 vol, u16 n, n x u16 channel (force channels, 0 in OP mode): stores a level set in a slot.</summary>
        public const byte DCL_TTR_PRELOAD = 0x7C;

        /// <summary>0x7D u32 slot: applies the level set of the slot (slot 255 holds the last API level).</summary>
        public const byte DCL_TTR_START = 0x7D;

        #endregion

        #region AC timing 0x80-0x83

        /// <summary>0x80 f64 period, u16 coefficient1, u16 coefficient2, en startK7, b isVersion2, i32 frequencyDoubling, f64 singleEdgePeriod, i32 idelayToTap, b enableL2FreqCoef: pattern clock.</summary>
        public const byte AC_DDS = 0x80;

        /// <summary>0x81 u16 channel, f64 period, en fmt, en compareMode, u8 driverOn, u8 driverData, u8 driverReturn, u8 driverOff, u8 open, u8 tapsType, b keepAlive, f64 driveOnNs, f64 driverDataNs, f64 driveReturnNs, f64 coefficient: drive edges of a channel (edge bytes are NumberType, in 1/32 steps).</summary>
        public const byte AC_CHX = 0x81;

        /// <summary>0x82 u16 channel, f64 period, en compareMode, u8 open, u8 close, u8 driverOn, i32 cross, f64 coefficient: compare window of a channel.</summary>
        public const byte AC_CPX = 0x82;

        /// <summary>0x83 u8 tapsType, u8 driverData, u8 driverReturn, f64 coefficient, f64 singleEdgePeriod: clock divider taps.</summary>
        public const byte AC_CLK = 0x83;

        #endregion

        #region pattern engine 0x90-0xAD, 0xB1-0xB2

        /// <summary>0x90 u8 k7, u16 length 2, u16 patternIndex: presetting of a pattern (5-byte head, then data).</summary>
        public const byte PAT_PRESETTING = 0x90;

        /// <summary>0x91 u8 k7, blk directions: presetting directions (5-byte head, then data).</summary>
        public const byte PAT_PRESETTING_DIR = 0x91;

        /// <summary>0x92 u8 k7, blk driverValues: presetting driver values (5-byte head, then data).</summary>
        public const byte PAT_PRESETTING_DRIVER = 0x92;

        /// <summary>0x93 u8 k7, u16 cpld: presetting CPLD index.</summary>
        public const byte PAT_PRESETTING_CPLD = 0x93;

        /// <summary>0x95 u8 k7, u16 patternIndex: reads the 8-byte pattern id; reply 8 bytes.</summary>
        public const byte PAT_READ_ID8 = 0x95;

        /// <summary>0x96 u8 k7, u16 start, u16 amount: selects the pattern pages to run.</summary>
        public const byte PAT_START_PAGE = 0x96;

        /// <summary>0x97 u8 k7: starts the selected pages.</summary>
        public const byte PAT_START = 0x97;

        /// <summary>0x98 u8 k7, b all: clears the error summary (all: also the error and capture logs).</summary>
        public const byte PAT_CLEAR_ERROR = 0x98;

        /// <summary>0x99 u8 k7, u32 line, blk lineBytes: replaces one vector line (TrimCommand's line form: the 0xA0 order head of the line's RAM address, then the line).</summary>
        public const byte PAT_LINE = 0x99;

        /// <summary>0x9A u8 k7, u16 value: sample configuration.</summary>
        public const byte PAT_SAMPLE_CONFIG = 0x9A;

        /// <summary>0x9B u8 k7, u16 address, blk directions: one direction table entry.</summary>
        public const byte PAT_DIRECTION = 0x9B;

        /// <summary>0x9C u8 k7, u16 count: number of direction table entries.</summary>
        public const byte PAT_DIRECTION_SUM = 0x9C;

        /// <summary>0x9D u8 k7, b debug: default pattern configuration.</summary>
        public const byte PAT_DEFAULT_CONFIG = 0x9D;

        /// <summary>0x9E u8 k7: channel page.</summary>
        public const byte PAT_CHANNEL_PAGE = 0x9E;

        /// <summary>0x9F u8 k7: VOL/VOH page.</summary>
        public const byte PAT_VOL_VOH_PAGE = 0x9F;

        /// <summary>0xA0 u8 k7, en memoryType, b write, u32 address, u16 startBit, u16 bitCount, data (of a write, or of any access given data as the pattern RAM lines: bitCount/8 bytes, or the whole data when longer): one memory word; a read replies bitCount/8 bytes.</summary>
        public const byte PAT_MEMORY = 0xA0;

        /// <summary>0xA1 u16 first, u16 second: DDS set.</summary>
        public const byte PAT_DDS_SET = 0xA1;

        /// <summary>0xA2 u8 k7, u8 k7Count, 8 x u16 (powerUp, sampleData, postTiming, whichSvmSet, postTimingPeriod, sampleDataPeriod, postTimingSet, sampleDataSet), b acTimingMap, b ddr: K7 power-up.</summary>
        public const byte PAT_K7_POWER_UP = 0xA2;

        /// <summary>0xA3 u8 k7: reads the flash id; reply 4 bytes.</summary>
        public const byte ONOR_ACCESS = 0xA3;

        /// <summary>0xA4 u8 k7, b read: prepares (0) or reads (1) the OSR id; a read replies 4 bytes.</summary>
        public const byte ONOR_OSR_ID = 0xA4;

        /// <summary>0xA5 u8 k7: flash master status; reply 4 bytes, [3] = 0 when ready.</summary>
        public const byte ONOR_MASTER_STATUS = 0xA5;

        /// <summary>0xA6 u8 k7, u32 startSector, u32 sectorCount, u32 sectorBytes, u32 lastSectorLines, u8 readK7: reads sectors back into the CRC engine.</summary>
        public const byte ONOR_READ_FF = 0xA6;

        /// <summary>0xA7 u8 k7: reply 4 bytes, two CRC16.</summary>
        public const byte ONOR_READ_CRC = 0xA7;

        /// <summary>0xA8 u8 k7, u32 startBlock, u32 blockCount, u32 blockBytes: erases blocks.</summary>
        public const byte ONOR_ERASE = 0xA8;

        /// <summary>0xA9 u8 k7: erases the whole chip.</summary>
        public const byte ONOR_CHIP_ERASE = 0xA9;

        /// <summary>0xAA u8 k7, u8 k7Count, 8 x u16 (osrBdf, osrAce, dqsBdf, dqsAce, idelayBdf, idelayAce, bitslipBdf, bitslipAce), b group2, b version2, i32 ddsBefore, i32 ddsAfter: K7 register configuration (after the clock register writes).</summary>
        public const byte K7_REG_CONFIG = 0xAA;

        /// <summary>0xAB u8 k7Count: number of K7 to send to.</summary>
        public const byte SEND_K7 = 0xAB;

        /// <summary>0xAC u8 k7Count (2 or 4): K7 count mode.</summary>
        public const byte K7_COUNT_MODE = 0xAC;

        /// <summary>0xAD u8 mode: download modes, see the MODE_ constants.</summary>
        public const byte DOWNLOAD_MODE = 0xAD;

        /// <summary>Mode of <see cref="DOWNLOAD_MODE"/>: DMA to U9.</summary>
        public const byte MODE_DMAPT_U9 = 0x01;

        /// <summary>Mode of <see cref="DOWNLOAD_MODE"/>: file mode.</summary>
        public const byte MODE_FILE = 0x02;

        /// <summary>Mode of <see cref="DOWNLOAD_MODE"/>: command mode.</summary>
        public const byte MODE_COMMAND = 0x03;

        /// <summary>Mode of <see cref="DOWNLOAD_MODE"/>: start pattern.</summary>
        public const byte MODE_START_PAT = 0x04;

        /// <summary>0xB1 u8 k7, en regListType, u16 bitCount, data (bitCount/8 bytes): register write.</summary>
        public const byte REG_WRITE = 0xB1;

        /// <summary>0xB2 u8 k7, en regListType, u16 bitCount (callers force byte 1 to 0xB2 to poll): register read; reply the u32 value of the register in every K7, K7 1 first (last byte non-zero = busy).</summary>
        public const byte REG_READ = 0xB2;

        #endregion

        #region result memories 0xC0-0xC2

        /// <summary>0xC0: error summary; reply 12 bytes per K7, K7 1 first: u32 error cycle count, 8-byte fail bitmap (bit i from the MSB = channel block*64-i).</summary>
        public const byte READ_ERROR_SUMMARY = 0xC0;

        /// <summary>0xC1 u8 block (1..4), u8 memoryCode (0 error log, 1 capture, 2 frequency, 3 frequency V2), u16 start, u16 end: reply u16 record count, then end-start+1 records of u32 cycle and 8-byte bitmap (zeros after the last); frequency records hold the i32 count in their last 4 bytes.</summary>
        public const byte READ_LOG = 0xC1;

        /// <summary>0xC2: clears the capture memory.</summary>
        public const byte CLEAR_CAPTURE = 0xC2;

        #endregion

        #region mixed signal card 0xD0-0xDD

        /// <summary>0xD0: resets the card.</summary>
        public const byte MS_RESET = 0xD0;

        /// <summary>0xD1: enters test mode.</summary>
        public const byte MS_ENTER_TEST_MODE = 0xD1;

        /// <summary>0xD2: exits test mode.</summary>
        public const byte MS_EXIT_TEST_MODE = 0xD2;

        /// <summary>0xD3 en deepUnit, u32 deep: simulation depth.</summary>
        public const byte MS_SIMULATION_PARA = 0xD3;

        /// <summary>0xD4 en analogMode: starts the test.</summary>
        public const byte MS_START = 0xD4;

        /// <summary>0xD5 en analogMode, u16 channel: test data packet; reply u8 mode (1 = DC), u8 channel, u8 more, u8 more (both 0 on the last packet), u16 n, n x 4-byte code (24-bit two's complement, 5 V / 2^23).</summary>
        public const byte MS_READ_TEST_DATA = 0xD5;

        /// <summary>0xD6 en analogMode, en connectionMode, ch: connects the channels.</summary>
        public const byte MS_CONNECT = 0xD6;

        /// <summary>0xD7 en sampleUnit, i32 sampleFrequency, en commonVoltageUnit, i32 commonVoltage, en waveformType, en filter, en gain, en trigger, en amplitudeUnit, i32 amplitude, en romFrequencyUnit, i32 romFrequency, ch: HP DAC configuration.</summary>
        public const byte MS_HPDAC_CONFIG = 0xD7;

        /// <summary>0xD8 i32 sampleCount, en sampleUnit, i32 sampleFrequency, en sampleMode, i32 averageNum, en depthUnit, i32 depth, en filter, en gain, en coupling, en trigger, ch: HP ADC configuration.</summary>
        public const byte MS_HPADC_CONFIG = 0xD8;

        /// <summary>0xD9 en analogMode, u16 waveIndex, en dacOrAdc, en runState, ch: starts or stops the DAC/ADC.</summary>
        public const byte MS_START_DAC_ADC = 0xD9;

        /// <summary>0xDA u16 channel, en analogMode, en readDataType: ADC data; a raw-waveform reply is u8 channel, u8 mode, u8 type, u8 more, u8 more (both 0 on the last packet), u16 n, n x 4-byte code.</summary>
        public const byte MS_ADC_READ = 0xDA;

        /// <summary>0xDB en waveMode, en analogMode, u16 n, n x wave (u16 index, en source, en loadType, en amplitudeUnit, i32 amplitude, en frequencyUnit, i32 frequency, i32 phase): waveform space.</summary>
        public const byte MS_WAVE_SPACE = 0xDB;

        /// <summary>0xDC wave (as in 0xDB): loads one waveform.</summary>
        public const byte MS_WAVE_LOAD = 0xDC;

        /// <summary>0xDD en triggerMode: DUT trigger.</summary>
        public const byte MS_DUT_TRIGGER = 0xDD;

        #endregion
    }
}
