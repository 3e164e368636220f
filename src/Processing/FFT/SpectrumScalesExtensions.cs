/*
 * Gives the fixed value bounds of each spectrum scale: 0 to 1 for linear and -140 to 0 for
 * logarithmic. Range is their difference, 1 and 140. FFTHelper clamps decibel spectra to the
 * logarithmic bounds, and any other scale value throws NotImplementedException.
 */
using System;

namespace LANTAVEX.Processing.FFT
{
    public static class SpectrumScalesExtensions
    {
        private const double LogarithmicMin = -140.0;
        private const double LogarithmicMax = 0.0;
        /// <summary>
        /// Derived from the bounds at compile time, so changing a bound changes the range with it.
        /// </summary>
        private const double LogarithmicRange = LogarithmicMax - LogarithmicMin;

        private const double LinearMin = 0.0;
        private const double LinearMax = 1.0;
        private const double LinearRange = LinearMax - LinearMin;

        public static double Min(this SpectrumScales scale)
        {
            switch (scale)
            {
                case SpectrumScales.Linear:
                    return LinearMin;
                case SpectrumScales.Logarithmic:
                    return LogarithmicMin;
                default:
                    throw new NotImplementedException();
            }
        }

        public static double Max(this SpectrumScales scale)
        {
            switch (scale)
            {
                case SpectrumScales.Linear:
                    return LinearMax;
                case SpectrumScales.Logarithmic:
                    return LogarithmicMax;
                default:
                    throw new NotImplementedException();
            }
        }

        public static double Range(this SpectrumScales scale)
        {
            switch (scale)
            {
                case SpectrumScales.Linear:
                    return LinearRange;
                case SpectrumScales.Logarithmic:
                    return LogarithmicRange;
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
