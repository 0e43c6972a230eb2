/*
 * Replaces an Image's source with FallbackSource when the image fails to load.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media.Imaging;

namespace Obnoria.Behaviors
{
    public class ImageFallback :  Behavior<Image>
    {
        public BitmapImage FallbackSource { get; set; }

        /// <summary>
        /// Subscribes to ImageFailed; OnDetaching removes the same handler.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.ImageFailed += AssociatedObject_ImageFailed;
        }

        void AssociatedObject_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            var source = AssociatedObject.Source as BitmapImage;
            // The URI check stops an endless swap when the fallback image itself fails. Sources
            // that are not BitmapImage are left unchanged.
            if (source != null && FallbackSource != null && source.UriSource.OriginalString != FallbackSource.UriSource.OriginalString)
            {
                this.AssociatedObject.Source = FallbackSource;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.ImageFailed -= AssociatedObject_ImageFailed;
        }
    }
}
