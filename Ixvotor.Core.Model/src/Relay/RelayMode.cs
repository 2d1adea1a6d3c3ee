/*
 * Relay routing commands numbered zero to three, with extra names that share those values.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Relay
{
    [Alias]
    public enum RelayMode
    {
        /// <summary>
        /// Open, ToPPMU and ToIO each carry two text aliases whose descriptions mark them
        /// deprecated.
        /// </summary>
        [AliasName("All_CH_To_Open", Description = "Deprecated v1100"),
         AliasName("CH_ToOpen", Description = "Deprecated v1100")]
        Open,
        [AliasName("All_CH_To_Ppmu", Description = "Deprecated v1100"),
         AliasName("CH_ToPpmu", Description = "Deprecated v1100")]
        ToPPMU,
        [AliasName("All_CH_To_DigitalCard", Description = "Deprecated v1100"),
         AliasName("CH_ToDigitalChannel", Description = "Deprecated v1100")]
        ToIO,
        PMUTMode,
        PowerMeasureUnit = ToPPMU,
        ParameterTestMeasureUnitCard = ToIO,
        /// <summary>
        /// Reset and RelayIsolation are zero.
        /// </summary>
        Reset = Open,
        RelayIsolation = Open
    }
}
