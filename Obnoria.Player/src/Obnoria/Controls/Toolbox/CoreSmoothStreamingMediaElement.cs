/*
 * Extends the framework's smooth streaming media element with a presented window, a user start
 * position, video bitrate limits, audio stream switching and an enforced aspect ratio. When media
 * opens, PresentedStartPosition and PresentedEndPosition, which are offsets from the stream's own
 * start, are turned into absolute adjusted positions. A 400 ms dispatcher timer then pulls
 * playback back into the window and stops it at the window end. The treatStopAsEnd and
 * treatStopAsStop flags let the state-change handler report that stop as MediaEnded, and an
 * explicit Stop as MediaStopped. Start, end, duration and live overrides report the window instead
 * of the stream whenever a bound is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.SilverlightMediaFramework.Logging;
using Microsoft.SilverlightMediaFramework.Player;
using Microsoft.Web.Media.SmoothStreaming;

namespace Obnoria.Controls.Toolbox
{
    /// <summary>
    /// Media element for playing smooth streaming content
    /// </summary>
    [ScriptableType]
    public class CoreSmoothStreamingMediaElement : Microsoft.SilverlightMediaFramework.Player.CoreSmoothStreamingMediaElement
    {
        /// <summary>
        /// Absolute position that is sought on every MediaOpened when it is non-zero; that seek
        /// runs after the presented-start seek, so this value wins when both are set.
        /// </summary>
        public static readonly DependencyProperty UserStartPositionProperty = DependencyProperty.Register(
            "UserStartPosition",
            typeof(TimeSpan),
            typeof(CoreSmoothStreamingMediaElement),
            new PropertyMetadata(TimeSpan.Zero));


        #region Event Handlers

        /// <summary>
        /// Backing delegates for the custom events. Because MediaEnded is overridden, handlers
        /// added to this element's MediaEnded land in mediaEnded and not on the base event.
        /// </summary>
        private RoutedEventHandler mediaStopped = null;
        private RoutedEventHandler mediaEnded = null;
        private EventHandler audioStreamChanged = null;

        /// <summary>
        /// Each accessor reads the field, builds the combined or reduced delegate and writes it
        /// back with CompareExchange; if another thread replaced the field meanwhile, the loop
        /// retries with the newer value.
        /// </summary>
        public event RoutedEventHandler MediaStopped
        {
            add
            {
                RoutedEventHandler handler = mediaStopped;
                RoutedEventHandler current;
                do
                {
                    current = handler;
                    RoutedEventHandler next = (RoutedEventHandler)Delegate.Combine(current, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref mediaStopped, next, current);
                }
                while (handler != current);
            }
            remove
            {
                RoutedEventHandler handler = mediaStopped;
                RoutedEventHandler current;
                do
                {
                    current = handler;
                    RoutedEventHandler next = (RoutedEventHandler)Delegate.Remove(current, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref mediaStopped, next, current);
                }
                while (handler != current);
            }
        }

        /// <summary>
        /// Raised both when the base element really ends and when the timer stops playback at the
        /// presented end.
        /// </summary>
        public override event RoutedEventHandler MediaEnded
        {
            add
            {
                RoutedEventHandler handler = mediaEnded;
                RoutedEventHandler current;
                do
                {
                    current = handler;
                    RoutedEventHandler next = (RoutedEventHandler)Delegate.Combine(current, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref mediaEnded, next, current);
                }
                while (handler != current);
            }
            remove
            {
                RoutedEventHandler handler = mediaEnded;
                RoutedEventHandler current;
                do
                {
                    current = handler;
                    RoutedEventHandler next = (RoutedEventHandler)Delegate.Remove(current, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref mediaEnded, next, current);
                }
                while (handler != current);
            }
        }

        /// <summary>
        /// Event for stream change
        /// </summary>
        public event EventHandler AudioStreamChanged
        {
            add
            {
                EventHandler handler = audioStreamChanged;
                EventHandler current;
                do
                {
                    current = handler;
                    EventHandler next = (EventHandler)Delegate.Combine(current, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref audioStreamChanged, next, current);
                }
                while (handler != current);
            }
            remove
            {
                EventHandler handler = audioStreamChanged;
                EventHandler current;
                do
                {
                    current = handler;
                    EventHandler next = (EventHandler)Delegate.Remove(current, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref audioStreamChanged, next, current);
                }
                while (handler != current);
            }
        } 
        #endregion

        /// <summary>
        /// Polling period for CheckPosition, so playback can run past the presented end by up to
        /// about this long before it is stopped.
        /// </summary>
        private TimeSpan positionCheckInterval = TimeSpan.FromMilliseconds(400);

        /// <summary>
        /// Absolute window bounds derived in ApplyPresentedTimes; zero means that side of the
        /// window is unbounded.
        /// </summary>
        private TimeSpan adjustedPresentedStartPosition;
        private TimeSpan adjustedPresentedEndPosition;
        private DispatcherTimer positionCheckTimer;
        /// <summary>
        /// Set just before a stop so the Stopped state handler knows which event to raise; both are
        /// cleared after every Stopped state.
        /// </summary>
        private bool treatStopAsEnd;
        private bool treatStopAsStop;
        
        public CoreSmoothStreamingMediaElement()
            : base()
        {
            // In design mode no handlers are attached and positionCheckTimer stays null.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Event handlers
                this.CurrentStateChanged += new RoutedEventHandler(VideoElement_CurrentStateChanged);
                this.MediaOpened += new RoutedEventHandler(VideoElement_MediaOpened);
                this.ManifestReady += new EventHandler<EventArgs>(CoreSmoothStreamingMediaElement_ManifestReady);
                // Subscribes on base because this class's MediaEnded is redirected to the private
                // delegate it raises from this handler.
                base.MediaEnded += new RoutedEventHandler(VideoElement_MediaEnded);
                this.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(VideoElement_MediaFailed);

                // Set up a timer to do the presented start times
                this.positionCheckTimer = new DispatcherTimer();
                this.positionCheckTimer.Interval = this.positionCheckInterval;
                this.positionCheckTimer.Tick += this.CheckPosition;
            }

            this.LivePlaybackStartPosition = PlaybackStartPosition.MaxBackwardWindow;
        }

        /// <summary>
        /// Marks the stop as explicit so VideoElement_CurrentStateChanged raises MediaStopped. When
        /// the element is already Stopped or Closed, base.Stop is skipped and the flags stay set
        /// until the next Stopped state.
        /// </summary>
        public override void Stop()
        {
            this.treatStopAsEnd = false;
            this.treatStopAsStop = true;
            if ((this.CurrentPlaybackState != PlaybackState.Stopped) &&
                (this.CurrentPlaybackState != PlaybackState.Closed))
            {
                base.Stop();
            }
        }

        /// <summary>
        /// The manifest is the first point where tracks exist, so the bitrate range is applied
        /// here. The completion handler is detached again on media end or failure.
        /// </summary>
        private void CoreSmoothStreamingMediaElement_ManifestReady(object sender, EventArgs e)
        {
            UpdateBitrateRange();
            this.ManifestInfo.SelectStreamsCompleted += new EventHandler<StreamUpdatedListEventArgs>(ManifestInfo_SelectStreamsCompleted);
        }

        /// <summary>
        /// Clears the window, detaches the stream-selection handler and forwards the end to
        /// subscribers of the overridden MediaEnded with fresh arguments.
        /// </summary>
        private void VideoElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            this.CleanUpPresentedTimes();

            if (this.ManifestInfo != null)
            {
                this.ManifestInfo.SelectStreamsCompleted -= new EventHandler<StreamUpdatedListEventArgs>(ManifestInfo_SelectStreamsCompleted);
            }

            var handler = this.mediaEnded;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs());
            }
        }

        private void VideoElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            this.CleanUpPresentedTimes();

            if (this.ManifestInfo != null)
            {
                this.ManifestInfo.SelectStreamsCompleted -= new EventHandler<StreamUpdatedListEventArgs>(ManifestInfo_SelectStreamsCompleted);
            }
        }

        /// <summary>
        /// Derives the window from the current base start, seeks to its start and starts the timer
        /// when either bound is set. The measure pass is invalidated because the natural video size
        /// used for the enforced aspect ratio is known now.
        /// </summary>
        private void VideoElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            this.ApplyPresentedTimes();
                
            if (this.adjustedPresentedStartPosition != TimeSpan.Zero)
            {
                // Setting an end bound already makes IsLive false, so a live stream with an end
                // bound still gets this seek.
                if (!this.IsLive)
                {
                    this.Position = this.adjustedPresentedStartPosition;
                }
            }


            if ((this.adjustedPresentedStartPosition != TimeSpan.Zero) ||
                (this.adjustedPresentedEndPosition != TimeSpan.Zero))
            {
                this.positionCheckTimer.Start();
            }
            
            if (this.UserStartPosition != TimeSpan.Zero)
            {
                Position = this.UserStartPosition;
            }
            
            this.InvalidateMeasure();
        }

        /// <summary>
        /// A Stopped state raises MediaEnded when CheckPosition caused it, MediaStopped when Stop
        /// caused it, and neither for any other stop. Opening reapplies the bitrate range.
        /// </summary>
        private void VideoElement_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            if (this.CurrentState == SmoothStreamingMediaElementState.Stopped)
            {
                this.CleanUpPresentedTimes();

                if (this.treatStopAsEnd && this.mediaEnded != null)
                {
                    this.mediaEnded(sender, e);
                }
                else if (treatStopAsStop && this.mediaStopped != null)
                {
                    this.mediaStopped(sender, e);
                }

                this.treatStopAsEnd = false;
                this.treatStopAsStop = false;
            }

            if (this.CurrentState == SmoothStreamingMediaElementState.Opening)
            {
                this.UpdateBitrateRange();
            }
        }

        public TimeSpan UserStartPosition
        {
            get { return (TimeSpan)GetValue(UserStartPositionProperty); }
            set { SetValue(UserStartPositionProperty, value); }
        }

        /// <summary>
        /// Audio entries among the current segment's available streams; a new empty list when there
        /// is no manifest or no current segment index.
        /// </summary>
        public List<StreamInfo> AudioStreams
        {
            get
            {
                if (this.ManifestInfo != null && this.CurrentSegmentIndex.HasValue)
                {
                    var segment = this.ManifestInfo.Segments[this.CurrentSegmentIndex.Value];
                    var streams = segment.AvailableStreams.Where(s => s.Type == MediaStreamType.Audio);

                    return streams.ToList();
                }
                else
                {
                    return new List<StreamInfo>();
                }
            }
        }

        /// <summary>
        /// First audio entry among the current segment's selected streams, or null when there is
        /// none or no segment.
        /// </summary>
        public StreamInfo SelectedAudioStream
        {
            get
            {
                var segment = this.ManifestInfo != null && this.CurrentSegmentIndex.HasValue ? this.ManifestInfo.Segments[this.CurrentSegmentIndex.Value] : null;
                if (segment == null)
                {
                    return null;
                }

                var streams = segment.SelectedStreams.Where(s => s.Type == MediaStreamType.Audio);
                return streams.FirstOrDefault();
            }

            // Keeps every selected non-audio stream and adds the given one, so all previously
            // selected audio streams are replaced by it. A null value is ignored. The selection is
            // asynchronous, and AudioStreamChanged follows only on success.
            set
            {
                var segment = this.ManifestInfo != null && this.CurrentSegmentIndex.HasValue ? this.ManifestInfo.Segments[this.CurrentSegmentIndex.Value] : null;
                if (value == null || segment == null)
                {
                    return;
                }

                var streams = segment.SelectedStreams.Where(s => s.Type != MediaStreamType.Audio).ToList();
                streams.Add(value);
                segment.SelectStreamsAsync(streams);
            }
        }

        /// <summary>
        /// A cancelled or failed selection is only logged, and AudioStreamChanged is not raised.
        /// </summary>
        private void ManifestInfo_SelectStreamsCompleted(object sender, StreamUpdatedListEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                Logger.Log(new DebugLog { Message = "SelectStreamsCompleted failed.", Sender = this });
                return;
            }

            Logger.Log(new DebugLog { Message = "SelectStreamsCompleted succeded.", Sender = this });

            var handler = this.audioStreamChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Lower bound for video track bitrates, in the same unit as the track Bitrate; changing it
        /// reapplies the range at once.
        /// </summary>
        public ulong MinimumSmoothBitrate
        {
            get { return (ulong)GetValue(MinimumSmoothBitrateProperty); }
            set { SetValue(MinimumSmoothBitrateProperty, value); }
        }

        public static readonly DependencyProperty MinimumSmoothBitrateProperty = DependencyProperty.Register(
            "MinimumSmoothBitrate",
            typeof(ulong),
            typeof(CoreSmoothStreamingMediaElement),
            new PropertyMetadata((ulong)0, OnMinimumSmoothBitrateChanged));

        private static void OnMinimumSmoothBitrateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CoreSmoothStreamingMediaElement)d).UpdateBitrateRange();
        }

        /// <summary>
        /// Upper bound for video track bitrates; zero means the fixed cap in UpdateBitrateRange is
        /// used instead.
        /// </summary>
        public ulong MaximumSmoothBitrate
        {
            get { return (ulong)GetValue(MaximumSmoothBitrateProperty); }
            set { SetValue(MaximumSmoothBitrateProperty, value); }
        }

        public static readonly DependencyProperty MaximumSmoothBitrateProperty = DependencyProperty.Register(
            "MaximumSmoothBitrate",
            typeof(ulong),
            typeof(CoreSmoothStreamingMediaElement),
            new PropertyMetadata((ulong)0, OnMaximumSmoothBitrateChanged));

        private static void OnMaximumSmoothBitrateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CoreSmoothStreamingMediaElement)d).UpdateBitrateRange();
        }

        /// <summary>
        /// For example, minimum 300000 with maximum 0 keeps tracks from 300000 up to 100000000.
        /// Minimum 0 with maximum 0 keeps every track up to that cap.
        /// </summary>
        private void UpdateBitrateRange()
        {
            if (this.MaximumSmoothBitrate > 0)
            {
                this.LimitBitrate(this.MinimumSmoothBitrate, this.MaximumSmoothBitrate);
            }
            else
            {
                this.LimitBitrate(this.MinimumSmoothBitrate, 100000000);
            }
        }

        /// <summary>
        /// Walks every segment and every video stream and selects only the tracks inside the range;
        /// audio and other streams are untouched. Before the manifest is ready this does nothing.
        /// </summary>
        private void LimitBitrate(ulong minimumBitrate, ulong maximumBitrate)
        {
            if (this.ManifestInfo != null)
            {
                foreach (var segment in this.ManifestInfo.Segments)
                {
                    var streams = segment.AvailableStreams;
                    foreach (var stream in streams)
                    {
                        if (stream.Type == MediaStreamType.Video)
                        {
                            var tracks = stream.AvailableTracks.ToList();

                            // Both bounds are inclusive: with 500000 to 1500000, a 1500000 track
                            // is kept and a 1600000 track is dropped. When no track matches, an
                            // empty list is passed.
                            var resultTracks = tracks.Where(ti => ti.Bitrate <= maximumBitrate && ti.Bitrate >= minimumBitrate).ToList();

                            stream.SelectTracks(resultTracks, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Offset from base.StartPosition where presentation begins; zero means no start bound.
        /// </summary>
        public static readonly DependencyProperty PresentedStartPositionProperty = DependencyProperty.Register(
            "PresentedStartPosition",
            typeof(TimeSpan),
            typeof(CoreSmoothStreamingMediaElement),
            new PropertyMetadata(TimeSpan.Zero, OnPresentedStartPositionChanged));

        public TimeSpan PresentedStartPosition
        {
            get { return (TimeSpan)GetValue(PresentedStartPositionProperty); }
            set { SetValue(PresentedStartPositionProperty, value); }
        }

        private static void OnPresentedStartPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CoreSmoothStreamingMediaElement)d).OnPresentedStartOrEndPositionChanged(e);
        }

        /// <summary>
        /// Offset from base.StartPosition where presentation ends; zero means no end bound.
        /// </summary>
        public static readonly DependencyProperty PresentedEndPositionProperty = DependencyProperty.Register(
            "PresentedEndPosition",
            typeof(TimeSpan),
            typeof(CoreSmoothStreamingMediaElement),
            new PropertyMetadata(TimeSpan.Zero, OnPresentedEndPositionChanged));

        public TimeSpan PresentedEndPosition
        {
            get { return (TimeSpan)GetValue(PresentedEndPositionProperty); }
            set { SetValue(PresentedEndPositionProperty, value); }
        }

        private static void OnPresentedEndPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CoreSmoothStreamingMediaElement)d).OnPresentedStartOrEndPositionChanged(e);
        }

        /// <summary>
        /// The window is recomputed only outside Opening, Closed and Stopped, because MediaOpened
        /// recomputes it after opening. The timer decision uses the adjusted values, which in those
        /// states are whatever the last apply or cleanup left.
        /// </summary>
        private void OnPresentedStartOrEndPositionChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((this.CurrentState != SmoothStreamingMediaElementState.Opening) &&
                (this.CurrentState != SmoothStreamingMediaElementState.Closed) &&
                (this.CurrentState != SmoothStreamingMediaElementState.Stopped))
            {
                this.ApplyPresentedTimes();
            }

            if (this.adjustedPresentedStartPosition > TimeSpan.Zero || this.adjustedPresentedEndPosition > TimeSpan.Zero)
            {
                this.positionCheckTimer.Start();
            }
            else
            {
                this.positionCheckTimer.Stop();
            }
        }

        /// <summary>
        /// With an end bound set, a live stream reports itself as not live, so it is treated as
        /// bounded content.
        /// </summary>
        public override bool IsLive
        {
            get
            {
                return this.adjustedPresentedEndPosition == TimeSpan.Zero && base.IsLive;
            }
        }

        /// <summary>
        /// Returns EndPosition itself, an absolute position and not a length, whenever the content
        /// is not live or any window bound is set.
        /// </summary>
        public override TimeSpan EstimatedDuration
        {
            get
            {
                if (!this.IsLive || this.adjustedPresentedEndPosition > TimeSpan.Zero || adjustedPresentedStartPosition > TimeSpan.Zero)
                {
                    return this.EndPosition;
                }

                return base.EstimatedDuration;
            }
        }

        /// <summary>
        /// Position measured from StartPosition, which is the window start when one is set.
        /// Example: base start 10 s and presented start 5 s give 15 s, so a Position of 20 s reads
        /// as 5 s.
        /// </summary>
        public TimeSpan RelativePosition
        {
            get
            {
                return this.Position - this.StartPosition;
            }

            set
            {
                this.Position = value + this.StartPosition;
            }
        }

        public override TimeSpan StartPosition
        {
            get
            {
                if (this.adjustedPresentedStartPosition > TimeSpan.Zero)
                {
                    return this.adjustedPresentedStartPosition;
                }

                return base.StartPosition;
            }
        }

        /// <summary>
        /// The window end when set; otherwise the base end, with any exception from the base turned
        /// into zero.
        /// </summary>
        public override TimeSpan EndPosition
        {
            get 
            {
                if (this.adjustedPresentedEndPosition > TimeSpan.Zero)
                {
                    return this.adjustedPresentedEndPosition;
                }
                else
                {
                    try
                    {
                        return base.EndPosition;
                    }
                    catch
                    {
                        return TimeSpan.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// The 3 second slack lets small drifts before the window start pass without a seek.
        /// Example: with start 15 s, 11 s is below 12 s and snaps to 15 s, while 13 s is left
        /// alone. With no start bound the threshold is -3 s, so this branch does not fire.
        /// </summary>
        private void CheckPosition(object sender, EventArgs e)
        {
            if (this.Position < this.adjustedPresentedStartPosition - TimeSpan.FromSeconds(3))
            {
                // Reset to the start position
                this.Position = this.adjustedPresentedStartPosition;
            }
            else if (this.adjustedPresentedEndPosition > TimeSpan.Zero && this.Position > this.adjustedPresentedEndPosition)
            {
                // STOP!
                this.treatStopAsEnd = true;
                this.treatStopAsStop = false;
                base.Stop();
            }
        }


        /// <summary>
        /// Stops polling and forgets the absolute window. The Presented dependency values are kept,
        /// so the next MediaOpened derives the window again.
        /// </summary>
        private void CleanUpPresentedTimes()
        {
            this.positionCheckTimer.Stop();
            this.adjustedPresentedStartPosition = TimeSpan.Zero;
            this.adjustedPresentedEndPosition = TimeSpan.Zero;
        }

        /// <summary>
        /// Example: base start 10 s and presented end 60 s give an adjusted end of 70 s. For
        /// non-smooth content the adjusted values are left unchanged.
        /// </summary>
        private void ApplyPresentedTimes()
        {
            if (this.IsSmoothStream)
            {
                if (this.PresentedStartPosition != TimeSpan.Zero)
                {
                    this.adjustedPresentedStartPosition = base.StartPosition.Add(this.PresentedStartPosition);
                }
                else
                {
                    this.adjustedPresentedStartPosition = TimeSpan.Zero;
                }

                if (this.PresentedEndPosition != TimeSpan.Zero)
                {
                    this.adjustedPresentedEndPosition = base.StartPosition.Add(this.PresentedEndPosition);
                }
                else
                {
                    this.adjustedPresentedEndPosition = TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Width-to-height ratio to display; zero or less disables enforcement and restores uniform
        /// stretching.
        /// </summary>
        public double EnforcedAspectRatio
        {
            get { return (double)GetValue(EnforcedAspectRatioProperty); }
            set { SetValue(EnforcedAspectRatioProperty, value); }
        }

        public static readonly DependencyProperty EnforcedAspectRatioProperty = DependencyProperty.Register(
            "EnforcedAspectRatio",
            typeof(double),
            typeof(CoreSmoothStreamingMediaElement),
            new PropertyMetadata(0.0, OnEnforceAspectRatioChanged));

        private static void OnEnforceAspectRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CoreSmoothStreamingMediaElement)d).InvalidateMeasure();
        }

        /// <summary>
        /// Enforcement applies only when the requested ratio differs from the natural one by more
        /// than 10 percent. Example: 1280x720 is about 1.778, so 1.6 to 1.956 is tolerated, and
        /// 1.333 switches to Fill. With an available 800x400, whose ratio of 2 exceeds 1.333, the
        /// width becomes 400 × 1.333, about 533.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size newSize = availableSize;

            if (this.EnforcedAspectRatio > 0 && this.NaturalVideoHeight > 0)
            {
                double currentAspectRatio = (double)this.NaturalVideoWidth / (double)this.NaturalVideoHeight;
                if (this.EnforcedAspectRatio < (currentAspectRatio * 0.9) ||
                    this.EnforcedAspectRatio > (currentAspectRatio * 1.1))
                {
                    this.Stretch = Stretch.Fill;
                    if ((availableSize.Width / availableSize.Height) > this.EnforcedAspectRatio)
                    {
                        newSize.Width = availableSize.Height * this.EnforcedAspectRatio;
                    }
                    else
                    {
                        newSize.Height = availableSize.Width / this.EnforcedAspectRatio;
                    }

                    // Only the first visual child is measured with the reduced size, and that size
                    // is returned without calling the base measure.
                    if (VisualTreeHelper.GetChildrenCount(this) > 0)
                    {
                        FrameworkElement child = VisualTreeHelper.GetChild(this, 0) as FrameworkElement;
                        if (child != null)
                        {
                            child.Measure(newSize);
                        }
                    }

                    return newSize;
                }
            }

            this.Stretch = Stretch.Uniform;
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Repeats the measure calculation on the final size so the base arranges content in the
        /// narrowed or shortened box; Stretch is left as MeasureOverride set it.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size newSize = finalSize;

            if (this.EnforcedAspectRatio > 0 && this.NaturalVideoHeight > 0)
            {
                double currentAspectRatio = (double)this.NaturalVideoWidth / (double)this.NaturalVideoHeight;
                if (this.EnforcedAspectRatio < (currentAspectRatio * 0.9) ||
                    this.EnforcedAspectRatio > (currentAspectRatio * 1.1))
                {
                    if ((finalSize.Width / finalSize.Height) > this.EnforcedAspectRatio)
                    {
                        newSize.Width = finalSize.Height * this.EnforcedAspectRatio;
                    }
                    else
                    {
                        newSize.Height = finalSize.Width / this.EnforcedAspectRatio;
                    }
                }
            }

            return base.ArrangeOverride(newSize);
        }
    }
}
