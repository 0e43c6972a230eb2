/*
 * One-way converter that shows any bound value as upper-case text using the current culture's
 * casing rules and turns null into an empty string. ConvertBack throws, so it suits only one-way
 * bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obnoria.Converters
{
    public class UpperCaseConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return "";
            }
            return value.ToString().ToUpper();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
