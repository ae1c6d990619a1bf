/*
 * Turns the identify-LED status into a localized toggle-button caption: 0 gives the ON caption and
 * 1 gives the OFF caption.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace GalsaRex
{
    [ValueConversion(typeof(uint), typeof(string))]
    public class LEDStatusToStringConverter : IValueConverter
    {
        //
        // Summary:
        //     Converts a value.
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed uint; a boxed int or any other type makes this unboxing
            // cast throw.
            uint status = (uint)value;
            switch (status)
            {
                case 0:
                    return WDLocale.LocaleMgr.Instance.LookupString("TOGGLEIDENTIFYLED_ON_btn");

                case 1:
                    return WDLocale.LocaleMgr.Instance.LookupString("TOGGLEIDENTIFYLED_OFF_btn");
            }
            // Any status other than 0 or 1 falls back to the ON caption, the same as 0.
            return WDLocale.LocaleMgr.Instance.LookupString("TOGGLEIDENTIFYLED_ON_btn");
        }
        //
        // Summary:
        //     Converts a value.
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
