using System;
using System.Windows;

using Obnoria.Utilities.App;
using Microsoft.SilverlightMediaFramework.Logging;

namespace Obnoria.Converters
{
    public class TimespanToVisibilityConverter : NumberToVisibilityConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (Comparator == ValueComparator.EQUALS)
                return base.Convert(value, targetType, parameter, culture);            

            // don't throw an exception if null is passed in, just safty catch the conversion failure and return the mismatch
            // if both value and compareValue are null, consider it a match

            if (value == null && CompareValue == null)
                return MatchVisibility;

            if (value != null && CompareValue != null)
            {
                TimeSpan valueTimeSpan, compareValueTimeSpan;

                // if values cant be converted to TimeSpans, they cant be compared
                try
                {
                    valueTimeSpan = (TimeSpan)value;
                    compareValueTimeSpan = (TimeSpan)CompareValue;
                }
                catch (Exception)
                {
                    return MismatchVisibility;
                }                

                if (Comparator == ValueComparator.GREATER_THAN && valueTimeSpan > compareValueTimeSpan)
                    return MatchVisibility;

                else if (Comparator == ValueComparator.LESS_THAN && valueTimeSpan < compareValueTimeSpan)
                    return MatchVisibility;
            }
            return MismatchVisibility;
        }
    }
}
