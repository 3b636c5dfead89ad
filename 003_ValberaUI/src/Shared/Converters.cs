/*
 * Static value converters for XAML bindings, built from lambdas: comparisons that give a bool,
 * tests that map a value to Visible or Collapsed, and a Stream-to-Uri converter that writes a
 * temporary file.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Data;
using LambdaConverters;
using Valbera.Integration;

namespace Valbera.UI.Shared
{
    static class Converters
    {
        /// <summary>
        /// Both sides are typed object, so == compares references: two separately boxed equal
        /// numbers give false.
        /// </summary>
        public static readonly IValueConverter IsSame = ValueConverter.Create<object, bool, object>(
            f => f.Value == f.Parameter);

        public static readonly IValueConverter IsMoreThan = ValueConverter.Create<int, bool, int>(
            e => e.Value > e.Parameter);

        public static readonly IValueConverter VisibleIfNotNull = ValueConverter.Create<object, Visibility>(
            e => e.Value != null ? Visibility.Visible : Visibility.Collapsed);

        /// <summary>
        /// Only non-empty strings are Visible; any non-string value, such as an int 5, collapses.
        /// </summary>
        public static readonly IValueConverter VisibleIfNotNullOrEmptyString = ValueConverter.Create<object, Visibility>(
           e =>(e.Value !=null && e.Value is string s && string.IsNullOrEmpty(s)==false )? Visibility.Visible : Visibility.Collapsed);

        public static readonly IValueConverter VisibleIfNull = ValueConverter.Create<object, Visibility>(
            e => e.Value == null ? Visibility.Visible : Visibility.Collapsed);

        /// <summary>
        /// Visible for 0 and above; -1 or lower collapses.
        /// </summary>
        public static readonly IValueConverter VisibleIfNotSelected = ValueConverter.Create<int, Visibility>(
            e => e.Value > -1 ? Visibility.Visible : Visibility.Collapsed);

        public static readonly IValueConverter VisibleIfTrue = ValueConverter.Create<bool, Visibility>(
            e => e.Value ? Visibility.Visible : Visibility.Collapsed);

        /// <summary>
        /// A media stream as a file the media player can open: copied from its start into the temporary folder.
        /// </summary>
        public static readonly IValueConverter StreamToFileUri = ValueConverter.Create<Stream, Uri>(e =>
        {
            if (e.Value == null) return null;
            var path = IntegrationUtils.GetNamedTempFilePath("Preview", "");
            // Non-seekable streams are copied from wherever their position currently stands.
            if (e.Value.CanSeek) e.Value.Position = 0;
            // The file is disposed here, but the source stream is left open and positioned at its
            // end.
            using (var file = File.Create(path)) e.Value.CopyTo(file);
            return new Uri(path);
        });
    }
}
