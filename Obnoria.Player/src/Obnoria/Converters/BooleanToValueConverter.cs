/*
 * Maps a boolean binding value to TrueValue or FalseValue, which can be objects of any type.
 */
using System;
using System.Windows.Data;

namespace Obnoria.Converters
{
    public class BooleanToValueConverter : IValueConverter
    {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A null or non-boolean value makes the unboxing throw, and that case ends up
                // returning FalseValue.
                return (bool)value ? TrueValue : FalseValue;
            }
            catch (Exception)
            {
                return FalseValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
