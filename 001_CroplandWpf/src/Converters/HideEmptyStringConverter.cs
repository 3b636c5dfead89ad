/*
 * A one-way converter that collapses the target when the value is null or an empty string and
 * shows it otherwise. Non-string values are treated as null, so they collapse as well.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CroplandWpf.Converters
{
    public class HideEmptyStringConverter : IValueConverter
    {
        public object Convert(object value, Type type, object parameter, CultureInfo culture)
        {
            string stringValue = value as string;
            return string.IsNullOrEmpty(stringValue) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
