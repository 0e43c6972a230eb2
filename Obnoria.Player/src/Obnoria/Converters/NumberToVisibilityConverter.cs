/*
 * Extends the base visibility converter with greater-than and less-than tests on numbers. The
 * EQUALS comparator hands the whole conversion to the base class. Any other comparator parses both
 * values as numbers and returns MatchVisibility or MismatchVisibility.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Obnoria.Converters
{
  public class NumberToVisibilityConverter : ValueToVisibilityConverter
  {
    private const ValueComparator DEFAULT_COMPARATOR = ValueComparator.EQUALS;
    public ValueComparator Comparator { get; set; }

    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (Comparator == DEFAULT_COMPARATOR)
      {
        return base.Convert(value, targetType, parameter, culture);
      }

      if (value == null && CompareValue == null)
      {
        return MatchVisibility;
      }

      if (value != null && CompareValue != null)
      {
        double valueNumber, compareValueNumber;

        try
        {
          // Both values are written and read in the invariant culture, so 2.5 or "2.5" reads as
          // 2.5 whatever the UI culture is. If either string fails to parse, the catch returns
          // MismatchVisibility.
          valueNumber = double.Parse(System.Convert.ToString(value, CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
          compareValueNumber = double.Parse(System.Convert.ToString(CompareValue, CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
        }
        catch(Exception)
        {
          return MismatchVisibility;
        }

        // With GREATER_THAN, a value of 5 against a CompareValue of 3 matches. Equal numbers, or
        // any comparator other than GREATER_THAN or LESS_THAN, fall through to MismatchVisibility.
        if (Comparator == ValueComparator.GREATER_THAN && valueNumber > compareValueNumber)
        {
          return MatchVisibility;
        }

        if (Comparator == ValueComparator.LESS_THAN && valueNumber < compareValueNumber)
        {
          return MatchVisibility;
        }
      }

      return MismatchVisibility;
    }
  }
}
