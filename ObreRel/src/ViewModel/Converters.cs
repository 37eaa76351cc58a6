/*
 * Value converters the task pages declare in their resources.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObreRel.ViewModel
{
    /// <summary>
    /// Between a float progress or rating and a 0-100 slider, both ways rounded to a step given as
    /// the parameter (10 gives 0, 10, 20 ... 100), so that a page writing the slider's raw value
    /// back settles on the step.
    /// </summary>
    public class FloatToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return 0d;
            return (double)(float)ConvertBack(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val = System.Convert.ToDouble(value, culture);
            double step = 1;
            if (parameter != null)
                double.TryParse(parameter.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out step);
            if (step > 0)
                val = Math.Round(val / step) * step;
            return (float)val;
        }
    }

    /// <summary>
    /// A date for a control that takes a DateTimeOffset, and back.
    /// </summary>
    public class DateTimeToDateTimeOffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime date)
                return new DateTimeOffset(date);
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTimeOffset offset)
                return offset.DateTime;
            return value;
        }
    }

    /// <summary>
    /// The time of day of a date for a time picker, and back onto today's date.
    /// </summary>
    public class DateTimeToTimeSpanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime date)
                return date.TimeOfDay;
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TimeSpan time)
                return DateTime.Today.Add(time);
            return value;
        }
    }
}
