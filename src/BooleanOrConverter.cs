/*
 * ORs every bool among the multi-binding inputs and skips non-bool values such as
 * DependencyProperty.UnsetValue, so [true, UnsetValue] gives true and an empty array gives false;
 * conversion is one-way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GalsaRex
{
    public class BooleanOrConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;
            foreach (object value in values)
            {
                if (value is bool)
                    result |= System.Convert.ToBoolean(value);
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
