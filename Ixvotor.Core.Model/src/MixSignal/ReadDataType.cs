/*
 * Has three values by position, each with a second alias name, so ToString may return either name.
 */
namespace Ixvotor.Core.Model.MixSignal
{
    public enum ReadDataType
    {
        RawData,
        DynamicIndicator,
        StaticCursor, 
        RawWaveformData = RawData,
        DynamicParameter = DynamicIndicator,
        FFTResult = StaticCursor
    }
}
