/*
 * Four FFT window choices, each with a Russian display name in its Description attribute.
 */
using System.ComponentModel;

namespace LANTAVEX.Processing.FFT
{
    public enum WindowFunctions
    {
        [Description("Прямоугольное")]
        Rectangle,
        [Description("Ханн")]
        Hann,
        [Description("Хэмминг")]
        Hamming,
        [Description("Блэкман-Харрис")]
        BlackmannHarris
    }
}
