namespace Ixvotor.Core.Primitives.Service.CoreApi
{
    /// <summary>
    /// Connection to the hardware calibration station, exposed by
    /// <see cref="IFlowContext.HWCalibrationConnection"/>. Nothing in a flow uses it, so a flow
    /// without a calibration station leaves it null.
    /// </summary>
    public class HWCalibrationConnection
    {
    }
}
