/*
 * Supplies the month-and-day pattern, looked up by translation key, to the base formatter.
 */
using Localization;

namespace RenveVan.Formatters
{
    public class CustomMonthDayDateProvider : AbstractCustomDateProvider
    {
        public override string GetLocalizedFormat()
        {
            return Localize.Translate("Format.CustomDate.MonthDay");
        }
    }
}
