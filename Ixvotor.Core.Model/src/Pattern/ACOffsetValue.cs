/*
 * Holds four text values for driver on, driver data, driver return and edge.
 */
namespace Ixvotor.Core.Model.Pattern
{
    public class ACOffsetValue
    {
        public string DriverOn { get; set; }
        public string DriverData { get; set; }
        public string DriverReturn { get; set; }
        public string Edge { get; set; }
    }
}
