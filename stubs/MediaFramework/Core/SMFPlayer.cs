// Stand-in for the Silverlight Media Framework's player control (Microsoft.SilverlightMediaFramework.Core):
// it plays the first item of its playlist on the Smooth Streaming stand-in it holds, under a plain
// control strip (Play, Pause, Stop, Full Screen), and passes on that element's bitrate and state
// changes and the plug-in's full-screen changes as its own events.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using Microsoft.Web.Media.SmoothStreaming;

namespace Microsoft.SilverlightMediaFramework.Core
{
    public class CustomEventArgs<T> : EventArgs
    {
        public CustomEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    public class SMFPlayer : Control
    {
        readonly SmoothStreamingMediaElement element = new SmoothStreamingMediaElement();
        readonly StackPanel controls = new StackPanel { Orientation = Orientation.Horizontal };

        public SMFPlayer()
        {
            AddChild(controls);
            // The control strip is four buttons built in code and has no template. The framework's
            // player instead takes its controls from its control template.
            foreach (var name in new[] { "Play", "Pause", "Stop", "Full Screen" })
            {
                var button = new Button { Content = name };
                button.Click += (s, e) =>
                {
                    if (name == "Play") Play();
                    else if (name == "Pause") Pause();
                    else if (name == "Stop") Stop();
                    else IsFullScreen = !IsFullScreen;
                };
                controls.Children.Add(button);
            }
            Playlist = new ObservableCollection<PlaylistItem>();
            // Only the first item is ever played, when the list first gains items. No later item
            // is taken up when one ends, unlike the framework's player, which moves on through its
            // playlist.
            Playlist.CollectionChanged += (s, e) => { if (CurrentPlaylistItem == null && Playlist.Count > 0) GoTo(Playlist[0]); };
            AddChild(element);
            element.DownloadTrackChanged += (s, e) =>
            {
                var handler = DownloadBitrateChanged;
                if (handler != null) handler(this, new CustomEventArgs<long>((long)e.NewTrack.Bitrate));
            };
            element.CurrentStateChanged += (s, e) =>
            {
                var handler = PlayStateChanged;
                if (handler != null) handler(this, new CustomEventArgs<MediaPluginState>((MediaPluginState)Enum.Parse(typeof(MediaPluginState), element.CurrentState.ToString())));
            };
            Application.Current.Host.Content.FullScreenChanged += (s, e) =>
            {
                var handler = FullScreenChanged;
                if (handler != null) handler(this, EventArgs.Empty);
            };
        }

        public ObservableCollection<PlaylistItem> Playlist { get; private set; }
        public PlaylistItem CurrentPlaylistItem { get; private set; }

        public bool IsMuted
        {
            get { return element.IsMuted; }
            set { element.IsMuted = value; }
        }

        public bool IsFullScreen
        {
            get { return Application.Current.Host.Content.IsFullScreen; }
            set { Application.Current.Host.Content.IsFullScreen = value; }
        }

        /// <summary>The video bitrates of the media playing (none before its manifest is read).</summary>
        public IEnumerable<long> AvailableVideoBitrates
        {
            get
            {
                if (element.ManifestInfo == null) return new long[0];
                return element.ManifestInfo.Segments[0].AvailableStreams.Where(s => s.Type == MediaStreamType.Video)
                    .SelectMany(s => s.AvailableTracks).Select(t => (long)t.Bitrate).ToList();
            }
        }

        public event EventHandler<CustomEventArgs<long>> DownloadBitrateChanged;
        public event EventHandler<CustomEventArgs<MediaPluginState>> PlayStateChanged;
        public event EventHandler FullScreenChanged;

        public void Play()
        {
            element.Play();
        }

        public void Pause()
        {
            element.Pause();
        }

        public void Stop()
        {
            element.Stop();
        }

        void GoTo(PlaylistItem item)
        {
            CurrentPlaylistItem = item;
            if (item.MediaSource.OriginalString.EndsWith("/Manifest", StringComparison.OrdinalIgnoreCase)) element.SmoothStreamingSource = item.MediaSource;
            else element.Source = item.MediaSource;
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                yield return element;
                yield return controls;
            }
        }
    }
}

namespace Microsoft.SilverlightMediaFramework.Core.Media
{
    public class PlaylistItem : DependencyObject
    {
        public Uri MediaSource { get; set; }
        public string Title { get; set; }
    }
}

namespace Microsoft.SilverlightMediaFramework.Plugins.Primitives
{
    public enum MediaPluginState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped,
        Individualizing,
        AcquiringLicense,
        ClipPlaying
    }
}
