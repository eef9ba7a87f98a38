/*
 * Chooses image transformations for a member photo: always a circle crop, with sepia added for
 * inactive members.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using RenveVan.Data;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class PhotoTransformationsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A new list is built for every call, so bindings never share one instance.
            var transformations = new List<ITransformation>()
            {
                new CircleTransformation()
            };

            var member = value as Member;
            // Sepia applies only to inactive members whose Type is exactly "MEMBER"; any other
            // value gets the circle alone.
            if (member != null && !member.Active && member.Type == "MEMBER")
            {
                transformations.Add(new SepiaTransformation());
            }

            return transformations;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
