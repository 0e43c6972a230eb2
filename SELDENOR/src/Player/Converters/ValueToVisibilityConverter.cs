/*
 * Maps a bound value to a Visibility by comparing its string form with the converter parameter.
 * When SeparatorCharacter is set, the parameter can hold several candidates. A match, or both
 * value and parameter being null, returns MatchVisibility; anything else returns the opposite.
 */
using System.Windows;
using System.Windows.Data;
using System;

namespace SELDENOR.Player.Converters
{
    /// <summary>
    /// Convert a value to a visibility, based on a matching or mismatching value. Also allows comparing to multiple values using a separator.
    /// </summary>
    public class ValueToVisibilityConverter : IValueConverter
    {
        public Visibility MatchVisibility { get; set; }
        public string SeparatorCharacter { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null && parameter == null)
                return MatchVisibility;

            if (value != null && parameter != null)
            {
                // The separator is used only when it is exactly one character; otherwise the whole
                // parameter is compared. For example, separator "|" and parameter "A|B" match the
                // value "B".
                if (SeparatorCharacter != null && SeparatorCharacter.Length == 1)
                {
                    foreach (string paramPart in parameter.ToString().Split(SeparatorCharacter[0]))
                        if (value.ToString() == paramPart)
                            return MatchVisibility;
                }
                else 
                {
                    if (value.ToString() == parameter.ToString())
                        return MatchVisibility;
                }
            }

            // Mismatch flips between Visible and Collapsed: MatchVisibility Collapsed yields
            // Visible, and Visible yields Collapsed.
            return (MatchVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
