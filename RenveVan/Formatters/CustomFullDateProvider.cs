/*
 * Supplies the full-date pattern, looked up by translation key, to the base formatter.
 */
using Localization;

namespace RenveVan.Formatters
{
    public class CustomFullDateProvider : AbstractCustomDateProvider
    {
        public override string GetLocalizedFormat()
        {
            return Localize.Translate("Format.CustomDate.Full");
        }
    }
}
