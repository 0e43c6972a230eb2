// Stand-in for the Smooth Streaming client's media element (Microsoft.Web.Media.SmoothStreaming):
// it fetches the client manifest at SmoothStreamingSource (a plain source: the file at Source),
// reads its streams, tracks, bitrates and duration, raises ManifestReady and MediaOpened, then
// plays on a clock: the position advances, the download track starts low and moves to the
// highest track it may pick (SelectTracks limits them), and MediaEnded comes at the end. A live
// presentation (IsLive) has no end: it grows on in real time, and StartSeekToLive goes to its edge.
// No fragments are fetched and nothing is decoded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Silverlight.Hosting;

namespace Microsoft.Web.Media.SmoothStreaming
{
    public enum SmoothStreamingMediaElementState
    {
        Closed = 0,
        Opening = 1,
        Buffering = 2,
        Playing = 3,
        Paused = 4,
        Stopped = 5,
        Individualizing = 6,
        AcquiringLicense = 7,
        ClipPlaying = 8
    }

    public enum PlaybackStartPosition
    {
        Default = 0,
        MaxBackwardWindow = 1
    }

    public class TrackInfo
    {
        internal TrackInfo(StreamInfo stream, int index, ulong bitrate)
        {
            Stream = stream;
            Index = index;
            Bitrate = bitrate;
        }

        public StreamInfo Stream { get; private set; }
        public int Index { get; private set; }
        public ulong Bitrate { get; private set; }

