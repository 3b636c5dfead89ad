/*
 * A one-way converter that collapses the target for null or an empty string and shows it for
 * anything else, including whitespace and non-string values. Because it is also its own markup
 * extension, XAML can use it inline without declaring a resource.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace CroplandWpf.Converters
{
    public class NullToVisibilityConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null || value as string == "" ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("NullToVisibilityConverter does not support ConvertBack method.");
        }

        /// <summary>
        /// Returns itself, so each inline use in XAML works with its own instance.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
