/*
 * Treats two doubles as equal when they differ by strictly less than tolerance.
 */
using System;

namespace LANTAVEX.Extensions
{
    public static class DoubleExtensions
    {
        public static bool Equals(this double left, double right, double tolerance)
        {
            return Math.Abs(left - right) < tolerance;
        }
    }
}
