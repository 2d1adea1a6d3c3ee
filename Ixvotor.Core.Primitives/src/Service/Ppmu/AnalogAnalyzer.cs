/*
 * Estimates a sampled waveform's fundamental frequency, peak-to-peak amplitude, midpoint offset
 * and duty ratio. GetAnalogAnalyzeResult derives the sampling rate from the first two points' X
 * spacing and passes the Y values to AnalyzeTimeDataSignalV2. That method Hamming-windows the
 * samples and runs an FFT, then calls FindPeaks on the one-sided magnitude spectrum. The
 * lowest-frequency peak gives the frequency, while the other three values come straight from the
 * time-domain samples. The window size and stringency set in the constructor are the only state,
 * and they are only read during analysis.
 */
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Core.Primitives.Service.Ppmu
{
    internal class AnalogAnalyzer
    {
        private const int MIN_POINT_COUNT = 2;
        /// <summary>
        /// Half-width, in spectrum bins, of the neighbourhood FindPeaks scores each bin against;
        /// GetAnalogAnalyzeResult also uses it as a minimum point count.
        /// </summary>
        private int _WindowSize;
        /// <summary>
        /// Number of standard deviations above the mean score that a bin must exceed to count as a
        /// peak.
        /// </summary>
        private float _Stringency;

        #region Ato Threshold
        /// <summary>
        /// Scores each bin by how far it rises above its neighbours, keeps bins whose score stands
        /// out, then thins close pairs to the higher one; returns ascending indices. Example,
        /// windowSize 2 and source [0,1,5,1,0]: only i=2 is scored, left = max(5-1, 5-0) = 5, right
        /// = 5, so result[2] = 5.
        /// </summary>
        private static int[] FindPeaks(float[] source, int windowSize, float stringency)
        {
            // ato阈值化处理
            var result = new float[source.Length];
            // The first and last windowSize bins are never scored and stay 0, so they can never
            // pass the result[i] > 0 test below.
            for (int i = windowSize; i < result.Length - windowSize; i++)
            {
                float left = source[i] - source[i - 1];
                float right = source[i] - source[i + 1];
                for (int j = 2; j <= windowSize; j++)
                {
                    if (source[i] - source[i - j] > left)
                        left = source[i] - source[i - j];
                    if (source[i] - source[i + j] > right)
                        right = source[i] - source[i + j];
                }
                result[i] = 0.5f * (right + left);
            }
            // Welford's running mean and variance over every score, unscored zeros included;
            // stdDev ends as the sample standard deviation.
            float avg = 0f;
            int count = 0;
            float stdDev = 0f;
            for (int i = 0; i < result.Length; i++)
            {
                count++;
                float delta = result[i] - avg;
                avg += delta / count;
                stdDev += delta * (result[i] - avg);
            }
            stdDev = (float)Math.Sqrt(stdDev / (count - 1));
            var offsets = new List<int>();
            for (int i = 0; i < result.Length; i++)
            {
                if (result[i] > 0f && result[i] - avg > stringency * stdDev)
                {
                    offsets.Add(i);
                }
            }
            var offsets2 = new List<int>();
            // Adjacent candidates closer than windowSize are compared by their source value, and
            // the lower one is marked for removal.
            for (int loopCount = 0; loopCount < offsets.Count - 1; loopCount++)
            {
                int offsetLeft = offsets[loopCount];
                int offsetRight = offsets[loopCount + 1];
                if (offsetRight - offsetLeft < windowSize)
                {
                    int offset;
                    if (source[offsetRight] > source[offsetLeft])
                    {
                        offset = offsetLeft;
                    }
                    else
                    {
                        offset = offsetRight;
                    }
                    offsets2.Add(offset);
                }
            }

            // Except also drops duplicates and keeps the ascending order of offsets.
            return offsets.Except(offsets2).ToArray();
        }

        #endregion

        private AnalogAnalyzeResult AnalyzeTimeDataSignalV2(double[] timeDomainData, double samplingRate)
        {
            // Seeding from two different samples is harmless because the loop below still visits
            // every sample, including both seeds.
            var maxValue = timeDomainData[0];
            var minValue = timeDomainData[1];
            var dataLength = timeDomainData.Length;
            var window = MathNet.Numerics.Window.Hamming(dataLength);
            //加汉明窗
            var pts = new global::System.Numerics.Complex[dataLength];
            for (int i = 0; i < dataLength; i++)
            {
                if (timeDomainData[i] > maxValue)
                {
                    maxValue = timeDomainData[i];
                }
                if (timeDomainData[i] < minValue)
                {
                    minValue = timeDomainData[i];
                }
                pts[i] = new global::System.Numerics.Complex(timeDomainData[i] * window[i], 0);
            }
            // AsymmetricScaling leaves the forward transform unscaled, so the 2/N factor below
            // converts bin magnitudes to one-sided amplitudes.
            MathNet.Numerics.IntegralTransforms.Fourier.Forward(pts, FourierOptions.AsymmetricScaling);

            var frequencies = MathNet.Numerics.IntegralTransforms.Fourier.FrequencyScale(dataLength, samplingRate);

            // Only bins below the Nyquist index are kept; for 8 samples that is bins 0 to 3.
            var factString = Math.Floor((double)dataLength / 2);
            var dataArray = new double[(int)factString];
            var xArray = new double[(int)factString];
            var voltage = (double)2 / dataLength;
            for (int i = 0; i < (int)factString; i++)
            {
                dataArray[i] = Math.Sqrt(pts[i].Real * pts[i].Real + (pts[i].Imaginary) * (pts[i].Imaginary)) * voltage;
                xArray[i] = frequencies[i];
            }

            // The peak search runs on the amplitude spectrum, so _WindowSize is counted in
            // frequency bins.
            var foffset = FindPeaks(dataArray.Select(t => (float)t).ToArray(), _WindowSize, _Stringency);

            if (foffset.Length == 0)
            {
                return null;
            }
            // foffset is ascending, so the reported frequency is that of the lowest-frequency
            // peak.
            var foffset2 = foffset[0];
            //计算3
            double middleVoltage = (maxValue + minValue) / 2;
            //计算4
            int temp = 0;
            for (int i = 0; i < timeDomainData.Length; i++)
            {
                if (timeDomainData[i] > middleVoltage)
                {
                    temp = temp + 1;
                }
            }
            // Percentage of samples above the midpoint; for example, 3 of 8 samples above it gives
            // 37.5.
            double dutyRatio = (double)temp / (double)timeDomainData.Length * 100;
            return new AnalogAnalyzeResult { Frequency = xArray[foffset2], Amplitude = maxValue - minValue, Offset = middleVoltage, DutyRatio = dutyRatio };
        }

        public AnalogAnalyzer(int windowSize, float stringency)
        {
            _WindowSize = windowSize;
            _Stringency = stringency;
        }

        public AnalogAnalyzeResult GetAnalogAnalyzeResult(List<Point> points)
        {
            if (logger.IsDebugEnabled)
            {
                var sb = new StringBuilder();
                sb.AppendLine("Analog analyze points:");
                foreach (var p in points)
                {
                    sb.AppendLine($"X={p.X},Y={p.Y}");
                }
                var msg = sb.ToString();
                logger.Debug(msg);
            }

            // At least three points are needed, and no fewer than the peak window size.
            if (points.Count <= MIN_POINT_COUNT)
                return null;
            if (points.Count < _WindowSize)
                return null;
            //Run Analog Analyzer
            var interval = (points[1].X - points[0].X);
            var samplingRate = 1d / interval;
            var performanceResult = AnalyzeTimeDataSignalV2(points.Select(t => t.Y).ToArray(), samplingRate);
            if (performanceResult == null)
                return performanceResult;

            // A NaN in any field is logged and raised as error _20026 rather than returned.
            if (double.IsNaN(performanceResult.Frequency) ||
                double.IsNaN(performanceResult.Amplitude) ||
                double.IsNaN(performanceResult.Offset) ||
                double.IsNaN(performanceResult.DutyRatio))
            {
                var exception = new IxvotorException(Level.Fatal, Module.PPMU, "_20026", null);
                logger.Error(exception);
                throw exception;
            }
            return performanceResult;
        }

        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();
    }
}
