/*
 * Chooses between two Stretch values by comparing the bound value with CompareValue as text. It
 * gives MatchStretch when both are null or their strings are equal, and MismatchStretch otherwise.
 * The comparison is lower-cased unless CaseSensitive is set.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Obnoria.Converters
{
  public class ValueToStretchConverter : IValueConverter
  {
    public Stretch MatchStretch { get; set; }
    public Stretch MismatchStretch { get; set; }
    public object CompareValue { get; set; }
    public bool CaseSensitive { get; set; }

    #region IValueConverter Members

    public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // When only one side is null, neither branch below matches, so the result is
      // MismatchStretch.
      if (value == null && CompareValue == null)
      {
        return MatchStretch;
      }

      if (!CaseSensitive)
      {
        // With CaseSensitive false, the value "Fill" and CompareValue "fill" both become "fill"
        // and give MatchStretch.
        if (value != null && CompareValue != null && value.ToString().ToLower() == CompareValue.ToString().ToLower())
        {
          return MatchStretch;
        }
      }
      else
      {
        if (value != null && CompareValue != null && value.ToString() == CompareValue.ToString())
        {
          return MatchStretch;
        }
      }

      return MismatchStretch;
    }

    #endregion

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Only one-way conversion is supported, because a Stretch cannot be mapped back to the
      // source value.
      throw new NotImplementedException();
    }
  }
}
