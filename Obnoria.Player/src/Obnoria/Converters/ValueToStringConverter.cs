/*
 * Binding converter that formats the bound value with the Format property, which may be either a
 * bare specifier or a pattern with braces.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Obnoria.Converters
{
    /// <summary>
    /// Converts a Value to a String, using the specified format
    /// </summary>
    public class ValueToStringConverter : IValueConverter
    {
        public string Format { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                string format = this.Format;

                // Format "N2" becomes "{0:N2}", and "Total {N2}" becomes "Total {0:N2}". A pattern
                // already holding "{0:" is used as is. Every brace is replaced, so "{N0}-{C}"
                // formats the same value twice.
                if (format.Contains("{"))
                {
                    if (!format.Contains("{0:"))
                    {
                        format = format.Replace("{", "{0:");
                    }
                }
                else
                {
                    format = "{0:" + format + "}";
                }

                return String.Format(format, value);
            }
            catch (Exception)
            {
                // A null Format or a malformed pattern throws inside the try, and this text is
                // shown in place of the value.
                return "invalid format";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
