/*
 * Five parameter kinds numbered 0 to 4, plus second names that share those values.
 */
namespace Ixvotor.Core.Model.FPGA
{
    public enum ParameterType
    {
        DriverOn = 0,
        DriverOff = 1,
        DriverData = 2,
        DriverReturn = 3,
        CompareStrobe = 4,
        DriveOn = DriverOn, DriveData = DriverData, DriveReturn = DriverReturn, CompareWindow = CompareStrobe,
        /// <summary>
        /// VOL, VOH and VT equal DriverData, DriverReturn and CompareStrobe (2, 3 and 4), so they
        /// are not separate members.
        /// </summary>
        OnTime = DriverOn, VOL = DriverData, VOH = DriverReturn, VT = CompareStrobe
    }
}
