// Stand-in for Silverlight's System.Windows.Media: brushes, colours, transforms and
// geometries are plain values (nothing is drawn); images are fetched over HTTP;
// VisualTreeHelper walks the element tree.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }

        public static bool operator ==(Color x, Color y) { return x.A == y.A && x.R == y.R && x.G == y.G && x.B == y.B; }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
        public override bool Equals(object o) { return o is Color && (Color)o == this; }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
    }

    public static class Colors
    {
        static Color C(uint argb) { return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb); }
        public static Color Black { get { return C(0xFF000000); } }
        public static Color White { get { return C(0xFFFFFFFF); } }
        public static Color Transparent { get { return C(0x00FFFFFF); } }

        /// <summary>A colour by its XAML name.</summary>
        internal static Color? Named(string name)
        {
            // Only Black, White and Transparent are defined here, so any other XAML colour name,
            // such as Red, gives null. Silverlight's Colors class and XAML parser know many more
            // named colours.
            var pi = typeof(Colors).GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase);
            return pi == null ? (Color?)null : (Color)pi.GetValue(null, null);
        }
    }

    public abstract class Brush : DependencyObject
    {
        public double Opacity { get; set; }

        protected Brush()
        {
            Opacity = 1;
        }
    }

    public sealed class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), null);

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public override string ToString()
        {
            return Color.ToString();
        }
    }

    public enum Stretch
    {
        None = 0,
        Fill = 1,
        Uniform = 2,
        UniformToFill = 3
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    public abstract class Transform : DependencyObject
    {
    }

    public sealed class ScaleTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));

        public double ScaleX
        {
            get { return (double)GetValue(ScaleXProperty); }
            set { SetValue(ScaleXProperty, value); }
        }

        public double ScaleY
        {
            get { return (double)GetValue(ScaleYProperty); }
            set { SetValue(ScaleYProperty, value); }
        }
    }

    public sealed class RotateTransform : Transform
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(RotateTransform), null);

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }
    }

    public abstract class Geometry : DependencyObject
    {
    }

    public sealed class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    public enum MediaElementState
    {
        Closed = 0,
        Opening = 1,
        Buffering = 2,
        Playing = 3,
        Paused = 4,
        Stopped = 5,
        Individualizing = 6,
        AcquiringLicense = 7
    }

    public enum MediaStreamType
    {
        Audio = 0,
        Video = 1,
        Script = 2
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            var e = reference as UIElement;
            return e == null ? null : e.VisualParent;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            var e = reference as UIElement;
            return e == null ? 0 : e.VisualChildren.Count();
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).VisualChildren.ElementAt(childIndex);
        }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>An image at an address; the bytes are fetched when an Image shows it.</summary>
    public sealed class BitmapImage : ImageSource
    {
        public static readonly DependencyProperty UriSourceProperty = DependencyProperty.Register("UriSource", typeof(Uri), typeof(BitmapImage), null);

        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource
        {
            get { return (Uri)GetValue(UriSourceProperty); }
            set { SetValue(UriSourceProperty, value); }
        }

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        /// <summary>Fetches the image (relative addresses from the page) and reports the outcome on the UI thread.</summary>
        internal void Fetch(Action<Exception> done)
        {
            var uri = UriSource.IsAbsoluteUri ? UriSource : new Uri(Silverlight.Hosting.BrowserPage.Current.DocumentUri, UriSource);
            if (uri.Scheme != "http" && uri.Scheme != "https") return;
            var client = new WebClient();
            client.OpenReadCompleted += (s, e) =>
            {
                var error = e.Error;
                // The bytes are thrown away unread: nothing is decoded, and there is no
                // ImageOpened or DownloadProgress event, both of which Silverlight's BitmapImage
                // raises.
                if (error == null) e.Result.Dispose();
                done(error);
                if (error != null)
                {
                    var failed = ImageFailed;
                    if (failed != null) failed(this, new ExceptionRoutedEventArgs(error));
                }
            };
            client.OpenReadAsync(uri);
        }
    }
}
