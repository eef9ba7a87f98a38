/*
 * Builds a member's accessibility text as a comma-joined list. The parameter is a comma-separated
 * set of options: nameFunctionCode, club, infoLine, motto and birthday. Output order is fixed by
 * the code, whatever order the options are given in, and a value that is not a Member gives an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using RenveVan.Data;
using Localization;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class MemberCardConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = new List<string>();

            var member = value as Member;
            if (member != null)
            {
                List<string> parameters = new List<string>();

                string parameterString = parameter as string;
                if (parameterString != null)
                {
                    // The options are compared exactly, so "club, motto" yields " motto", which
                    // matches nothing; write them without spaces.
                    parameters = new List<string>(parameterString.Split(','));
                }

                if (parameters.Contains("nameFunctionCode"))
                {
                    result.Add(member.NameAndFunctionCode);
                }
                else
                {
                    // Always show name.
                    result.Add(member.Name);
                }

                if (parameters.Contains("club"))
                {
                    // A null club or empty FullName adds nothing.
                    string club = member.Club?.FullName;
                    if (!string.IsNullOrEmpty(club))
                    {
                        result.Add(club);
                    }
                }

                if (parameters.Contains("infoLine") && !string.IsNullOrEmpty(member.InfoLine))
                {
                    result.Add(member.InfoLine);
                }

                if (parameters.Contains("motto") && !string.IsNullOrEmpty(member.Motto))
                {
                    result.Add(Localize.Translate("Person.Accessibility.Motto") + " " + member.Motto);
                }

                // A shown info line replaces the birthday: the birthday is added only when
                // infoLine was not requested or the member has no info line.
                if (!parameters.Contains("infoLine") || string.IsNullOrEmpty(member.InfoLine))
                {
                    if (parameters.Contains("birthday"))
                    {
                        // Uses a fixed day.month.year pattern, whatever the culture; a null
                        // Birthday adds nothing.
                        string birthday = member.Birthday?.ToString("dd.MM.yyyy");
                        if (!string.IsNullOrEmpty(birthday))
                        {
                            result.Add(Localize.Translate("Person.Accessibility.DateOfBirth") + " " + birthday);
                        }
                    }
                }
            }

            // Example: options "club,birthday" give the name, the club's full name, and the
            // translated date-of-birth label followed by the date.
            return String.Join(", ", result);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
