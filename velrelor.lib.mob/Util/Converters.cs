/*
 * Supplies Xamarin.Forms binding converters: one between an amount and its text in an entry, and
 * three that turn a value into a bool. The bool converters treat a value of the wrong type as
 * false or blank rather than failing. The two string converters work only toward the view.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace velrelor.lib.mob.Util
{
    /// <summary>
    /// Shows an amount as text and takes back what the user types when it is blank or a number;
    /// other text leaves the amount as it was.
    /// </summary>
    public class DoubleNullToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null shows as an empty box; other values use their own ToString, not the culture
            // argument.
            return value == null ? "" : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            double number;
            // Parsing follows the binding's culture, so "1,5" passes under a comma-decimal
            // culture; a null value counts as blank and returns "".
            if (string.IsNullOrWhiteSpace(text) || double.TryParse(text, NumberStyles.Any, culture, out number))
            {
                return text ?? "";
            }
            // Binding.DoNothing leaves the source as it was, so typing "abc" keeps the last
            // accepted amount.
            return Binding.DoNothing;
        }
    }

    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything but a true bool, null included, gives true.
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Negation is its own inverse, so both directions share one body.
            return Convert(value, targetType, parameter, culture);
        }
    }

    public class StringNotBlankConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value becomes null through the as cast, so it counts as blank.
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class StringBlankConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
