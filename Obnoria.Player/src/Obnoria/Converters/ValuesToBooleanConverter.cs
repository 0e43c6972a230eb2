/*
 * Binding converter returning MatchReturnValue when the bound value's string form equals that of
 * any CompareValues entry, and its negation in every other case, including a null value or a null
 * list.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Obnoria.Converters
{
    /// <summary>
    /// Converts values to a boolean value
    /// </summary>
    public class ValuesToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Value is valid if any entry in this array matches our value
        /// </summary>
        public object[] CompareValues { get; set; }

        /// <summary>
        /// The returnvalue for a successful compare operation
        /// </summary>
        public bool? MatchReturnValue { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An unset MatchReturnValue is stored as true on first use, so later calls also see
            // true.
            if (this.MatchReturnValue == null) this.MatchReturnValue = true;

            // special null compare
            if (value == null && this.CompareValues == null)
            {
                // With MatchReturnValue true, a null value and no list give false.
                return !(bool)this.MatchReturnValue;
            }

            // normal compare
            if (value != null && CompareValues != null)
            {
                foreach (var val in this.CompareValues)
                {
                    // Comparing ToString results lets string entries from XAML match numbers or
                    // enums. For example, a value of 3 matches the entry "3".
                    if (value.ToString() == val.ToString())
                    {
                        return this.MatchReturnValue;
                    }
                }
                return !(bool)this.MatchReturnValue;
            }

            // default return
            return !(bool)this.MatchReturnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
