/*
 * Stores the search history as one preference string, joining entries with newlines on write and
 * splitting on read.
 */
using System.Collections.Generic;
using Xamarin.Essentials;

namespace RenveVan.Helpers
{
    public static class Settings
    {
        const string SearchHistorySettingsKey = "search_history";
        static readonly string SearchHistorySettingsDefault = string.Empty;

        public static string[] SearchHistory
        {
            get
            {
                // Nothing stored, or an empty string, yields an empty array rather than one empty
                // entry.
                string value = Preferences.Get(SearchHistorySettingsKey, SearchHistorySettingsDefault);
                if (string.IsNullOrEmpty(value))
                {
                    return new List<string>().ToArray();
                }
                else
                {
                    return value.Split('\n');
                }
            }
            set
            {
                // An entry containing a newline would come back as several entries. An empty array
                // is stored as an empty string and reads back as an empty array.
                Preferences.Set(SearchHistorySettingsKey, string.Join("\n", value));
            }
        }

    }
}
