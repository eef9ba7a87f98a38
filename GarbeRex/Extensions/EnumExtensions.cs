using System;

namespace GarbeRex.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The value declared after this one; the last value wraps around to the first.
        /// </summary>
        public static T Next<T>(this T value) where T : struct, Enum
        {
            T[] values = (T[])Enum.GetValues(typeof(T));
            return values[(Array.IndexOf(values, value) + 1) % values.Length];
        }
    }
}