        public override string ToString()
        {
            return Bitrate.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class StreamInfo
    {
        internal StreamInfo(MediaStreamType type, string name)
        {
            Type = type;
            Name = name;
            AvailableTracks = new List<TrackInfo>();
            SelectedTracks = new List<TrackInfo>();
        }

        public MediaStreamType Type { get; private set; }
        public string Name { get; private set; }
        public IList<TrackInfo> AvailableTracks { get; private set; }
        /// <summary>The tracks the element may pick from.</summary>
        public IList<TrackInfo> SelectedTracks { get; private set; }
        internal event Action TracksSelected;

        /// <summary>Limits the tracks the element picks from to these.</summary>
        public void SelectTracks(IList<TrackInfo> tracks, bool flushBuffer)
        {
            // The flushBuffer argument is ignored in this stub, because nothing is ever buffered.
            // In the real element, true drops content already buffered at the old tracks. The new
            // list is filtered to tracks of this stream and then raises TracksSelected, which
            // makes the element pick its track again.
            SelectedTracks = tracks.Where(t => AvailableTracks.Contains(t)).ToList();
            var handler = TracksSelected;
            if (handler != null) handler();
        }
    }

    public class SegmentInfo
    {
        internal SegmentInfo(ManifestInfo manifest)
        {
            Manifest = manifest;
            AvailableStreams = new List<StreamInfo>();
            SelectedStreams = new List<StreamInfo>();
        }

        internal ManifestInfo Manifest { get; private set; }
        public IList<StreamInfo> AvailableStreams { get; private set; }
        public IList<StreamInfo> SelectedStreams { get; private set; }

        public void SelectStreamsAsync(IList<StreamInfo> streams)
        {
            SelectedStreams = streams.Where(s => AvailableStreams.Contains(s)).ToList();
            Deployment.Current.Dispatcher.BeginInvoke(() => Manifest.RaiseSelectStreamsCompleted(this));
        }
    }

    public class StreamUpdatedListEventArgs : EventArgs
    {
        internal StreamUpdatedListEventArgs(SegmentInfo segment)
        {
            Segment = segment;
        }

        public SegmentInfo Segment { get; private set; }
        public bool Cancelled { get; internal set; }
        public Exception Error { get; internal set; }
    }

    public class ManifestInfo
    {
        internal ManifestInfo()
        {
            Segments = new List<SegmentInfo>();
        }

        public IList<SegmentInfo> Segments { get; private set; }
        public TimeSpan Duration { get; internal set; }
        public bool IsLive { get; internal set; }
        /// <summary>The licence server named by the manifest's protection header (null: not protected).</summary>
        internal Uri LicenseServer { get; set; }
        internal bool IsProtected { get; set; }
        internal string KeyId { get; set; }
        public event EventHandler<StreamUpdatedListEventArgs> SelectStreamsCompleted;

        internal void RaiseSelectStreamsCompleted(SegmentInfo segment)
        {
            var handler = SelectStreamsCompleted;
            if (handler != null) handler(this, new StreamUpdatedListEventArgs(segment));
        }

        /// <summary>Reads a Smooth Streaming client manifest (SmoothStreamingMedia, StreamIndex, QualityLevel).</summary>
        internal static ManifestInfo Parse(string xml)
        {
            var root = XElement.Parse(xml);
            var manifest = new ManifestInfo();
            long scale = (long?)root.Attribute("TimeScale") ?? 10000000L;
            long duration = (long?)root.Attribute("Duration") ?? 0L;
            manifest.Duration = TimeSpan.FromSeconds((double)duration / scale);
            manifest.IsLive = string.Equals((string)root.Attribute("IsLive"), "TRUE", StringComparison.OrdinalIgnoreCase);
            if (manifest.IsLive && duration == 0)
            {
                // a live manifest names no duration: what was sent so far ends with its last chunk (c: start t, duration d)
                long end = 0;
                foreach (var chunk in root.Elements("StreamIndex").First().Elements("c")) end = ((long?)chunk.Attribute("t") ?? end) + (long)chunk.Attribute("d");
                manifest.Duration = TimeSpan.FromSeconds((double)end / scale);
            }
            var segment = new SegmentInfo(manifest);
            foreach (var index in root.Elements("StreamIndex"))
            {
                var kind = ((string)index.Attribute("Type") ?? "").ToLowerInvariant();
                var type = kind == "video" ? MediaStreamType.Video : kind == "audio" ? MediaStreamType.Audio : MediaStreamType.Script;
                var stream = new StreamInfo(type, (string)index.Attribute("Name") ?? kind);
                int i = 0;
                foreach (var level in index.Elements("QualityLevel"))
                    stream.AvailableTracks.Add(new TrackInfo(stream, (int?)level.Attribute("Index") ?? i++, (ulong)level.Attribute("Bitrate")));
                stream.SelectTracks(stream.AvailableTracks.ToList(), false);
                segment.AvailableStreams.Add(stream);
                segment.SelectedStreams.Add(stream);
            }
            manifest.Segments.Add(segment);
            var protection = root.Element("Protection");
            if (protection != null)
            {
                manifest.IsProtected = true;
                var header = protection.Descendants("ProtectionHeader").Select(h => h.Value).FirstOrDefault();
                manifest.KeyId = header == null ? "" : System.Text.RegularExpressions.Regex.Match(header, "<KID>([^<]+)</KID>").Groups[1].Value;
                var server = header == null ? null : System.Text.RegularExpressions.Regex.Match(header, "<LA_URL>([^<]+)</LA_URL>").Groups[1].Value;
                if (!string.IsNullOrEmpty(server)) manifest.LicenseServer = new Uri(server);
            }
            return manifest;
        }
    }

    public enum ClipProgress
    {
        Start,
        FirstQuartile,
        Midpoint,
        ThirdQuartile,
        MediaEnded
    }

    /// <summary>A clip (an ad) played inside the main media; the stand-in schedules none.</summary>
    public class ClipPlaybackEventArgs : EventArgs
    {
        public ClipProgress Progress { get; internal set; }
    }

    public class ClipEventArgs : EventArgs
    {
    }

    public class TrackChangedEventArgs : EventArgs
    {
        internal TrackChangedEventArgs(MediaStreamType type, TrackInfo newTrack)
        {
            StreamType = type;
            NewTrack = newTrack;
        }

        public MediaStreamType StreamType { get; private set; }
        public TrackInfo NewTrack { get; private set; }
    }

    public class SmoothStreamingMediaElement : Control, IDescribed
    {
        /// <summary>How long the element plays the first track it picks before it moves up.</summary>
        internal static TimeSpan RampUp = TimeSpan.FromSeconds(2);
        static readonly TimeSpan Tick = TimeSpan.FromMilliseconds(100);

        public static readonly DependencyProperty SmoothStreamingSourceProperty = DependencyProperty.Register("SmoothStreamingSource", typeof(Uri), typeof(SmoothStreamingMediaElement), new PropertyMetadata(null, (d, e) => ((SmoothStreamingMediaElement)d).Open((Uri)e.NewValue, true)));
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(SmoothStreamingMediaElement), new PropertyMetadata(null, (d, e) => ((SmoothStreamingMediaElement)d).Open((Uri)e.NewValue, false)));
        public static readonly DependencyProperty AutoPlayProperty = DependencyProperty.Register("AutoPlay", typeof(bool), typeof(SmoothStreamingMediaElement), new PropertyMetadata(true));
        public static readonly DependencyProperty IsMutedProperty = DependencyProperty.Register("IsMuted", typeof(bool), typeof(SmoothStreamingMediaElement), null);
        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register("Volume", typeof(double), typeof(SmoothStreamingMediaElement), new PropertyMetadata(0.5));
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(SmoothStreamingMediaElement), new PropertyMetadata(Stretch.Uniform));

