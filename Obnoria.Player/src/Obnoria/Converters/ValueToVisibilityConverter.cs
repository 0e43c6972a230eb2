/*
 * Maps a bound value to one of two Visibility values by comparing its string form with
 * CompareValue.
 */
using System;
using System.Windows.Data;

namespace Obnoria.Converters
{
    public class ValueToVisibilityConverter : IValueConverter
    {
        public System.Windows.Visibility MatchVisibility { get; set; }
        public System.Windows.Visibility MismatchVisibility { get; set; }
        public object CompareValue { get; set; }
        public bool CaseSensitive { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value compared with a null CompareValue counts as a match. A null on only one
            // side is always a mismatch.
            if (value == null && CompareValue == null)
            {
                return this.MatchVisibility;
            }
            if (!CaseSensitive)
            {
                if (((value != null) && (this.CompareValue != null)) && ((value.ToString()).ToLower() == (this.CompareValue.ToString()).ToLower()))
                {
                    return this.MatchVisibility;
                }
            }
            else if (((value != null) && (this.CompareValue != null)) && (value.ToString() == this.CompareValue.ToString()))
            {
                return this.MatchVisibility;
            }
            return this.MismatchVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
