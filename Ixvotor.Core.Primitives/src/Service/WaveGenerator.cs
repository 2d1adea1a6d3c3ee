/*
 * Builds sample points for a sine or a ramp waveform and returns them as a single scatter trace of
 * marker points: a list holding one dictionary with x and y lists plus display settings. Both
 * generators lay out sampleCount points per repeat and append the repeats in order, so each list
 * holds repeat times sampleCount values; a repeat or sampleCount of zero or less gives empty
 * lists.
 */
using System;
using System.Collections.Generic;

namespace Ixvotor.Core.Primitives.Service
{

    /// <summary>
    /// 波形生成器
    /// </summary>
    public class WaveGenerator
    {
        /// <summary>
        /// 产生正弦波
        /// </summary>
        /// <param name="amplitude">振幅</param>
        /// <param name="offset">平移量</param>
        /// <param name="period">周期</param>
        /// <param name="sampleCount">单个周期内的采样点数量</param>
        public static List<Dictionary<string, object>> GenerateSinWave(double amplitude,
            double offset, double period, int sampleCount, double waveComponent, 
            double xOffset = 0, int repeat = 1)
        {
            List<double> xAxisData_List = new List<double>();
            List<double> yAxisData_List = new List<double>();

            // 产生的波形的长度等于周期的xx倍
            for (int j = 0; j < repeat; j++)
            {
                for (int i = 0; i < sampleCount; i++)
                {
                    // Points are spread so the first and last of a repeat sit on both ends of the
                    // period. Example: period 10 and sampleCount 11 give a step of 1 and x from 0
                    // to 10; the next repeat starts at 10, so that x appears twice. With
                    // sampleCount 1 the step divides by zero and the single x becomes NaN.
                    double xValue = (double)i * (period / (sampleCount - 1)) + (j * period) + xOffset;
                    // xOffset is already inside x, so it shifts the phase as well. Example:
                    // amplitude 2 and offset 1 at x equal to a quarter period give y = 3.
                    double yValue = amplitude * Math.Sin(2 * Math.PI * xValue / period) + offset;

                    xAxisData_List.Add(xValue);
                    yAxisData_List.Add(yValue);
                }
            }

            // The marker entry fixes point size 2 and black colour for display.
            return new List<Dictionary<string, object>>
            {
                new Dictionary<string,object>
                {
                    {"x",xAxisData_List},
                    {"y",yAxisData_List},
                    {"type","scatter" },
                    {"mode","markers" },
                    {"marker", new Dictionary<string,object>{ { "size", 2 }, { "color", "black" } } }
                }
            };
        }

        /// <summary>
        /// 产生斜坡波
        /// </summary>
        /// <param name="amplitude">振幅</param>
        /// <param name="offset">平移量</param>
        /// <param name="period">周期</param>
        /// <param name="sampleCount">单个周期内的采样点数量</param>
        public static List<Dictionary<string, object>> GenerateRampWave(double amplitude,
            double offset, double period, int sampleCount, double waveComponent, 
            double xOffset = 0, int repeat = 1)
        {
            List<double> xAxisData_List = new List<double>();
            List<double> yAxisData_List = new List<double>();

            // Unlike the sine, x here is a sample index rather than a time, and period only sets
            // the slope.
            for (int j = 0; j < repeat; j++)
            {
                for (int i = 0; i < sampleCount; i++)
                {
                    // x counts whole samples, and each repeat continues after the previous one's
                    // sampleCount points along the axis, with the same ramp.
                    double xValue = i + (j * sampleCount) + xOffset;
                    // The slope is amplitude divided by period. Example: period 10, amplitude 5
                    // gives y = 0.5x + offset.
                    double yValue = ((amplitude / period) * (i + xOffset)) + offset;

                    xAxisData_List.Add(xValue);
                    yAxisData_List.Add(yValue);
                }
            }

            // Same trace shape as the sine, but the marker entry sets only the size.
            return new List<Dictionary<string, object>>
            {
                new Dictionary<string,object>
                {
                    {"x",xAxisData_List},
                    {"y",yAxisData_List},
                    {"type","scatter" },
                    {"mode","markers" },
                    {"marker", new Dictionary<string,object>{ { "size", 2 } } }
                }
            };
        }
    }

}
