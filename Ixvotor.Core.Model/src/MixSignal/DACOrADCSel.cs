/*
 * DACAndADC's value 3 equals DAC | ADC numerically, though the enum has no Flags attribute.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum DACOrADCSel
    {
        DAC=1,
        ADC,
        DACAndADC
    }
}
