// Stand-in for Silverlight's System.Windows.Controls.MediaElement: setting Source downloads the
// media file over HTTP (WebClient, so through the configured proxy), reporting DownloadProgress
// as it comes in; a complete download opens the media (MediaOpened, then playing when AutoPlay),
// a failed one raises MediaFailed. Nothing is decoded or shown.
using System;
using System.Net;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class MediaElement : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(MediaElement), new PropertyMetadata(null, (d, e) => ((MediaElement)d).Open((Uri)e.NewValue)));
        public static readonly DependencyProperty AutoPlayProperty = DependencyProperty.Register("AutoPlay", typeof(bool), typeof(MediaElement), new PropertyMetadata(true));

        WebClient client;
        /// <summary>
        /// The state is private here. Silverlight exposes it as the CurrentState property, which
        /// CurrentStateChanged handlers usually read.
        /// </summary>
        MediaElementState state = MediaElementState.Closed;

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }

        /// <summary>Share of the file downloaded, 0 to 1.</summary>
        public double DownloadProgress { get; private set; }

        public event RoutedEventHandler DownloadProgressChanged;
        public event RoutedEventHandler MediaOpened;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
        public event RoutedEventHandler CurrentStateChanged;

        public void Play()
        {
            // Play only changes the state and raises CurrentStateChanged. Nothing is rendered and
            // MediaEnded never comes, unlike in Silverlight.
            if (state != MediaElementState.Closed && state != MediaElementState.Opening) SetState(MediaElementState.Playing);
        }

        void Open(Uri source)
        {
            if (client != null) client.CancelAsync();
            client = null;
            DownloadProgress = 0;
            if (source == null)
            {
                SetState(MediaElementState.Closed);
                return;
            }
            SetState(MediaElementState.Opening);
            var mine = client = new WebClient();
            mine.DownloadProgressChanged += (s, e) =>
            {
                if (mine != client || e.TotalBytesToReceive <= 0 || e.BytesReceived >= e.TotalBytesToReceive) return;
                DownloadProgress = (double)e.BytesReceived / e.TotalBytesToReceive;
                Raise(DownloadProgressChanged);
            };
            mine.DownloadDataCompleted += (s, e) =>
            {
                if (mine != client || e.Cancelled) return;
                if (e.Error != null)
                {
                    SetState(MediaElementState.Closed);
                    var failed = MediaFailed;
                    if (failed != null) failed(this, new ExceptionRoutedEventArgs(e.Error) { OriginalSource = this });
                    return;
                }
                DownloadProgress = 1.0;
                Raise(DownloadProgressChanged);
                SetState(MediaElementState.Stopped);
                Raise(MediaOpened);
                if (AutoPlay) Play();
            };
            mine.DownloadDataAsync(source.IsAbsoluteUri ? source : new Uri(Silverlight.Hosting.BrowserPage.Current.DocumentUri, source));
        }

        void SetState(MediaElementState now)
        {
            if (state == now) return;
            state = now;
            Raise(CurrentStateChanged);
        }

        void Raise(RoutedEventHandler handler)
        {
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }
    }
}
