// Part of TesterStandIn, the stand-in for the tester hardware (see TesterStandIn.cs).
namespace Ixvotor.Stubs.TesterStandIn
{
    /// <summary>
    /// Size and constants of the stand-in tester.
    /// </summary>
    public sealed class StandInOptions
    {
        /// <summary>
        /// Slot boards; slot n listens on port + n - 1 (every slot on its own free port when the
        /// port is 0).
        /// </summary>
        public int Slots { get; set; } = 1;

        /// <summary>
        /// DPS channels per board: every DPS read answers one code per channel (FlowConfiguration
        /// DpsChannelRange, 64 by default).
        /// </summary>
        public int DpsChannels { get; set; } = 64;

        /// <summary>
        /// PPMU channels per board: every PPMU read answers one code per channel
        /// (FlowConfiguration PpmuChannelRange, 256 by default).
        /// </summary>
        public int PpmuChannels { get; set; } = 256;

        /// <summary>
        /// The ADC code of 0 V and 0 A on every channel: the init value the project subtracts
        /// (DPSService uses 22412 when no init data is loaded).
        /// </summary>
        public double AdcZeroCode { get; set; } = 22412;

        /// <summary>
        /// Sense resistor of the DPS 1 A range (FlowConfiguration.BurninDps1AResistance: 1, or
        /// 0.4 on Dps12).
        /// </summary>
        public double Dps1AResistance { get; set; } = 1.0;

        /// <summary>
        /// Pattern flash id answered to the id reads (first entry of FlowConfiguration
        /// SNOR_SPI_RECVSTR_BYTES).
        /// </summary>
        public byte[] FlashId { get; set; } = { 0xC2, 0x80, 0x3B, 0xC2 };

        /// <summary>
        /// Flash chips a page is dealt over, byte by byte (FlowConfiguration ONOR_NUMBER).
        /// </summary>
        public int OnorCount { get; set; } = 16;

        /// <summary>
        /// Page p of the flash is the data written at address p x PageBytes
        /// (FlowConfiguration PAT_PAGE_SIZE_BYTES).
        /// </summary>
        public int PageBytes { get; set; } = 256;

        /// <summary>
        /// Bytes of a flash sector, the unit of the read-back addresses (FlowConfiguration
        /// PAT_SECTOR_SIZE_BYTES).
        /// </summary>
        public int SectorBytes { get; set; } = 4096;

        /// <summary>
        /// Address of the first capture record: 66, where the tester of the default generation
        /// (V120Sync, Origin_K7_Sync) puts it; 1 for the other window (V130).
        /// </summary>
        public int CaptureStartAddress { get; set; } = 66;
    }
}
