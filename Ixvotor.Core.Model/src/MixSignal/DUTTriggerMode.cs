/*
 * Has two choices by position: Start_DAC = 0, which is the default, and Start_ADC = 1.
 */
namespace Ixvotor.Core.Model.MixSignal
{
    public enum DUTTriggerMode
    {
        Start_DAC,
        Start_ADC
    }
}
