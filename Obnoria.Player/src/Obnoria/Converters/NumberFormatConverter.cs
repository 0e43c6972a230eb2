/*
 * One-way value converter that turns a number into text using the NumberFormat format string.
 * Null, unparsable or unconvertible input becomes an empty string instead of an error.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Obnoria.Converters
{
    public class NumberFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return "";
            try
            {
                double d;
                // int, double and long are unboxed directly. Other types go through their
                // invariant-culture string: decimal 12.5 becomes "12.5" and parses to 12.5, while
                // "abc" throws and ends in the catch.
                if (value.GetType() == typeof(int))
                    d = (int)value;
                else if (value.GetType() == typeof(double))
                    d = (double)value;
                else if (value.GetType() == typeof(long))
                    d = (long)value;
                else
                    d = double.Parse(System.Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture.NumberFormat);

                // Formats with the current culture, not the culture argument; a null NumberFormat
                // gives the general format.
                return d.ToString(NumberFormat);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public string NumberFormat { get; set; }
    }
}
