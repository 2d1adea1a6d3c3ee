/*
 * Builds theoretical sine, square and triangle waveforms as time/value points at a fixed sample
 * interval given in microseconds. GenerateWaveBySignalType picks one generator from the signal
 * type. Each generator rounds the period-to-interval ratio to a samples-per-period count and emits
 * that count times periodCount points. Amplitude is peak to peak and centred on offset, and any
 * other signal type yields an empty list.
 */
using System.Collections.Generic;
using Ixvotor.Core.Model.Ppmu;
using static System.Math;

namespace Ixvotor.Core.Primitives.Service.Ppmu
{
    internal sealed class AnalogWaveGenerator
    {
        private double _SampleIntervalSeconds;

        public AnalogWaveGenerator(double sampleInternalUs)
        {
            // The interval is stored in seconds, so 4 µs becomes 4e-6 s.
            _SampleIntervalSeconds = sampleInternalUs / 1000000;
        }

        private List<Point> GenerateSineWave(double frequency, double amplitude, double offset, int periodCount)
        {
            var pts = new List<Point>();

            var interval = _SampleIntervalSeconds;
            // Example: 1 kHz at 4e-6 s gives round(250) = 250 samples per period, so 10 periods
            // give 2500 points.
            var num = (int)Round(1 / frequency / interval) * periodCount;
            for (int i = 0; i < num; i++)
            {
                var x = i * interval;
                var y = amplitude / 2 * Sin(2 * PI * frequency * x) + offset;
                pts.Add(new Point(x, y));
            }

            return pts;
        }

        private List<Point> GenerateSquareWave(double frequency, double amplitude, double offset, double dutyRatio, int periodCount)
        {
            var pts = new List<Point>();

            var interval = _SampleIntervalSeconds;
            var num = (int)Round(1 / frequency / interval);
            // The period is split by duty ratio with truncation; dutyRatio 0.3 with num 250 gives
            // c1 = 75 and c2 = 175.
            var c1 = (int)(dutyRatio * num);
            var c2 = num - c1;

            int cur = 0;
            int max = num * periodCount;
            foreach (var val in MathNet.Numerics.Generate.SquareSequence(c1, c2, -amplitude / 2 + offset, amplitude / 2 + offset, 0))
            {
                // max stops the sequence after num * periodCount values. Because cur is
                // incremented before use, x starts at one interval rather than zero.
                if (cur == max)
                    break;

                cur++;

                pts.Add(new Point(cur * interval, val));
            }

            return pts;
        }
        // 注意因为时间精度变化，所以当波形时间周期 / 采样周期(4us)  达不到整数时，获取的数据可能和理论值不一致。
        private List<Point> GenerateTriangleWave(double frequency, double amplitude, double offset, int periodCount)
        {
            var pts = new List<Point>();

            var timePeriodRatio = (int)Round(1 / frequency / _SampleIntervalSeconds);
            var total = timePeriodRatio * periodCount;
            // The peak-to-peak amplitude is halved to a peak value A, so y ranges over offset ± A.
            amplitude = amplitude / 2;
            for (int i = 0; i < total; i++)
            {
                var x = i * _SampleIntervalSeconds;

                // r is the position within the current period, in [0, 1).
                double r = (double)(i % timePeriodRatio) / timePeriodRatio;
                double y = 0;
                if (r < 0.5)
                {
                    // Rising half: r = 0 gives -A, r = 0.25 gives 0, and r approaching 0.5
                    // approaches +A.
                    y = 4 * amplitude * r - amplitude;
                }
                else
                {
                    // Falling half: r = 0.5 gives +A, r = 0.75 gives 0, and r approaching 1
                    // approaches -A.
                    y = -4 * amplitude * r + 3 * amplitude;
                }
                pts.Add(new Point(x, y + offset));
            }

            return pts;
        }

        public List<Point> GenerateWaveBySignalType(SignalType signalType, double frequency, double amplitude, double offset, double dutyRatio, int periodCount)
        {
            List<Point> list = new List<Point>();
            switch (signalType)
            {
                case SignalType.Sine:
                    list = GenerateSineWave(frequency, amplitude, offset, periodCount);
                    break;
                case SignalType.Square:
                    list = GenerateSquareWave(frequency, amplitude, offset, dutyRatio, periodCount);
                    break;
                case SignalType.Triangle:
                    list = GenerateTriangleWave(frequency, amplitude, offset, periodCount);
                    break;
                default:
                    break;
            }
            return list;
        }
    }
}
