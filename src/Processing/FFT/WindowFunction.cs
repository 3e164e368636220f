/*
 * Supplies window weights for spectrum calculation and maps each window kind to and from a Russian
 * display name. The array overload multiplies samples in place and uses the array length as the
 * frame size. The per-sample overload returns one weight for code that applies it itself.
 */
using System;

namespace LANTAVEX.Processing.FFT
{
    public static class WindowFunction
    {
        public static string ToString(WindowFunctions func)
        {
            switch (func)
            {
                case WindowFunctions.Rectangle:
                    return "Прямоугольное";
                case WindowFunctions.Hann:
                    return "Ханн";
                case WindowFunctions.Hamming:
                    return "Хэмминг";
                case WindowFunctions.BlackmannHarris:
                    return "Блэкман-Харрис";
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Accepts only the exact names ToString produces, so every entry of WindowFunctionNames
        /// converts back. Any other string throws NotImplementedException.
        /// </summary>
        public static WindowFunctions FromString(string str)
        {
            switch (str)
            {
                case "Прямоугольное":
                    return WindowFunctions.Rectangle;
                case "Ханн":
                    return WindowFunctions.Hann;
                case "Хэмминг":
                    return WindowFunctions.Hamming;
                case "Блэкман-Харрис":
                    return WindowFunctions.BlackmannHarris;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Filled by ToString in the order of the four window kinds, so a chosen entry can be
        /// turned back into its kind with FromString.
        /// </summary>
        public static string[] WindowFunctionNames = new string[]
        {
            ToString(WindowFunctions.Rectangle),
            ToString(WindowFunctions.Hann),
            ToString(WindowFunctions.Hamming),
            ToString(WindowFunctions.BlackmannHarris)
        };

        public static double Calculate(WindowFunctions func, int n, int frameSize)
        {
            switch (func)
            {
                case WindowFunctions.Rectangle:
                    return RectangleWindow(n, frameSize);
                case WindowFunctions.Hann:
                    return HannWindow(n, frameSize);
                case WindowFunctions.Hamming:
                    return HammingWindow(n, frameSize);
                case WindowFunctions.BlackmannHarris:
                    return BlackmannHarrisWindow(n, frameSize);
                default:
                    throw new NotImplementedException();
            }
        }

        public static void Calculate(ref double[] array, WindowFunctions func)
        {
            switch (func)
            {
                case WindowFunctions.Rectangle:
                    for (int n = 0; n < array.Length; n++) array[n] *= RectangleWindow(n, array.Length);
                    break;
                case WindowFunctions.Hann:
                    for (int n = 0; n < array.Length; n++) array[n] *= HannWindow(n, array.Length);
                    break;
                case WindowFunctions.Hamming:
                    for (int n = 0; n < array.Length; n++) array[n] *= HammingWindow(n, array.Length);
                    break;
                case WindowFunctions.BlackmannHarris:
                    for (int n = 0; n < array.Length; n++) array[n] *= BlackmannHarrisWindow(n, array.Length);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public static double RectangleWindow(int n, int frameSize)
        {
            return 1.0;
        }

        /// <summary>
        /// The cosine windows divide by frameSize - 1, which makes them symmetric, so the first and
        /// last samples get the same weight. Hamming gives 0.08 at both ends and 1 in the middle of
        /// an odd frame. Hann with frameSize 5 gives 0, 0.5, 1, 0.5, 0.
        /// </summary>
        public static double HammingWindow(int n, int frameSize)
        {
            return 0.54 - 0.46 * Math.Cos(2 * Math.PI * n / (frameSize - 1));
        }

        public static double HannWindow(int n, int frameSize)
        {
            return 0.5 * (1 - Math.Cos(2 * Math.PI * n / (frameSize - 1)));
        }

        /// <summary>
        /// The four terms nearly cancel at the ends, which leaves a weight of 0.00006 at n = 0 and
        /// 1 at the centre of an odd frame.
        /// </summary>
        public static double BlackmannHarrisWindow(int n, int frameSize)
        {
            return 0.35875 - 0.48829 * Math.Cos(2 * Math.PI * n / (frameSize - 1)) +
                     0.14128 * Math.Cos(4 * Math.PI * n / (frameSize - 1)) -
                     0.01168 * Math.Cos(6 * Math.PI * n / (frameSize - 1));
        }
    }
}
