// Stand-in for the compiled MATLAB component MxFFTCalc, which cannot be had on these machines.
// It does the same work with MathNet.Numerics: the single-sided amplitude spectrum of the samples.
using System;
using System.Linq;
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;
using MathWorks.MATLAB.NET.Arrays;

namespace MxFFTCalc
{
    /// <summary>
    /// The FFT of a row of samples.
    /// </summary>
    public class FFTCalc
    {
        /// <summary>
        /// Returns one array: 1 x (n/2+1), the amplitude of each frequency bin of the first n samples
        /// (bin k is k times the sample rate divided by n; bin 0 is the mean).
        /// </summary>
        public MWArray[] MxFFTCalc(int numArgsOut, MWArray data, MWArray length)
        {
            double[] samples = ((double[,])data.ToArray()).Cast<double>().ToArray();
            int n = (int)((double[,])length.ToArray())[0, 0];
            Complex[] spectrum = samples.Take(n).Select(v => new Complex(v, 0)).ToArray();
            Fourier.Forward(spectrum, FourierOptions.Matlab);
            double[] amplitude = new double[n / 2 + 1];
            for (int k = 0; k < amplitude.Length; k++)
            {
                amplitude[k] = spectrum[k].Magnitude / n * (k == 0 || 2 * k == n ? 1 : 2);
            }
            return new MWArray[] { new MWNumericArray(1, amplitude.Length, amplitude) };
        }
    }
}
