/*
 * Keeps a smooth streaming media element and its template's transport controls in step. It shows
 * position, duration, bitrate and a loading state, and shows or hides the controls as the mouse
 * moves. OnApplyTemplate looks up the named parts and hooks each button through WireButton, so a
 * click does nothing until a media element exists. When it finds a media element, it starts a 250
 * ms status timer. UpdateStatus runs both from that timer and from the media element's state
 * changes. ActivateControls cancels any pending hide. Leaving with the mouse, or clearing
 * KeepControlsActive, starts a three-second timer whose tick calls DeactivateControls.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.SilverlightMediaFramework.Player;

namespace Obnoria.Controls.Toolbox
{
    /// <summary>
    /// The video area of the player: holds the media element and its transport controls
    /// (play/pause, stop, skip back and forward, go to live, full screen, position and duration),
    /// the quality element, the timeline markers and the in-stream data. The controls are activated while the mouse is over it.
    /// </summary>
    [TemplatePart(Name = ElementName.MediaElement, Type = typeof(CoreSmoothStreamingMediaElement))]
    [TemplatePart(Name = ElementName.PlayPauseButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = ElementName.StopButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = ElementName.SkipBackButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = ElementName.SkipForwardButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = ElementName.GoToLiveButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = ElementName.FullscreenButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = ElementName.PositionDisplay, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementName.DurationDisplay, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementName.Quality, Type = typeof(BitrateDetailsElement))]
    [TemplateVisualState(Name = VisualStateName.ControlsActive, GroupName = "ControlsStates")]
    [TemplateVisualState(Name = VisualStateName.ControlsInactive, GroupName = "ControlsStates")]
    [TemplateVisualState(Name = VisualStateName.Loading, GroupName = "MediaStates")]
    [TemplateVisualState(Name = VisualStateName.Ready, GroupName = "MediaStates")]
    public class PlayerConsole : Control
    {
        #region Private ElementName Constants
        private static class ElementName
        {
            public const string MediaElement = "MediaElement";
            public const string PlayPauseButton = "PlayPauseButton";
            public const string StopButton = "StopButton";
            public const string SkipBackButton = "SkipBackButton";
            public const string SkipForwardButton = "SkipForwardButton";
            public const string GoToLiveButton = "GoToLiveButton";
            public const string FullscreenButton = "FullscreenButton";
            public const string PositionDisplay = "PositionDisplay";
            public const string DurationDisplay = "DurationDisplay";
            public const string Quality = "Quality";
        }

        private static class VisualStateName
        {
            public const string ControlsActive = "ControlsActive";
            public const string ControlsInactive = "ControlsInactive";
            public const string Loading = "Loading";
            public const string Ready = "Ready";
        }
        #endregion

        /// <summary>
        /// Skip moves the position by this amount either way, and a backward skip is clamped at
        /// StartPosition.
        /// </summary>
        private static readonly TimeSpan SkipStep = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Delay between the mouse leaving (or KeepControlsActive becoming false) and the controls
        /// hiding; an activation within this window stops the timer and cancels the hide.
        /// </summary>
        private static readonly TimeSpan ControlsTimeout = TimeSpan.FromSeconds(3);

        public static readonly DependencyProperty MarkerDataProperty = DependencyProperty.Register("MarkerData", typeof(MarkerData), typeof(PlayerConsole), new PropertyMetadata(null));

        public static readonly DependencyProperty InStreamDataProperty = DependencyProperty.Register("InStreamData", typeof(InStreamDataCollection), typeof(PlayerConsole), new PropertyMetadata(null));

        /// <summary>
        /// Changes go through OnKeepControlsActiveChanged, so setting it true shows the controls at
        /// once and setting it false only schedules a hide.
        /// </summary>
        public static readonly DependencyProperty KeepControlsActiveProperty = DependencyProperty.Register("KeepControlsActive", typeof(bool), typeof(PlayerConsole), new PropertyMetadata(false, OnKeepControlsActiveChanged));

        private TextBlock positionDisplay;
        private TextBlock durationDisplay;
        private DispatcherTimer statusTimer;
        private DispatcherTimer controlsTimer;
        /// <summary>
        /// Tracks the ControlsStates group so that ActivateControls and DeactivateControls switch
        /// state and raise their events only on a real change.
        /// </summary>
        private bool controlsActive;

        public PlayerConsole()
        {
            DefaultStyleKey = typeof(PlayerConsole);
            // Setting these through the dependency properties gives bindings non-null collections
            // instead of the metadata default of null.
            InStreamData = new InStreamDataCollection();
            MarkerData = new MarkerData();

            // Polls four times a second because the position moves continuously, while
            // CurrentStateChanged fires only on state changes; the timer is started in
            // OnApplyTemplate once a media element is found.
            statusTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            statusTimer.Tick += (s, e) => UpdateStatus();
            controlsTimer = new DispatcherTimer { Interval = ControlsTimeout };
            // This tick is the only way the controls hide after the timeout.
            controlsTimer.Tick += (s, e) => DeactivateControls();
        }

        #region Properties

        /// <summary>The media element of the template (null until the template is applied).</summary>
        public CoreSmoothStreamingMediaElement MediaElement { get; private set; }

        /// <summary>The quality element of the template (null when it has none).</summary>
        public BitrateDetailsElement Quality { get; private set; }

        public MarkerData MarkerData
        {
            get { return (MarkerData)GetValue(MarkerDataProperty); }
            set { SetValue(MarkerDataProperty, value); }
        }

        public InStreamDataCollection InStreamData
        {
            get { return (InStreamDataCollection)GetValue(InStreamDataProperty); }
            set { SetValue(InStreamDataProperty, value); }
        }

        /// <summary>While true the controls stay active (e.g. while the mouse is over them).</summary>
        public bool KeepControlsActive
        {
            get { return (bool)GetValue(KeepControlsActiveProperty); }
            set { SetValue(KeepControlsActiveProperty, value); }
        }

        #endregion

        #region Events

        /// <summary>Raised when the media element has come with the template.</summary>
        public event EventHandler<EventArgs> ContentChanged;

        public event EventHandler ControlsActivated;

        public event EventHandler ControlsDeactivated;

        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A missing part yields null here, and UpdateStatus checks each display and Quality
            // for null, so a template may leave any of them out.
            positionDisplay = GetTemplateChild(ElementName.PositionDisplay) as TextBlock;
            durationDisplay = GetTemplateChild(ElementName.DurationDisplay) as TextBlock;
            Quality = GetTemplateChild(ElementName.Quality) as BitrateDetailsElement;

            // Each action uses MediaElement without a check of its own and relies on WireButton's
            // click handler testing it for null first.
            WireButton(ElementName.PlayPauseButton, PlayPause);
            WireButton(ElementName.StopButton, () => MediaElement.Stop());
            WireButton(ElementName.SkipBackButton, () => Skip(-SkipStep));
            WireButton(ElementName.SkipForwardButton, () => Skip(SkipStep));
            WireButton(ElementName.GoToLiveButton, () => MediaElement.StartSeekToLive());
            // Toggles the Silverlight host's full screen mode; it doesn't use the media element,
            // but WireButton still ignores the click until one is present.
            WireButton(ElementName.FullscreenButton, () => Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen);

            var mediaElement = GetTemplateChild(ElementName.MediaElement) as CoreSmoothStreamingMediaElement;
            // Only a different element is adopted, so reapplying a template that yields the same
            // element doesn't subscribe again or raise ContentChanged twice; a template without
            // one sets MediaElement to null and UpdateStatus then returns early.
            if (mediaElement != MediaElement)
            {
                MediaElement = mediaElement;
                if (MediaElement != null)
                {
                    MediaElement.CurrentStateChanged += (s, e) => UpdateStatus();
                    statusTimer.Start();
                }

                // Copying the delegate first means a subscriber that detaches between the null
                // check and the call can't cause a null call.
                var handler = ContentChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }

            // Starts hidden without a transition (false).
            VisualStateManager.GoToState(this, VisualStateName.ControlsInactive, false);
            UpdateStatus();
        }

        /// <summary>
        /// Looks the button up by name; a button missing from the template is skipped without
        /// error.
        /// </summary>
        private void WireButton(string name, Action action)
        {
            var button = GetTemplateChild(name) as ButtonBase;
            if (button != null)
            {
                button.Click += (s, e) =>
                {
                    if (MediaElement != null)
                    {
                        action();
                    }
                };
            }
        }

        private void PlayPause()
        {
            // Buffering counts as playing, so pressing during a stall pauses rather than calling
            // Play again.
            if (MediaElement.CurrentPlaybackState == PlaybackState.Playing || MediaElement.CurrentPlaybackState == PlaybackState.Buffering)
            {
                MediaElement.Pause();
            }
            else
            {
                MediaElement.Play();
            }
        }

        private void Skip(TimeSpan step)
        {
            // Example: at 0:05 with StartPosition 0:00, skipping back gives -0:05, which is
            // clamped to 0:00; a forward skip has no upper clamp here.
            var position = MediaElement.Position + step;
            MediaElement.Position = position < MediaElement.StartPosition ? MediaElement.StartPosition : position;
        }

        private void UpdateStatus()
        {
            if (MediaElement == null)
            {
                return;
            }

            if (positionDisplay != null)
            {
                // Shown relative to StartPosition, e.g. position 1:02:30 with start 1:00:00
                // displays 02:30.
                positionDisplay.Text = FormatTime(MediaElement.Position - MediaElement.StartPosition);
            }

            if (durationDisplay != null)
            {
                durationDisplay.Text = FormatTime(MediaElement.EstimatedDuration);
            }

            // a smooth stream's bitrate is the track it plays (a plain stream's comes from the bitrate list), in kbps
            if (Quality != null && Quality.IsSmooth && MediaElement.VideoPlaybackTrack != null)
            {
                // Both values are divided by 1000, so a track of 1,500,000 shows as 1500; the
                // maximum is taken over all tracks available in the stream that is playing.
                Quality.BitrateValue = MediaElement.VideoPlaybackTrack.Bitrate / 1000;
                Quality.MaximumBitrate = MediaElement.VideoPlaybackTrack.Stream.AvailableTracks.Max(t => t.Bitrate) / 1000;
            }

            var state = MediaElement.CurrentPlaybackState;
            // Only these three states show Loading; any other state shows Ready.
            var loading = state == PlaybackState.Opening || state == PlaybackState.Buffering || state == PlaybackState.AcquiringLicense;
            VisualStateManager.GoToState(this, loading ? VisualStateName.Loading : VisualStateName.Ready, true);
        }

        private static string FormatTime(TimeSpan time)
        {
            // A time of at least one hour gets an hours field: 1:05:03 shows as "1:05:03", while
            // 0:04:07 shows as "04:07".
            return time.TotalHours >= 1 ? time.ToString(@"h\:mm\:ss") : time.ToString(@"mm\:ss");
        }

        #region Controls activation

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            ActivateControls();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // While KeepControlsActive is true, no hide is scheduled; clearing it later starts the
            // timer instead.
            if (!KeepControlsActive)
            {
                controlsTimer.Start();
            }
        }

        /// <summary>
        /// The cast holds because the property is registered on PlayerConsole.
        /// </summary>
        private static void OnKeepControlsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var console = (PlayerConsole)d;
            if ((bool)e.NewValue)
            {
                console.ActivateControls();
            }
            else
            {
                // Schedules the hide rather than hiding at once; a mouse enter before the tick
                // cancels it.
                console.controlsTimer.Start();
            }
        }

        private void ActivateControls()
        {
            // Stopped first, so a pending hide is cancelled even when the controls are already
            // active.
            controlsTimer.Stop();
            if (controlsActive)
            {
                return;
            }

            controlsActive = true;
            VisualStateManager.GoToState(this, VisualStateName.ControlsActive, true);
            var handler = ControlsActivated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void DeactivateControls()
        {
            controlsTimer.Stop();
            // No-op when the controls are already hidden or KeepControlsActive pins them.
            if (!controlsActive || KeepControlsActive)
            {
                return;
            }

            controlsActive = false;
            VisualStateManager.GoToState(this, VisualStateName.ControlsInactive, true);
            var handler = ControlsDeactivated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
