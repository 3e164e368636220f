/*
 * Boxes an enum value as its underlying integral type, so an int-backed enum yields an int.
 */
using System;

namespace LANTAVEX.Extensions
{
    public static class EnumExtensions
    {
        public static object CastToUnderlyingType(this Enum value)
        {
            return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
        }
    }
}
