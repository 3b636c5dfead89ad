// Stands in for the LambdaConverters package (not served here): ValueConverter.Create with the
// Value and Parameter that 003 Shared/Converters.cs reads, returning a working IValueConverter.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LambdaConverters
{
    public class ValueConverterArgs<T>
    {
        public T Value { get; internal set; }
    }

    public class ValueConverterArgs<T, TParam> : ValueConverterArgs<T>
    {
        public TParam Parameter { get; internal set; }
    }

    public static class ValueConverter
    {
        public static IValueConverter Create<TInput, TOutput>(Func<ValueConverterArgs<TInput>, TOutput> convertFunction)
        {
            return new Converter((value, parameter, culture) =>
                convertFunction(new ValueConverterArgs<TInput> { Value = Cast<TInput>(value, culture) }));
        }

        public static IValueConverter Create<TInput, TOutput, TParam>(Func<ValueConverterArgs<TInput, TParam>, TOutput> convertFunction)
        {
            return new Converter((value, parameter, culture) =>
                convertFunction(new ValueConverterArgs<TInput, TParam>
                {
                    Value = Cast<TInput>(value, culture),
                    Parameter = Cast<TParam>(parameter, culture)
                }));
        }

        private static T Cast<T>(object value, CultureInfo culture)
        {
            if (value is T t) return t;
            if (value == null || value == DependencyProperty.UnsetValue) return default(T);
            return (T)System.Convert.ChangeType(value, typeof(T), culture);
        }

        private class Converter : IValueConverter
        {
            private readonly Func<object, object, CultureInfo, object> _convert;

            public Converter(Func<object, object, CultureInfo, object> convert)
            {
                _convert = convert;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => _convert(value, parameter, culture);

            /// <summary>
            /// Converting back always throws NotSupportedException here, because Create takes only
            /// a convert function; LambdaConverters' Create also accepts an optional convert-back
            /// function.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }
    }
}
