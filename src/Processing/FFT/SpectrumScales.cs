/*
 * Two choices for the spectrum axis scale: linear or logarithmic.
 */
namespace LANTAVEX.Processing.FFT
{
    public enum SpectrumScales
    {
        Linear,
        Logarithmic
    }
}