        SmoothStreamingMediaElementState state = SmoothStreamingMediaElementState.Closed;
        DispatcherTimer clock;
        DateTime lastTick;
        TimeSpan position;
        TimeSpan playedOnTrack;
        int generation;
        TrackInfo downloadTrack;
        bool ended;
        string failure;
        TimeSpan duration;
        DateTime opened;

        public Uri SmoothStreamingSource
        {
            get { return (Uri)GetValue(SmoothStreamingSourceProperty); }
            set { SetValue(SmoothStreamingSourceProperty, value); }
        }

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

        public bool IsMuted
        {
            get { return (bool)GetValue(IsMutedProperty); }
            set { SetValue(IsMutedProperty, value); }
        }

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        public Stretch Stretch
        {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        public SmoothStreamingMediaElementState CurrentState
        {
            get { return state; }
        }

        public ManifestInfo ManifestInfo { get; private set; }
        public int? CurrentSegmentIndex { get; private set; }
        public TrackInfo VideoPlaybackTrack { get; private set; }
        public PlaybackStartPosition LivePlaybackStartPosition { get; set; }
        public LicenseAcquirer LicenseAcquirer { get; set; }
        /// <summary>
        /// The width is fixed at 1280, and the height below at 720, whenever a video track has been
        /// picked, and 0 otherwise. The real element reports the size of the decoded video.
        /// </summary>
        public int NaturalVideoWidth { get { return VideoPlaybackTrack == null ? 0 : 1280; } }
        public int NaturalVideoHeight { get { return VideoPlaybackTrack == null ? 0 : 720; } }
        public bool IsSmoothStream { get; private set; }
        public virtual bool IsLive { get { return ManifestInfo != null && ManifestInfo.IsLive; } }
        public virtual TimeSpan StartPosition { get { return TimeSpan.Zero; } }
        public virtual TimeSpan EndPosition { get { return NaturalDuration; } }
        public virtual TimeSpan EstimatedDuration { get { return NaturalDuration; } }
        /// <summary>The media's length; a live presentation grows on from what its manifest had when it was read.</summary>
        public TimeSpan NaturalDuration
        {
            get { return ManifestInfo != null && ManifestInfo.IsLive ? duration + (DateTime.UtcNow - opened) : duration; }
            private set { duration = value; opened = DateTime.UtcNow; }
        }

        public TimeSpan Position
        {
            get { return position; }
            set
            {
                position = value < TimeSpan.Zero ? TimeSpan.Zero : value;
                if (NaturalDuration > TimeSpan.Zero && position > NaturalDuration) position = NaturalDuration;
                ended = false;
            }
        }

        public event RoutedEventHandler MediaOpened;
        public virtual event RoutedEventHandler MediaEnded;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
        public event RoutedEventHandler CurrentStateChanged;
        public event EventHandler<EventArgs> ManifestReady;
        public event EventHandler<TrackChangedEventArgs> DownloadTrackChanged;
        public event EventHandler<TrackChangedEventArgs> PlaybackTrackChanged;

        void SetState(SmoothStreamingMediaElementState now)
        {
            if (state == now) return;
            state = now;
            var handler = CurrentStateChanged;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>Fetches the manifest (or checks the plain file) and opens the media.</summary>
        void Open(Uri source, bool smooth)
        {
            // clearing one source while the other one is set leaves the media alone
            if (source == null && (smooth ? Source : SmoothStreamingSource) != null) return;
            StopClock();
            int mine = ++generation;
            ManifestInfo = null;
            CurrentSegmentIndex = null;
            VideoPlaybackTrack = null;
            downloadTrack = null;
            position = TimeSpan.Zero;
            NaturalDuration = TimeSpan.Zero;
            if (source == null)
            {
                SetState(SmoothStreamingMediaElementState.Closed);
                return;
            }
            IsSmoothStream = smooth;
            failure = null;
            SetState(SmoothStreamingMediaElementState.Opening);
            var uri = source.IsAbsoluteUri ? source : new Uri(BrowserPage.Current.DocumentUri, source);
            var client = new WebClient();
            client.DownloadStringCompleted += (s, e) =>
            {
                if (mine != generation) return;
                if (e.Error != null)
                {
                    Fail(e.Error);
                    return;
                }
                try
                {
                    if (smooth) ManifestInfo = ManifestInfo.Parse(e.Result);
                    else ManifestInfo = PlainMedia(e.Result);
                }
                catch (Exception error)
                {
                    Fail(error);
                    return;
                }
                Opened();
            };
            client.DownloadStringAsync(uri);
        }

        /// <summary>A plain media file: one track at the bitrate and duration its first line gives ("bitrate=…;duration=…").</summary>
        static ManifestInfo PlainMedia(string body)
        {
            var manifest = new ManifestInfo();
            var segment = new SegmentInfo(manifest);
            var video = new StreamInfo(MediaStreamType.Video, "video");
            var fields = (body.Split('\n').FirstOrDefault() ?? "").Split(';').Select(f => f.Split('=')).Where(f => f.Length == 2).ToDictionary(f => f[0].Trim(), f => f[1].Trim());
            string value;
            ulong bitrate = fields.TryGetValue("bitrate", out value) ? ulong.Parse(value, CultureInfo.InvariantCulture) : (ulong)body.Length * 8;
            video.AvailableTracks.Add(new TrackInfo(video, 0, bitrate));
            video.SelectTracks(video.AvailableTracks.ToList(), false);
            segment.AvailableStreams.Add(video);
            segment.SelectedStreams.Add(video);
            manifest.Segments.Add(segment);
            if (fields.TryGetValue("duration", out value)) manifest.Duration = TimeSpan.FromSeconds(double.Parse(value, CultureInfo.InvariantCulture));
            return manifest;
        }

        void Opened()
        {
            NaturalDuration = ManifestInfo.Duration;
            CurrentSegmentIndex = 0;
            foreach (var stream in VideoStreams()) stream.TracksSelected += () => { if (state == SmoothStreamingMediaElementState.Playing || downloadTrack != null) Adapt(true); };
            var ready = ManifestReady;
            if (ready != null) ready(this, EventArgs.Empty);
            if (ManifestInfo.IsProtected)
            {
                AcquireLicense();
                return;
            }
            FinishOpening();
        }

        void FinishOpening()
        {
            if (IsLive && LivePlaybackStartPosition == PlaybackStartPosition.Default) position = NaturalDuration;
            var opened = MediaOpened;
            if (opened != null) opened(this, new RoutedEventArgs { OriginalSource = this });
            if (state != SmoothStreamingMediaElementState.Opening && state != SmoothStreamingMediaElementState.AcquiringLicense) return;
            if (AutoPlay) Play();
            else SetState(SmoothStreamingMediaElementState.Paused);
        }

        /// <summary>Protected content: the licence acquirer gets a challenge for the manifest's key; a refused or cancelled licence fails the media.</summary>
        void AcquireLicense()
        {
            SetState(SmoothStreamingMediaElementState.AcquiringLicense);
            var acquirer = LicenseAcquirer ?? new LicenseAcquirer();
            int mine = generation;
            EventHandler<System.ComponentModel.AsyncCompletedEventArgs> done = null;
            done = (s, e) =>
            {
                acquirer.AcquireLicenseCompleted -= done;
                if (mine != generation) return;
                if (e.Error != null) Fail(e.Error);
                else if (e.Cancelled) Fail(new OperationCanceledException("The licence acquisition was cancelled."));
                else FinishOpening();
            };
            acquirer.AcquireLicenseCompleted += done;
            var challenge = "<Challenge><KeyId>" + ManifestInfo.KeyId + "</KeyId></Challenge>";
            acquirer.AcquireLicense(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(challenge)), ManifestInfo.LicenseServer);
        }

        void Fail(Exception error)
        {
            failure = error.Message;
            StopClock();
            SetState(SmoothStreamingMediaElementState.Closed);
            var handler = MediaFailed;
            if (handler != null) handler(this, new ExceptionRoutedEventArgs(error) { OriginalSource = this });
        }

        IEnumerable<StreamInfo> VideoStreams()
        {
            if (ManifestInfo == null || CurrentSegmentIndex == null) return new StreamInfo[0];
            return ManifestInfo.Segments[CurrentSegmentIndex.Value].SelectedStreams.Where(s => s.Type == MediaStreamType.Video);
        }

        public virtual void Play()
        {
            if (ManifestInfo == null || state == SmoothStreamingMediaElementState.Playing) return;
            if (ended)
            {
                position = TimeSpan.Zero;
                ended = false;
            }
            if (downloadTrack == null) Adapt(false);
            SetState(SmoothStreamingMediaElementState.Playing);
            StartClock();
        }

        public virtual void Pause()
        {
            if (ManifestInfo == null) return;
            StopClock();
            SetState(SmoothStreamingMediaElementState.Paused);
        }

        public virtual void Stop()
        {
            if (ManifestInfo == null) return;
            StopClock();
            position = TimeSpan.Zero;
            SetState(SmoothStreamingMediaElementState.Stopped);
        }

        public void StartSeekToLive()
        {
            if (IsLive) position = NaturalDuration;
        }

        void StartClock()
        {
            StopClock();
            lastTick = DateTime.UtcNow;
            clock = new DispatcherTimer { Interval = Tick };
            clock.Tick += (s, e) => Advance();
            clock.Start();
        }

        void StopClock()
        {
            if (clock != null)
            {
                clock.Stop();
                clock = null;
            }
        }

        void Advance()
        {
            var now = DateTime.UtcNow;
            var elapsed = now - lastTick;
            lastTick = now;
            position += elapsed;
            playedOnTrack += elapsed;
            if (playedOnTrack >= RampUp) Adapt(true);
            if (!IsLive && NaturalDuration > TimeSpan.Zero && position >= NaturalDuration)
            {
                position = NaturalDuration;
                StopClock();
                ended = true;
                SetState(SmoothStreamingMediaElementState.Paused);
                var handler = MediaEnded;
                if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        /// <summary>Picks the video track: the lowest it may pick at first, then the highest.</summary>
        void Adapt(bool measured)
        {
            var stream = VideoStreams().FirstOrDefault();
            if (stream == null) return;
            var allowed = stream.SelectedTracks.Count > 0 ? stream.SelectedTracks : stream.AvailableTracks;
            if (allowed.Count == 0) return;
            // No bandwidth or buffer is measured here. The element plays the lowest allowed
            // bitrate first, then jumps to the highest once playedOnTrack reaches RampUp. The real
            // element chooses from measured download speed and buffer level. For example, with
            // tracks at 300, 800 and 1500 kbps, the element plays 300 for two seconds and then
            // 1500.
            var pick = measured ? allowed.OrderBy(t => t.Bitrate).Last() : allowed.OrderBy(t => t.Bitrate).First();
            if (pick == downloadTrack) return;
            downloadTrack = pick;
            playedOnTrack = TimeSpan.Zero;
            var download = DownloadTrackChanged;
            // Here the download and playback tracks change together and at once. In the real
            // element, PlaybackTrackChanged follows later, when the chunks fetched at the new
            // bitrate reach playback.
            if (download != null) download(this, new TrackChangedEventArgs(MediaStreamType.Video, pick));
            VideoPlaybackTrack = pick;
            var playback = PlaybackTrackChanged;
            if (playback != null) playback(this, new TrackChangedEventArgs(MediaStreamType.Video, pick));
        }

        string IDescribed.Describe()
        {
            var source = SmoothStreamingSource ?? Source;
            return string.Format(CultureInfo.InvariantCulture, "{0} {1:mm\\:ss}/{2:mm\\:ss}{3}{4} <{5}>{6}", state, position, NaturalDuration,
                VideoPlaybackTrack == null ? "" : " " + VideoPlaybackTrack.Bitrate / 1000 + " kbps", IsMuted ? " muted" : "", source,
                failure == null ? "" : " failed: " + failure);
        }
    }
}
