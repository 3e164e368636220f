/*
 * Turns sample frames into single-sided amplitude spectra. Each frame is copied, windowed,
 * transformed with alglib's real FFT, divided by the caller's divider and optionally converted to
 * clamped decibels. The jagged overload runs the frames in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;

namespace LANTAVEX.Processing.FFT
{
    public static class FFTHelper
    {
        /// <summary>
        /// Rows are processed in parallel, but each result lands at its own index. An exception in
        /// any row is logged, and the whole call returns null.
        /// </summary>
        public static double[][] Calculate(double[][] array, WindowFunctions windowFunc, double divider, SpectrumScales scale)
        {
            var result = new double[array.Length][];

            try
            {
                ParallelOptions po = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
                Parallel.For(0, array.Length, po, (i) =>
                {
                    result[i] = Calculate(array[i], windowFunc, divider, scale);
                    po.CancellationToken.ThrowIfCancellationRequested();
                });
                return result;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
                return null;
            }
        }

        public static double[] Calculate(double[] array, WindowFunctions windowFunc, double divider, SpectrumScales scale)
        {
            var bufferCopy = new double[array.Length];
            array.CopyTo(bufferCopy, 0);

            // Применить оконную функцию
            WindowFunction.Calculate(ref bufferCopy, windowFunc);

            // Вычислить
            var dBuffer = Calculate(bufferCopy);

            // Поделить на делитель
            for (int i = 0; i < dBuffer.Length; i++)
                dBuffer[i] /= divider;

            // Сконвертировать линейный спектр в требуемый масштаб
            ConvertFromLinearScale(ref dBuffer, scale);

            return dBuffer;
        }

        public static double[] Calculate(double[] buffer)
        {
            int n = buffer.Length;
            // Keeps bins 0 to n/2 - 1, so n = 8 gives four bins and the Nyquist bin is dropped.
            // Dividing by n makes a constant input of 1 give 1 at bin 0.
            double[] spectrum = new double[n / 2];

            alglib.complex[] f = new alglib.complex[n];
            alglib.fft.fftr1d(buffer, n, ref f);

            for (int k = 0; k < n / 2; k++)
            {
                spectrum[k] = Math.Sqrt(Math.Pow(f[k].x, 2) + Math.Pow(f[k].y, 2)) / n;
            }

            return spectrum;
        }

        public static void ConvertFromLinearScale(ref double[] buffer, SpectrumScales spectrumScale)
        {
            switch (spectrumScale)
            {
                case SpectrumScales.Linear:
                    break;
                case SpectrumScales.Logarithmic:
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        // Magnitudes become decibels, so 0.1 becomes -20, and are then clamped to
                        // the logarithmic bounds. A zero magnitude gives negative infinity, which
                        // clamps to the minimum. Linear values are left unclamped.
                        buffer[i] = 20 * Math.Log10(buffer[i]);
                        if (buffer[i] < SpectrumScales.Logarithmic.Min()) buffer[i] = SpectrumScales.Logarithmic.Min();
                        else if (buffer[i] > SpectrumScales.Logarithmic.Max()) buffer[i] = SpectrumScales.Logarithmic.Max();
                    }
                    break;
            }
        }
    }
}
