/*
 * Converts "year-month-day" strings to a three-item collection of day, abbreviated month name and
 * year, and back. Month names come from the current culture when the converter is constructed, not
 * from the culture argument. Year 1000 stands for an unknown year in both directions, and the em
 * dash marks an empty item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public class NullableDateConverter : IValueConverter
    {
        /// <summary>
        /// Shown for each missing part, and rejected as a day or month by ConvertBack.
        /// </summary>
        public const string EMPTY_COMPONENT = "—";

        /// <summary>
        /// Keys are abbreviated month names and values are "01" to "12"; Add throws if the culture
        /// repeats an abbreviation.
        /// </summary>
        internal Dictionary<string, string> Months { get; set; }

        /// <summary>
        /// When false, missing or malformed input converts to null instead of three empty items.
        /// </summary>
        bool AllowEmpty { get; set; }

        public NullableDateConverter(bool allowEmpty = false)
        {
            AllowEmpty = allowEmpty;
            Months = new Dictionary<string, string>();

            for (int i = 1; i <= 12; i++)
            {
                // Maps each current-culture abbreviated month name to its two-digit number, e.g.
                // "Jan" to "01"; unlike the names' first three letters, these are distinct (French
                // "juin" and "juil.").
                Months.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(i), i < 10 ? "0" + i : "" + i);
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A new collection is built on each call, so callers never share or mutate one
            // instance.
            ObservableCollection<object> emptyDate = new ObservableCollection<object>() { EMPTY_COMPONENT, EMPTY_COMPONENT, EMPTY_COMPONENT };

            if (value == null)
            {
                if (!AllowEmpty)
                {
                    return null;
                }

                return emptyDate;
            }

            string stringValue = value as string;
            // Example: "1000-03-15" splits into three parts and gives ["15", the March
            // abbreviation, "—"].
            var dateParts = stringValue.Split('-');

            if (dateParts.Length != 3)
            {
                if (!AllowEmpty)
                {
                    return null;
                }

                return emptyDate;
            }

            string day = dateParts[2];
            string month = string.Empty;

            // The reverse lookup needs the exact two-digit value; "3" or "13" leaves the month an
            // empty string.
            foreach (KeyValuePair<string, string> currentMonth in Months)
            {
                if (currentMonth.Value.Equals(dateParts[1]))
                {
                    month = currentMonth.Key;
                    break;
                }
            }

            string year = dateParts[0];
            if (year.Equals("1000"))
            {
                year = EMPTY_COMPONENT;
            }

            return new ObservableCollection<object>() { day, month, year };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ObservableCollection<object> date = value as ObservableCollection<object>;
            if (date == null || date.Count != 3)
            {
                return null;
            }

            string day = (string)date[0];
            string month = (string)date[1];

            // Without a day or month there is no date, so null is returned.
            if (day.Equals(EMPTY_COMPONENT) || month.Equals(EMPTY_COMPONENT))
            {
                return null;
            }

            // An abbreviation not in Months throws KeyNotFoundException, including the empty month
            // that Convert produces for an unmatched number.
            month = Months[month];

            string year;
            int yearValue;

            // A non-numeric year, such as the em dash, is stored as "1000", which Convert turns
            // back into the dash.
            if (Int32.TryParse((string)date[2], out yearValue))
            {
                year = (string)date[2];
            }
            else
            {
                year = "1000";
            }

            // The day is passed through as is, e.g. ["15", March abbreviation, "—"] gives
            // "1000-03-15".
            return year + "-" + month + "-" + day;
        }
    }
}
