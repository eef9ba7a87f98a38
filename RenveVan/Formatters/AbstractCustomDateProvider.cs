/*
 * Formats DateTime values with a translated composite pattern, supplying the day number and a
 * locale-dependent day suffix. Subclasses choose the pattern through GetLocalizedFormat. Passed as
 * the provider to string.Format, which calls GetFormat and then Format.
 */
using System;
using System.Linq;
using Localization;

namespace RenveVan.Formatters
{
    public abstract class AbstractCustomDateProvider : IFormatProvider, ICustomFormatter
    {
        public abstract string GetLocalizedFormat();

        /// <summary>
        /// Hands itself out only when ICustomFormatter is requested, which is how string.Format
        /// routes each argument to Format.
        /// </summary>
        public object GetFormat(Type formatType)
        {
            return formatType == typeof(ICustomFormatter) ? this : null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // Any argument that is not a DateTime, including null, throws NotSupportedException.
            if (!(arg is DateTime))
                throw new NotSupportedException();

            DateTime date = (DateTime) arg;
            string daySuffix = "";

            // German locales get a trailing dot, so 5 becomes "5.". English locales get ordinals:
            // 11, 12 and 13 take "th" before the last-digit rule, so 21 gives "st" and 22 gives
            // "nd". Other locales get no suffix.
            if (Localize.Locale.StartsWith("de", StringComparison.InvariantCulture))
            {
                daySuffix = ".";
            }
            else if (Localize.Locale.StartsWith("en", StringComparison.InvariantCulture))
            {
                if (new[] {11, 12, 13}.Contains(date.Day))
                {
                    daySuffix = "th";
                }
                else if (date.Day % 10 == 1)
                {
                    daySuffix = "st";
                }
                else if (date.Day % 10 == 2)
                {
                    daySuffix = "nd";
                }
                else if (date.Day % 10 == 3)
                {
                    daySuffix = "rd";
                }
                else
                {
                    daySuffix = "th";
                }
            }

            // The pattern may use {0} for the date with its own format string, {1} for the day
            // number and {2} for the suffix. The incoming format argument is ignored.
            return string.Format(GetLocalizedFormat(), arg, date.Day, daySuffix);

        }
    }
}
