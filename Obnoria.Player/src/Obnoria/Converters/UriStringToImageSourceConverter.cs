/*
 * Converts a bound absolute URI string into a BitmapImage. A null value, an empty string or an
 * unusable address all give an empty BitmapImage, so the binding always receives an image object.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Obnoria.Converters
{
    public class UriStringToImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// This method is virtual so subclasses can build the address string themselves and then
        /// reuse this loading and fallback logic.
        /// </summary>
        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return new BitmapImage();
            }
            string stringUri = value.ToString();
            if (stringUri.Length > 0)
            {
                try
                {
                    // UriKind.Absolute makes relative or malformed strings throw here, and the
                    // catch below turns that into an empty image.
                    return new BitmapImage(new Uri(stringUri, UriKind.Absolute));
                }
                catch (Exception)
                {
                    return new BitmapImage();
                }
            }
            else
            {
                return new BitmapImage();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
