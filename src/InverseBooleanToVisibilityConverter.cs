/*
 * Converts a boolean to Visibility with the sense reversed: true collapses the element and false
 * shows it. Any target type other than Visibility throws, and back-conversion is not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace GalsaRex
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    class InverseBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (targetType != typeof(Visibility))
                throw new InvalidOperationException("The target must be Visibility");


            return (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
