namespace Ixvotor.Core.Primitives.Service.Pattern
{
    /// <summary>
    /// Payload length of the init pattern, written as the slave sync phase when the digital card
    /// powers up (see <see cref="DigitalCardDomain"/>).
    /// </summary>
    public enum InitPatternPayloadLength : ushort
    {
        /// <summary>
        /// Double data rate: two payload words per clock.
        /// </summary>
        ddr = 2,
    }
}
