// Stand-in for the ALGLIB library, which no registry here serves: only the members FFTHelper calls.
// The transform itself is handed on to MathNet.Numerics.
using System.Linq;
using MathNet.Numerics.IntegralTransforms;

public class alglib
{
    public struct complex
    {
        public double x;
        public double y;
    }

    public static class fft
    {
        /// <summary>
        /// Unscaled forward FFT of the first n real samples of a into n complex values.
        /// </summary>
        public static void fftr1d(double[] a, int n, ref complex[] f)
        {
            System.Numerics.Complex[] samples = a.Take(n).Select(v => new System.Numerics.Complex(v, 0)).ToArray();
            Fourier.Forward(samples, FourierOptions.NoScaling);
            f = samples.Select(c => new complex { x = c.Real, y = c.Imaginary }).ToArray();
        }
    }
}
