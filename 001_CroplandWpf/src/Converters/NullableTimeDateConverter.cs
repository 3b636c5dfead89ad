/*
 * Converts a nullable date to short date text and back. It gives empty text for null, and null for
 * text that is missing or does not parse.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CroplandWpf.Converters
{
    public class NullableTimeDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws for a value that is neither null nor a DateTime.
            return ((DateTime?)value)?.ToShortDateString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string stringValue = value?.ToString();

            // Both directions use the current thread culture rather than the culture argument.
            if (stringValue != null && DateTime.TryParse(stringValue, out var dateTime))
            {
                return dateTime;
            }

            return null;
        }
    }
}
