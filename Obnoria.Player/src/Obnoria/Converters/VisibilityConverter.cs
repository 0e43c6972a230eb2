/*
 * Converts between bool and Visibility in either direction, with the direction and sense chosen by
 * a VisibilityConverterMode passed as the converter parameter. The VisibleIf modes take a bool and
 * produce Visible or Collapsed; the TrueIf modes take a Visibility and produce a bool, and
 * ConvertBack applies the opposite mapping for each mode.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Obnoria.Converters
{
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            VisibilityConverterMode mode = GetMode(parameter);

            switch (mode)
            {
                case VisibilityConverterMode.VisibleIfTrue:
                    return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
                case VisibilityConverterMode.VisibleIfNotTrue:
                    return (!((bool)value)) ? Visibility.Visible : Visibility.Collapsed;
                case VisibilityConverterMode.TrueIfVisible:
                    return ((Visibility)value == Visibility.Visible);
                case VisibilityConverterMode.TrueIfNotVisible:
                    // Any Visibility other than Visible, including Collapsed, yields true in this
                    // mode.
                    return (!((Visibility)value == Visibility.Visible));
            }

            // Reached only when the mode lies outside the four named values, such as an integer
            // cast to the enum.
            string errorText = string.Format("Invalid mode: {0}", mode);
            throw new Exception(errorText);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            VisibilityConverterMode mode = GetMode(parameter);

            switch (mode)
            {
                case VisibilityConverterMode.VisibleIfTrue:
                    return ((Visibility)value == Visibility.Visible);
                case VisibilityConverterMode.VisibleIfNotTrue:
                    return (!((Visibility)value == Visibility.Visible));
                case VisibilityConverterMode.TrueIfVisible:
                    return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
                case VisibilityConverterMode.TrueIfNotVisible:
                    return (!((bool)value)) ? Visibility.Visible : Visibility.Collapsed;
            }

            string errorText = string.Format("Invalid mode: {0}", mode);
            throw new Exception(errorText);
        }

        static VisibilityConverterMode GetMode(object parameter) 
        {
            // With no parameter the mode is VisibleIfTrue, so a plain binding maps true to
            // Visible.
            if (parameter == null)
            {
                return VisibilityConverterMode.VisibleIfTrue;
            }

            if (parameter is VisibilityConverterMode)
            {
                return (VisibilityConverterMode)parameter;
            }

            // Any other parameter must be a string naming a mode with matching case; Enum.Parse
            // throws on an unknown name, and the cast throws for a non-string.
            return (VisibilityConverterMode)Enum.Parse(typeof(VisibilityConverterMode), (string)parameter, false);
        }
    }
}
