/*
 * Binding converter for the upgrade button text: a positive int gives "OPPGRADER *", and null,
 * zero or a negative value give "VELG". Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obnoria.Converters
{
    /// <summary>
    /// Utvider tekst på upgrade knappen slik at det virker som en lenke ved aktuelle videoer.
    /// </summary>
    public class UpgradeToButtonTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return "VELG";

            // The unboxing cast throws InvalidCastException for any non-null value that is not a
            // boxed int.
            var val = (int) value;
            if(val > 0)
                return "OPPGRADER *";
            
            return "VELG";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
