/*
 * Builds an image address from an integer asset number and hands it to the URI string converter
 * for loading.
 */
using System;
using System.Globalization;
using Obnoria.Model;
using static Obnoria.Model.Settings;
using System.Windows.Media.Imaging;

namespace Obnoria.Converters
{
    public class AssetIdToImageSourceConverter : UriStringToImageSourceConverter
    {
        public string ImageVersion { get; set; }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return new BitmapImage();
            }
            // The bound value must be a boxed int; zero is treated as having no image.
            int assetId = (int)value;
            if (assetId == 0)
            {
                return new BitmapImage();
            }
            // For example, ImageVersion "2" gives the suffix "_2", while a null or empty
            // ImageVersion adds nothing.
            string versionString = ImageVersion == null || ImageVersion.Length == 0 ? "" : "_" + ImageVersion;
            // The format receives assetId/1000, assetId and the suffix; for example, asset 12345
            // gives the arguments 12, 12345 and the suffix.
            string assetURI = string.Format(Obnoria.Model.Settings.Global.AssetImageUrlFormat, assetId / 1000, assetId, versionString);
            return base.Convert(assetURI, targetType, parameter, culture);
        }
    }
}
