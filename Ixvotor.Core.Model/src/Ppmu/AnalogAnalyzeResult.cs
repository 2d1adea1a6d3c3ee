/*
 * Data holders for PPMU analysis: one result with frequency, amplitude, offset and duty ratio, and
 * a two-value point that prints as X=1,Y=2 for X 1 and Y 2.
 */
namespace Ixvotor.Core.Model.Ppmu
{
    public class AnalogAnalyzeResult
    {
        public double Frequency { get; set; }
        public double Amplitude { get; set; }
        public double Offset { get; set; }
        public double DutyRatio { get; set; }
    }

    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Point(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public override string ToString()
        {
            return string.Format("X={0},Y={1}", X, Y);
        }
    }
}
