using System;
using System.Globalization;
using RenveVan.Data;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public class SocialActivityIconConverter : IValueConverter
    {
        /// <summary>
        /// Maps a social activity's category id to an icon name; a value that is not a
        /// SocialActivity gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string iconName = null;

            var socialActivity = value as SocialActivity;
            if (socialActivity != null)
            {
                // Only the listed ids get a specific icon; for example, 96 gives
                // "Activity_ChildhoodCancer", while 4, 7 to 92 and any other id give the generic
                // icon.
                switch (socialActivity.Category.Id)
                {
                    case 1: // Family
                        iconName = "Activity_Family";
                        break;
                    case 2: // Youth
                        iconName = "Activity_Youth";
                        break;
                    case 3: // Research
                        iconName = "Activity_Research";
                        break;
                    case 5: // Culture
                        iconName = "Activity_Culture";
                        break;
                    case 6: // Sport
                        iconName = "Activity_Sport";
                        break;
                    case 93: // Diabetes
                        iconName = "Activity_Diabetes";
                        break;
                    case 94: // Environment
                        iconName = "Activity_Environment";
                        break;
                    case 95: // Hunger
                        iconName = "Activity_Hunger";
                        break;
                    case 96: // Childhood Cancer
                        iconName = "Activity_ChildhoodCancer";
                        break;
                    case 97: // Vision
                        iconName = "Activity_Vision";
                        break;
                    // Case 4 shares the default branch, so listing it changes nothing.
                    case 4: // Rest of the activities
                    default:
                        iconName = "Activity_Generic";
                        break;
                }
            }

            return iconName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
