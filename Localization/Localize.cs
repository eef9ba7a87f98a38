using System;
using System.Globalization;
using Localization.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Localization
{
    /// <summary>
    /// Looks up the texts of AppResources for the current UI culture.
    /// </summary>
    public static class Localize
    {
        /// <summary>
        /// Name of the current UI culture, e.g. "de-CH"; "en" for the invariant culture.
        /// </summary>
        public static string Locale
        {
            get
            {
                var name = (AppResources.Culture ?? CultureInfo.CurrentUICulture).Name;
                return name.Length < 2 ? "en" : name;
            }
        }

        /// <summary>
        /// Returns the text of the key; also callable as "Scanner.Torch".Translate(). An unknown
        /// key throws an ArgumentException.
        /// </summary>
        public static string Translate(this string key)
        {
            return AppResources.ResourceManager.GetString(key, AppResources.Culture)
                ?? throw new ArgumentException($"Key '{key}' was not found in resources.", nameof(key));
        }
    }

    /// <summary>
    /// XAML markup extension: {l10n:Translate Key} or {l10n:Translate Text=Key}.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        /// <summary>
        /// The translated text; the service provider is not used and may be null.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Localize.Translate(Text);
        }
    }
}
