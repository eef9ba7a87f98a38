/*
 * Builds the three picker columns (days, months, years) whose joint selection
 * NullableDateConverter turns into a date and back. When allowed, a column begins with the
 * converter's empty marker, so that part can be left unset.
 */
using System;
using System.Collections.ObjectModel;
using GarbeRex.ValueConverters;
using Syncfusion.SfPicker.XForms;

namespace GarbeRex.Controls
{
    /// <summary>
    /// Day / month / year picker whose selection is the three-part collection that
    /// NullableDateConverter reads and writes; "—" stands for a value left empty.
    /// </summary>
    public class NullableDatePicker : SfPicker
    {
        public NullableDatePicker(int minYear, int maxYear, bool allowEmptyDate, bool allowEmptyYear)
        {
            var days = new ObservableCollection<object>();
            var months = new ObservableCollection<object>();
            var years = new ObservableCollection<object>();
            // The empty marker goes at the top of both the day and month columns, so index 0
            // stands for "empty" there; allowEmptyYear adds it to the year column alone.
            if (allowEmptyDate)
            {
                days.Add(NullableDateConverter.EMPTY_COMPONENT);
                months.Add(NullableDateConverter.EMPTY_COMPONENT);
            }
            if (allowEmptyYear)
                years.Add(NullableDateConverter.EMPTY_COMPONENT);

            // Days are always 01 to 31, whatever the month, so "31" is offered even for a
            // thirty-day month.
            for (int day = 1; day <= 31; day++)
                days.Add(day.ToString("00"));
            foreach (string month in new NullableDateConverter().Months.Keys)
                months.Add(month);
            // Years run from maxYear down to minYear, so the newest year comes first, right after
            // any empty marker.
            for (int year = maxYear; year >= minYear; year--)
                years.Add(year.ToString());

            ItemsSource = new ObservableCollection<object> { days, months, years };
        }
    }
}
