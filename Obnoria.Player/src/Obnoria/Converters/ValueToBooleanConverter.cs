/*
 * Maps a bound value to a boolean by comparing its string form with CompareValue, returning
 * MatchReturnValue on a match and its negation otherwise.
 */
using System;
using System.Windows.Data;

namespace Obnoria.Converters
{
    public class ValueToBooleanConverter : IValueConverter
    {
        public bool? MatchReturnValue { get; set; }
        public object CompareValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An unset MatchReturnValue defaults to true on first use, and that default then stays
            // on the instance.
            if (MatchReturnValue == null)
                MatchReturnValue = true;
            if (value == null && CompareValue == null)
            {
                // Both sides being null is deliberately treated as a mismatch. With the default,
                // this returns false.
                return MatchReturnValue == null ? null : !MatchReturnValue; //for this very special case, we negate
            }
            // For example, value 3 with CompareValue "3" returns MatchReturnValue, which is true
            // by default.
            if (((value != null) && (this.CompareValue != null)) && (value.ToString() == this.CompareValue.ToString()))
            {
                return MatchReturnValue;
            }
            return MatchReturnValue == null ? null : !MatchReturnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
