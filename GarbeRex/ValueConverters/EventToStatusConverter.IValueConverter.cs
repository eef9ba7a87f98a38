/*
 * Turns a bound event into its status presentation: an icon name, a colour or a localized
 * accessibility text, chosen by the binding's target type. Convert only dispatches, and each of
 * the three helpers starts from a default and replaces it only for a CalendarEvent whose Type
 * matches. The icon and the text both vary with attendance and unanswered questions. The colour
 * and the text also consider an external registration URL. Nothing is cached, so each binding
 * update recomputes from the event's current properties.
 */
using System;
using System.Globalization;
using RenveVan.Data;
using Localization;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class EventToStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Behaviour depends on the bound property's type: image name, colour or accessibility
            // text. Any other target throws.
            if (targetType.Equals(typeof(ImageSource)))
            {
                // Returns the icon's name as a string rather than a built ImageSource, e.g.
                // "Events_StatusNo".
                return ConvertToImageSource(value);
            }

            if (targetType.Equals(typeof(Color)))
            {
                return ConvertToColor(value);
            }

            if (targetType.Equals(typeof(string)))
            {
                return ConvertToString(value);
            }

            // Reached for any other target type, e.g. a double or object property bound through
            // this converter.
            throw new NotImplementedException();
        }

        private string ConvertToImageSource(object value)
        {
            // This default stays for a null or non-CalendarEvent value, for types other than EVENT
            // and ACTIVITY, and for an EVENT whose Attending is none of the three cases.
            var icon = "Events_TypeDefault";

            var calendarEvent = value as CalendarEvent;
            if (calendarEvent != null)
            {
                // Only EVENT shows attendance; ACTIVITY gets its own icon, and every other type
                // keeps the default.
                if (calendarEvent.Type.Equals("EVENT"))
                {
                    // Case labels are exact and case-sensitive, so "yes" keeps the default icon.
                    switch (calendarEvent.Attending)
                    {
                        case "YES":
                            {
                                // An accepted event with open questions shows the unanswered icon
                                // instead of the plain yes icon.
                                icon = calendarEvent.HasUnansweredQuestions ? "Events_StatusUnanswered" : "Events_StatusYes";
                                break;
                            }

                        case "NO":
                            {
                                icon = "Events_StatusNo";
                                break;
                            }

                        case "UNKNOWN":
                            {
                                icon = "Events_StatusUnknown";
                                break;
                            }
                    }
                }
                else if (calendarEvent.Type.Equals("ACTIVITY"))
                {
                    icon = "Events_TypeActivity";
                }
            }

            return icon;
        }

        private Color ConvertToColor(object value)
        {
            // The default covers every non-EVENT, ACTIVITY included, even though ACTIVITY has its
            // own icon.
            var color = Color.FromHex("#A5ADB5");
            var calendarEvent = value as CalendarEvent;
            if (calendarEvent != null && calendarEvent.Type.Equals("EVENT"))
            {
                // The external-registration grey applies only when the attendance is none of YES,
                // NO or UNKNOWN, because the switch below overwrites it.
                if (!string.IsNullOrEmpty(calendarEvent.RegistrationUrl))
                {
                    color = Color.FromHex("828282");
                }

                // Worked case: an EVENT with a RegistrationUrl and Attending "NO" ends with the NO
                // colour, not the external grey.
                switch (calendarEvent.Attending)
                {
                    case "YES":
                        {
                            color = Color.FromHex("41AD49");
                            break;
                        }

                    case "NO":
                        {
                            color = Color.FromHex("CF1F25");
                            break;
                        }

                    case "UNKNOWN":
                        {
                            color = Color.FromHex("FABF0C");
                            break;
                        }
                }
            }

            return color;
        }

        private string ConvertToString(object value)
        {
            // The default is translated on every call, even when a later branch replaces it.
            // Non-EVENT types, ACTIVITY included, are spoken as having no information.
            var result = Localize.Translate("EventToStatusConverter.Accessibility.NoInformation");
            var calendarEvent = value as CalendarEvent;
            if (calendarEvent != null && calendarEvent.Type.Equals("EVENT"))
            {
                // As with the colour, the external text survives only when the attendance matches
                // no case below.
                if (!string.IsNullOrEmpty(calendarEvent.RegistrationUrl))
                {
                    result = Localize.Translate("EventToStatusConverter.Accessibility.External");
                }

                // Worked case: with a RegistrationUrl and Attending "UNKNOWN", the Unknown text
                // replaces the External one.
                switch (calendarEvent.Attending)
                {
                    case "YES":
                        {
                            // Keep these states in step with ConvertToImageSource so the spoken
                            // status matches the icon.
                            result = calendarEvent.HasUnansweredQuestions ? Localize.Translate("EventToStatusConverter.Accessibility.AttendingUnanswered") : Localize.Translate("EventToStatusConverter.Accessibility.Attending");
                            break;
                        }

                    case "NO":
                        {
                            result = Localize.Translate("EventToStatusConverter.Accessibility.NotAttending");
                            break;
                        }

                    case "UNKNOWN":
                        {
                            result = Localize.Translate("EventToStatusConverter.Accessibility.Unknown");
                            break;
                        }
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings work, because a binding that writes a value back throws here.
            throw new NotImplementedException();
        }
    }
}
