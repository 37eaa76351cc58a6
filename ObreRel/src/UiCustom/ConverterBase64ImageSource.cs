/*
 * Converts a base64 string from a binding into an ImageSource, and gives no image for null;
 * converting back is not supported.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace ObreRel.UiCustom
{
    public class ConverterBase64ImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var photo = (string)value;

            if (photo == null)
                return null;

            // Text that is not valid base64 throws FormatException here.
            var imageBytes = System.Convert.FromBase64String(photo);

            // The factory opens a fresh stream over the same bytes each time the image is loaded.
            return ImageSource.FromStream(() => new MemoryStream(imageBytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
