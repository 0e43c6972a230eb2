/*
 * A binding converter that maps a value to one of two Visibility settings, depending on whether
 * the value's string form equals any entry in a separated list.
 */
using System;
using System.Windows;
using System.Windows.Data;
namespace Obnoria.Converters
{
    public class ValuesToVisibilityConverter : IValueConverter
    {
        public Visibility MatchVisibility { get; set; }

        public Visibility MismatchVisibility { get; set; }

        public string CompareValues { get; set; }

        public string SeparatorCharacter { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value or an empty list always gives MismatchVisibility.
            if (value == null || CompareValues.Length == 0) return MismatchVisibility;

            // Only the first character of SeparatorCharacter is used; for example, CompareValues
            // "1,3,5" with "," gives 1, 3 and 5, so a bound 3 matches.
            string[] data = CompareValues.Split(SeparatorCharacter[0]);
            foreach (string s in data)
            {
                // The comparison is an exact, case-sensitive string equality on value.ToString().
                if (value.ToString() == s) return MatchVisibility;
            }
            return MismatchVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }


    }
}
