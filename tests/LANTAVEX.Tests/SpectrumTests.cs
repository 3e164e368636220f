/*
 * Checks FFTHelper spectra of a one-period cosine on linear and logarithmic scales, along with the
 * dB conversion and the scale bounds. It also checks WindowFunction values, display names and
 * string round trips.
 */
using System;
using System.Linq;
using LANTAVEX.Processing.FFT;
using Xunit;

namespace LANTAVEX.Tests
{
    public class SpectrumTests
    {
        // One period of a unit cosine over eight samples: all of it lies in bin 1.
        private static readonly double[] Cosine = Enumerable.Range(0, 8).Select(k => Math.Cos(2 * Math.PI * k / 8)).ToArray();

        [Fact]
        public void Spectra()
        {
            // With 8 samples the spectrum has 4 bins, and with 0.5 as the third argument bin 1
            // reads exactly 1.
            double[] spectrum = FFTHelper.Calculate(Cosine, WindowFunctions.Rectangle, 0.5, SpectrumScales.Linear);
            Assert.Equal(new[] { 0, 1.0, 0, 0 }, spectrum.Select(v => Math.Round(v, 9)));
            // The input array is left unchanged by the calculation.
            Assert.Equal(1.0, Cosine[0]);

            double[][] batch = FFTHelper.Calculate(new[] { Cosine, new double[8] }, WindowFunctions.Rectangle, 1, SpectrumScales.Logarithmic);
            // -6.0206 is 20·log10(0.5): with 1 instead of 0.5, the same peak is half as high
            // before conversion.
            Assert.Equal(-6.0206, batch[0][1], 4);
            // An all-zero frame sits at the -140 floor.
            Assert.Equal(-140, batch[1][0]);
            // An undefined window value yields null instead of an exception.
            Assert.Null(FFTHelper.Calculate(new[] { Cosine }, (WindowFunctions)9, 1, SpectrumScales.Linear));

            var values = new[] { 0.1, 0.0, 2.0 };
            FFTHelper.ConvertFromLinearScale(ref values, SpectrumScales.Logarithmic);
            // 0.1 gives 20·log10(0.1) = -20, 0 gives the floor, and 2.0 is capped at 0.
            Assert.Equal(new[] { -20.0, -140, 0 }, values.Select(v => Math.Round(v, 9)));
            Assert.Equal(new[] { 0, 1.0, 1 }, new[] { SpectrumScales.Linear.Min(), SpectrumScales.Linear.Max(), SpectrumScales.Linear.Range() });
            Assert.Equal(140, SpectrumScales.Logarithmic.Range());
            Assert.Throws<NotImplementedException>(() => ((SpectrumScales)5).Max());
        }

        [Fact]
        public void WindowFunctionsAndNames()
        {
            // At the first of 5 samples each window has its edge value, and at the middle sample
            // all of them reach 1.
            Assert.Equal(new[] { 1.0, 0, 0.08, 0.00006 }, Enum.GetValues<WindowFunctions>().Select(f => Math.Round(WindowFunction.Calculate(f, 0, 5), 9)));
            Assert.Equal(new[] { 1.0, 1, 1, 1 }, Enum.GetValues<WindowFunctions>().Select(f => Math.Round(WindowFunction.Calculate(f, 2, 5), 9)));

            var frame = new[] { 2.0, 2, 2, 2, 2 };
            WindowFunction.Calculate(ref frame, WindowFunctions.Hann);
            // Hann scales the 2s by 0, 0.5, 1, 0.5, 0.
            Assert.Equal(new[] { 0, 1.0, 2, 1, 0 }, frame.Select(v => Math.Round(v, 9)));

            Assert.Equal(new[] { "Прямоугольное", "Ханн", "Хэмминг", "Блэкман-Харрис" }, WindowFunction.WindowFunctionNames);
            Assert.All(Enum.GetValues<WindowFunctions>(), f => Assert.Equal(f, WindowFunction.FromString(WindowFunction.ToString(f))));
            // Name matching is exact, so a lowercase name is not found.
            Assert.Throws<NotImplementedException>(() => WindowFunction.FromString("ханн"));
        }
    }
}
