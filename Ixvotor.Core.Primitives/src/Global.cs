namespace Ixvotor.Core.Primitives
{
    /// <summary>
    /// Fixed values shared by the services.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// PPMU voltage clamps set by a system reset: the bounds of the flow configuration's
        /// default ClampLowVoltageRange [-11.2,11.2], so the reset clamps do not limit a force.
        /// </summary>
        public static class PpmuVoltageLimit
        {
            public const double NegativeClampVoltage = -11.2;
            public const double PositiveClampVoltage = 11.2;
        }
    }
}
