/*
 * Hosts a templated media player whose settings load from a URL chosen by the referrer; once they
 * arrive, a MainViewModel is built with its data clients. Settings and template may finish in
 * either order, and whichever of ApplySettings, OnApplyTemplate or videoPlayer_ContentChanged
 * finds both the view model and the media element present replays the queued properties and calls
 * SetupBindingsAndEvents. Property changes made before the view model exists wait in
 * controlPropertyQueue. The view model's events are raised again as the control's own, and login
 * or purchase requests put an access view into the template's panel.
 */
namespace Obnoria.Controls
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Input;
    using Obnoria.Controls.Toolbox;
    using Obnoria.Data.oldAndBad;
    using Obnoria.Data;
    using Obnoria.Data.Clients;
    using Obnoria.Model;
    using MVVM.Observer;
    using Microsoft.SilverlightMediaFramework.Logging;
    using Microsoft.Web.Media.SmoothStreaming;
    using System.Windows.Controls;
    using Microsoft.SilverlightMediaFramework;
    using Obnoria.Services.Access;
    using Obnoria.Model.Helpers;
    using Obnoria.Model.Logging;
    using Microsoft.SilverlightMediaFramework.Player;
    using Obnoria.Services;
    using System.Xml.Linq;
    using Obnoria.ViewModels;
    using System.Reflection;
    using System.ComponentModel;
    using CoreSmoothStreamingMediaElement = Obnoria.Controls.Toolbox.CoreSmoothStreamingMediaElement;
	#endregion

    /// <summary>
    /// A TemplatePart representing the backstage area, lets the player display interaction-controls when playback is stopped.
    /// </summary>
    [TemplatePart(Name = ElementName.TemplateRoot, Type = typeof(Panel))]
    [TemplatePart(Name = ElementName.Backstage, Type = typeof(Backstage))]
    [TemplatePart(Name = ElementName.Poster, Type = typeof (Poster))]
    [ScriptableType]
	[TemplateVisualState(Name = VisualStateName.OK, GroupName = "OperationalStates")]
    [TemplatePart(Name = ElementName.MediaElement, Type = typeof(CoreSmoothStreamingMediaElement))]
    [TemplatePart(Name = ElementName.VideoPlayer, Type = typeof(PlayerConsole))]
    [TemplateVisualState(Name = VisualStateName.BackstageView, GroupName = "OperationalStates")]
    public partial class CompletePlayer : Control, IPlayerEvents
    {
		#region Private Statics
		/// <summary>
		/// Each registration picks the callback that decides how a change travels.
		/// OnExposedPropertyChanged forwards the change to the view model or queues it,
		/// OnIsPausedPropertyChanged drives the media element, and
		/// OnVideoPlayerStylePropertyChanged restyles the console. PlaybackDetails, AssetMetadata,
		/// InStreamData, ControlsPadding and VideoOverlay have no callback, so setting them never
		/// reaches the view model along this path.
		/// </summary>
		static CompletePlayer()
		{
			// Three of the four entries carry a {0} format slot. Filling it is left to
			// Settings.ApplySettingsSource, which the constructors call with the referrer beside
			// the URL.
			settingsUrls = new Dictionary<SettingsKey, string> 
			{ 
				{ SettingsKey.Home, "http://webtv.broadcaster.example/webtv/obnoria/sl/settings.do?referrer={0}" },
				{ SettingsKey.Eldarix, "http://203.0.113.127/webtv/obnoria/sl/settings.do" },
				{ SettingsKey.Developer, "http://localhost/webtv/obnoria/sl/settings.do?referrer={0}" },
				{ SettingsKey.Norromex, "http://www.sportschannel.example/channel/sl/settings.do?referrer={0}" }
			};

			PlaybackProperty = DependencyProperty.Register("Playback", typeof(PlaybackBase), typeof(CompletePlayer), new PropertyMetadata(null, OnExposedPropertyChanged));

			PlaybackDetailsProperty = DependencyProperty.Register("PlaybackDetails", typeof(PlaybackDetails), typeof(CompletePlayer), new PropertyMetadata(null));

			AssetMetadataProperty = DependencyProperty.Register("AssetMetadata", typeof(AssetMetadata), typeof(CompletePlayer), new PropertyMetadata(null));

			// A reference-type default in metadata is one object shared by every CompletePlayer,
			// until SetupInstreamDataHandling assigns the console's own collection to this
			// property.
			InStreamDataProperty = DependencyProperty.Register("InStreamData", typeof(InStreamDataCollection), typeof(CompletePlayer), new PropertyMetadata(new InStreamDataCollection()));

			AutoPlayProperty = DependencyProperty.Register("AutoPlay", typeof(bool), typeof(CompletePlayer), new PropertyMetadata(false, OnExposedPropertyChanged));

			EndSuggestionsProperty = DependencyProperty.Register("EndSuggestions", typeof(int), typeof(CompletePlayer), new PropertyMetadata(0, OnExposedPropertyChanged));

			DurationProperty = DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(CompletePlayer), new PropertyMetadata(TimeSpan.Zero, OnExposedPropertyChanged));

			IsPausedProperty = DependencyProperty.Register("IsPaused", typeof(bool), typeof(CompletePlayer), new PropertyMetadata(false, OnIsPausedPropertyChanged));

			GoToLiveWhenPlayProperty = DependencyProperty.Register("GoToLiveWhenPlay", typeof(bool), typeof(CompletePlayer), new PropertyMetadata(false, OnExposedPropertyChanged));

			IsMutedProperty = DependencyProperty.Register("IsMuted", typeof(bool), typeof(CompletePlayer), new PropertyMetadata(false, OnExposedPropertyChanged));

			// This default reaches the view model only if Volume is set explicitly. ApplySettings
			// otherwise gives the view model Settings.DefaultVolume.
			VolumeProperty = DependencyProperty.Register("Volume", typeof(double), typeof(CompletePlayer), new PropertyMetadata(0.8d, OnExposedPropertyChanged));

			IsPlayingProperty = DependencyProperty.Register("IsPlaying", typeof(bool), typeof(CompletePlayer), new PropertyMetadata(false, OnExposedPropertyChanged));

			ControlsPaddingProperty = DependencyProperty.Register("ControlsPadding", typeof(Thickness), typeof(CompletePlayer), new PropertyMetadata(new Thickness(0)));

			AdOptionsProperty = DependencyProperty.Register("AdOptions", typeof(AdOptions), typeof(CompletePlayer), new PropertyMetadata(new AdOptions { IsAdsAllowed = true }, OnExposedPropertyChanged));

			IsAssetInfoOverlayEnabledProperty = DependencyProperty.Register("IsAssetInfoOverlayEnabled", typeof(bool), typeof(CompletePlayer), new PropertyMetadata(true, OnExposedPropertyChanged));

			VideoPlayerStyleProperty = DependencyProperty.Register("VideoPlayerStyle", typeof(Style), typeof(CompletePlayer), new PropertyMetadata(null, OnVideoPlayerStylePropertyChanged));

			VideoOverlayProperty = DependencyProperty.Register("VideoOverlay", typeof(object), typeof(CompletePlayer), new PropertyMetadata(null, null));

            // The session client is shared by all players; the first call to ApplySettings creates
            // and fetches it, using that player's settings.
            sessionControlClient = null;
		}
		#endregion

        #region Private ElementName Constants
        /// <summary>
        /// Names of the template children that OnApplyTemplate looks up. Each lookup uses "as", so
        /// a missing or mistyped part yields null instead of throwing.
        /// </summary>
        private static class ElementName
        {
            public const string VideoPlayer = "VideoPlayer";
            public const string MediaElement = "MediaElement";
            public const string AccessElement = "AccessElement";
            public const string TemplateRoot = "TemplateRoot";
            public const string Backstage = "Backstage";
            public const string Poster = "Poster";
        }
        #endregion

        #region Private SettingsKey Enum
        /// <summary>
        /// Referrer strings are parsed into these names case-insensitively by the referrer-taking
        /// constructors.
        /// </summary>
        private enum SettingsKey
        {
            Home = 0,
            Developer = 1,
            Eldarix = 2,
            Norromex = 3
        }
        #endregion

        #region Private VisualState Constants
		private static class VisualStateName
        {
            public const string OK = "OK";
            public const string BackstageView = "BackstageView";
        }
        #endregion

		#region private fields

		/// <summary>
		/// Starts as the Home URL; a constructor whose referrer names a known key replaces it.
		/// </summary>
		private string sUrl = settingsUrls[SettingsKey.Home];
		/// <summary>
		/// Keeps the latest value of each exposed property that changed before the view model
		/// existed, one entry per property, so a second change overwrites the first.
		/// ApplyExposedProperties replays these values and then empties the queue.
		/// </summary>
		private Dictionary<DependencyProperty, object> controlPropertyQueue = new Dictionary<DependencyProperty, object>();
        #endregion

        #region Protected Fields

        /// <summary>
        /// Taken from the template in OnApplyTemplate; mediaElement may arrive later through the
        /// console's ContentChanged event.
        /// </summary>
        protected PlayerConsole videoPlayer;
        protected CoreSmoothStreamingMediaElement mediaElement;
        /// <summary>Main view model holding the application state logic.</summary>
		private MainViewModel viewModel;
		private IAccessView accessView;
        /// <summary>View containing controls that allow the user to interact when the player is in backstage-mode (media is stopped).</summary>
		private Backstage backstage;
		protected Panel templateRoot;
        /// <summary>generic image presenter.</summary>
        private Poster poster;
        /// <summary>Performs bandwidth checks.</summary>
		private BandwidthTester bandwidthTester;
        ///<summary>Overall app persistens settings client</summary>
		private AppStorageClient appStorageClient;
        private InStreamItemsClient inStreamItemsClient;
        /// <summary>
        /// Stores the last acquirer offered through DrmLicenseRequested. The handler that stores it
        /// is added in ApplyExposedProperties before queued properties are replayed, so a request
        /// raised during that replay is kept, and SetupBindingsAndEvents then gives it to the media
        /// element.
        /// </summary>
        private ExplicitLicenseAcquirer tempLicenseAquirer;
        ///<summary>Manager for Ads</summary>
        protected IAdManager adManager;

        /// <summary>
        /// While this is null, login, purchase and reset requests are not subscribed in
        /// SetupBindingsAndEvents, and addRemoveAccessView returns false.
        /// </summary>
        protected IAccessService accessService;

        protected bool isAccessViewsEnabled;
		#endregion  

		#region private statics

		/// <summary>
		/// These clients and loggers are static, so they are created once by whichever player
		/// applies settings first and reused by all later players.
		/// </summary>
		private static SessionControlClient sessionControlClient;
        private static PlaybackLogger playbackLogger;
        private static JavascriptLogDumper jsLogger;
		private static Dictionary<SettingsKey, string> settingsUrls;			
		#endregion

		#region public properties

        /// <summary>
        /// Set from the executing assembly's version by LookupVersion in every constructor.
        /// </summary>
        public string Version { get; protected set; }

        /// <summary>
        /// The constructors read this through the virtual getter, so an override decides which URL
        /// the parameterless, referrer-only and Settings-taking constructors load from.
        /// </summary>
        protected virtual string SettingsUrl
		{
			get { return sUrl; }
			private set { sUrl = value; }
		}       

		#region Obnoria standard properties

        public PlaybackBase Playback
        {
            get { return (PlaybackBase)GetValue(PlaybackProperty); }
            set { SetValue(PlaybackProperty, value); }
        }

        public static readonly DependencyProperty PlaybackProperty;

        public PlaybackDetails PlaybackDetails
        {
            get { return (PlaybackDetails)GetValue(PlaybackDetailsProperty); }
            set { SetValue(PlaybackDetailsProperty, value); }
        }

        public static readonly DependencyProperty PlaybackDetailsProperty;

        public AssetMetadata AssetMetadata
        {
            get { return (AssetMetadata)GetValue(AssetMetadataProperty); }
            set { SetValue(AssetMetadataProperty, value); }
        }

        public static readonly DependencyProperty AssetMetadataProperty;

        public InStreamDataCollection InStreamData
        {
            get { return (InStreamDataCollection)GetValue(InStreamDataProperty); }
            set { SetValue(InStreamDataProperty, value); }
        }

        public static readonly DependencyProperty InStreamDataProperty;

        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }            
        }

        public static readonly DependencyProperty AutoPlayProperty;

        public int EndSuggestions
        {
            get { return (int)GetValue(EndSuggestionsProperty); }
            set { SetValue(EndSuggestionsProperty, value); }
        }

        public static readonly DependencyProperty EndSuggestionsProperty;

        /// <summary>
        /// Not a dependency property: it passes straight through to the view model. Before settings
        /// load, reads give zero and writes are dropped without being queued.
        /// </summary>
        public TimeSpan Position
        {
            get { return viewModel != null ? viewModel.Position : TimeSpan.Zero; }
            set { if (viewModel != null) { viewModel.Position = value; } }
        }

        /// <summary>
        /// Example: 90.5 becomes 1 minute 30.5 seconds and goes through Position, so the same
        /// view-model rule applies.
        /// </summary>
        public double PositionSeconds
        {
            get { return Position.TotalSeconds; }
            set { Position = TimeSpan.FromSeconds(value); }
        }

        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public static readonly DependencyProperty DurationProperty;

        public double DurationSeconds
        {
            get { return Duration.TotalSeconds; }
        }

        public bool IsPaused
        {
            get { return (bool)GetValue(IsPausedProperty); }
            set { SetValue(IsPausedProperty, value); }
        }

        public static readonly DependencyProperty IsPausedProperty;

        /// <summary>
        /// If the player isn't ready, the change is queued like any exposed property. Otherwise
        /// true pauses the media element unless it is already paused, and false resumes playback; a
        /// live smooth stream also seeks to the live edge when GoToLiveWhenPlay is set.
        /// </summary>
        protected static void OnIsPausedPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var cp = sender as CompletePlayer;

            // Ready means that the view model, the console and the media element all exist and the
            // media element has either a plain or a smooth-streaming source.
            if (cp.viewModel == null || cp.videoPlayer == null || cp.mediaElement == null || (cp.mediaElement.Source == null && cp.mediaElement.SmoothStreamingSource == null))
            {
                OnExposedPropertyChanged(sender, args);
                return;
            }

            var newValue = (bool)args.NewValue;

            // In these two states the change is dropped outright: it is neither applied to the
            // media element nor queued.
            if (cp.mediaElement.CurrentPlaybackState == PlaybackState.Closed || cp.mediaElement.CurrentPlaybackState == PlaybackState.Stopped)
            {
                //we should probably not be here at all!
                return;
            }

            if (newValue) // pause
            {
                if (cp.mediaElement.CurrentPlaybackState != Microsoft.SilverlightMediaFramework.Player.PlaybackState.Paused)
                {
                    cp.mediaElement.Pause();
                }
            }
            else // play
            {
                // Play is called even when playback is already running; this branch doesn't check
                // the current state.
                cp.mediaElement.Play();

                if (cp.mediaElement.IsSmoothStream && cp.mediaElement.IsLive && cp.GoToLiveWhenPlay)
                {
                    cp.mediaElement.StartSeekToLive();
                }
            }
        }

        public bool GoToLiveWhenPlay
        {
            get { return (bool)GetValue(GoToLiveWhenPlayProperty); }
            set { SetValue(GoToLiveWhenPlayProperty, value); }
        }

        public static readonly DependencyProperty GoToLiveWhenPlayProperty;

        public bool IsMuted
        {
            get { return (bool)GetValue(IsMutedProperty); }
            set { SetValue(IsMutedProperty, value); }
        }

        public static readonly DependencyProperty IsMutedProperty;

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        public static readonly DependencyProperty VolumeProperty;

        public bool IsPlaying
        {
            get { return (bool)GetValue(IsPlayingProperty); }
            set { SetValue(IsPlayingProperty, value); }
        }

        public static readonly DependencyProperty IsPlayingProperty;

        public Thickness ControlsPadding
        {
            get { return (Thickness)GetValue(ControlsPaddingProperty); }
            set { SetValue(ControlsPaddingProperty, value); }
        }

        public static readonly DependencyProperty ControlsPaddingProperty;

        /// <summary>
        /// With live media, meaning any state except Stopped or Closed, this resumes the media
        /// element. Otherwise the view model loads the current Playback afresh. Before the settings
        /// have loaded this does nothing.
        /// </summary>
        public void Play()
        {
            if (viewModel != null)
            {
                if (mediaElement != null && mediaElement.CurrentPlaybackState != PlaybackState.Stopped && mediaElement.CurrentPlaybackState != PlaybackState.Closed)
                {
                    mediaElement.Play();
                }
                else
                {
                    viewModel.LoadAsset();    
                }                
            }
        }

        /// <summary>
        /// Setting Playback fires OnExposedPropertyChanged, which forwards the new playback or
        /// queues it. Play() is then called only when the view model exists and its AutoPlay is
        /// off; with AutoPlay on, this method starts nothing itself.
        /// </summary>
        public void Play(int assetId)
        {
            this.Playback = new Playback { AssetId = assetId };

            if (this.viewModel != null && !this.viewModel.AutoPlay)
            {
                this.Play();
            }
        }

        public void Play(int assetId, int itemId)
        {
            this.Playback = new Playback { AssetId = assetId, ItemId = itemId };

            if (this.viewModel != null && !this.viewModel.AutoPlay)
            {
                this.Play();
            }
        }

        public void Play(int assetId, double startPosition)
        {
            this.Playback = new Playback { AssetId = assetId, StartPosition = TimeSpan.FromSeconds(startPosition) };

            if (this.viewModel != null && !this.viewModel.AutoPlay)
            {
                this.Play();
            }
        }

        /// <summary>
        /// The url must be absolute: new Uri(string) throws UriFormatException on a relative one,
        /// and it throws before Playback changes.
        /// </summary>
        public void Play(string url)
        {
            this.Playback = new SimplePlayback { SourceUri = new Uri(url) };

            if (this.viewModel != null && !this.viewModel.AutoPlay)
            {
                this.Play();
            }
        }

        public void Play(string url, double startPosition)
        {
            this.Playback = new SimplePlayback { SourceUri = new Uri(url), StartPosition = TimeSpan.FromSeconds(startPosition) };

            if (this.viewModel != null && !this.viewModel.AutoPlay)
            {
                this.Play();
            }
        }

        /// <summary>
        /// Both URLs must be absolute for the same reason; the start position is given in seconds,
        /// so 12.5 becomes 12.5 seconds.
        /// </summary>
        public void Play(string url, double startPosition, string licensingUrl, int assetId)
        {
            this.Playback = new SimpleLicensedPlayback { SourceUri = new Uri(url), StartPosition = TimeSpan.FromSeconds(startPosition), LicensingUri = new Uri(licensingUrl), AssetId = assetId };

            if (this.viewModel != null && !this.viewModel.AutoPlay)
            {
                this.Play();
            }
        }

        /// <summary>
        /// Ignored when there is no media element or it is Stopped or Closed. The IsPaused property
        /// isn't changed here.
        /// </summary>
        public void Pause()
        {
            if (mediaElement != null && mediaElement.CurrentPlaybackState != PlaybackState.Stopped && mediaElement.CurrentPlaybackState != PlaybackState.Closed)
            {
                mediaElement.Pause();
            }
        }

        public void Stop()
        {
            if (mediaElement != null && mediaElement.CurrentPlaybackState != PlaybackState.Stopped && mediaElement.CurrentPlaybackState != PlaybackState.Closed)
            {
                mediaElement.Stop();
            }
        }

        /// <summary>
        /// Forwards the change when the view model exists and queues it otherwise. Example:
        /// AutoPlay set to true in markup before settings load is stored as queue[AutoPlayProperty]
        /// = true and sent to UpdateFromControlProperty by ApplyExposedProperties.
        /// </summary>
        private static void OnExposedPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var cp = sender as CompletePlayer;

            if (cp.viewModel == null)
            {
                cp.controlPropertyQueue[args.Property] = args.NewValue;
                return;
            }

            cp.viewModel.UpdateFromControlProperty(args.Property, args.NewValue);
        }
        #endregion

        #endregion

        #region Event Interface Members

        public event EventHandler ControlsActivated;

        public event EventHandler ControlsDeactivated;

        public event EventHandler<SimpleEventArgs<Exception>> PlayerFailed;

        public event EventHandler CloseRequested;

        public event EventHandler<SimpleEventArgs<PlaybackDetails>> PlaybackStarted;

        public event EventHandler<SimpleEventArgs<PlaybackDetails>> PlaybackReadyToStart;

        public event EventHandler<SimpleEventArgs<PlaybackDetails>> TransmissionNotStarted;

        public event EventHandler<SimpleEventArgs<PlaybackDetails>> PlaybackEnded;

        public event EventHandler<SimpleEventArgs<PlaybackDetails>> PlaybackCompleted;

        public event EventHandler<SimpleEventArgs<PlaybackDetails>> PlaybackStopped;

        public event EventHandler<DataAndMessageEventArgs<PlaybackDetails, string>> PlaybackGeoBlocked;

        public event EventHandler<DataAndMessageEventArgs<PlaybackDetails, string>> PlaybackFailed;

        public event EventHandler<DataAndMessageEventArgs<PlaybackDetails, TimeSpan>> PositionUpdated;

        // the view model asks whether anyone listens to these two, so a handler joins it as it is added
        private EventHandler<SimpleEventArgs<PlaybackDetails>> loginRequested;
        private EventHandler<SimpleEventArgs<PlaybackDetails>> purchaseRequested;

        /// <summary>
        /// The field keeps handlers added before the view model exists, and ApplySettings attaches
        /// that combined delegate. Later handlers go both into the field and directly onto the view
        /// model.
        /// </summary>
        public event EventHandler<SimpleEventArgs<PlaybackDetails>> LoginRequested
        {
            add { loginRequested += value; if (viewModel != null) viewModel.LoginRequested += value; }
            remove { loginRequested -= value; if (viewModel != null) viewModel.LoginRequested -= value; }
        }

        public event EventHandler<SimpleEventArgs<PlaybackDetails>> PurchaseRequested
        {
            add { purchaseRequested += value; if (viewModel != null) viewModel.PurchaseRequested += value; }
            remove { purchaseRequested -= value; if (viewModel != null) viewModel.PurchaseRequested -= value; }
        }

        public event EventHandler<SimpleEventArgs<User>> UserAuthenticated;

        public event EventHandler<SimpleEventArgs<PlaybackDetails>> BandwidthTestStarting;

        public event EventHandler<DataAndMessageEventArgs<PlaybackDetails, int>> BandwidthTestEnded;

        public event EventHandler<SimpleEventArgs<PlaybackDetails>> AccessUserCancelled;

        public event EventHandler<DataAndMessageEventArgs<PlaybackDetails, string>> PurchaseCompleted;

        public event EventHandler PlaylistEntryChanged;
        #endregion

        #region Site Specific Properties section

        public AdOptions AdOptions
        {
            get { return (AdOptions)GetValue(AdOptionsProperty); }
            set { SetValue(AdOptionsProperty, value); }
        }
        public static readonly DependencyProperty AdOptionsProperty;

        public bool IsAssetInfoOverlayEnabled
        {
            get { return (bool)GetValue(IsAssetInfoOverlayEnabledProperty); }
            set { SetValue(IsAssetInfoOverlayEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsAssetInfoOverlayEnabledProperty;
               
        #endregion

        #region View Model interaction
        /// <summary>
        /// Writes a value the view model changed back into the dependency property. SetValue fires
        /// that property's callback only if the value differs, and the callback then sends it to
        /// UpdateFromControlProperty again.
        /// </summary>
        private void viewModel_ControlPropertyInternallyChanged(object sender, Obnoria.ViewModels.ControlPropertyChangedEventArgs e)
        {
            SetValue(e.ControlProperty, e.NewValue);
        }
        #endregion

        #region Style extension points

        public Style VideoPlayerStyle
        {
            get { return (Style)GetValue(VideoPlayerStyleProperty); }
            set { SetValue(VideoPlayerStyleProperty, value); }
        }

        public static readonly DependencyProperty VideoPlayerStyleProperty;

        /// <summary>
        /// Before the template is applied there is no console to style; OnApplyTemplate applies
        /// VideoPlayerStyle when it finds the console.
        /// </summary>
        protected static void OnVideoPlayerStylePropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var cp = sender as CompletePlayer;
            if (cp.videoPlayer != null)
            {
                cp.videoPlayer.Style = args.NewValue as Style;
            }
        }

        public object VideoOverlay
        {
            get { return GetValue(VideoOverlayProperty); }
            set { SetValue(VideoOverlayProperty, value); }
        }

        public static readonly DependencyProperty VideoOverlayProperty;

        #endregion

        #region Construction

        /// <summary>
        /// In design mode everything after LookupVersion is skipped, so no settings load and no
        /// view model is ever built. The handlers are subscribed before LoadSettings is called, so
        /// they see the outcome even if it is raised during that call.
        /// </summary>
        public CompletePlayer()
		{
            DefaultStyleKey = typeof(CompletePlayer);
            LookupVersion();

            if (!DesignerProperties.GetIsInDesignMode(this))
			{
				MapSomeKeyPresses();

				var settings = new Settings();
				settings.ApplySettingsSource(SettingsUrl, "");

				// subscribe to load external app settings event
				SettingsLoader.OnSettingsLoaded += SettingsLoader_OnSettingsLoaded;
				SettingsLoader.OnSettingsLoadError += SettingsLoader_OnSettingsLoadError;
				SettingsLoader.LoadSettings(settings);
			}
		}

        /// <summary>
        /// Example: "norromex" parses to SettingsKey.Norromex, and that URL replaces the Home
        /// default. "7" also parses, as an undefined enum value, but ContainsKey rejects it, so the
        /// Home URL stays.
        /// </summary>
        public CompletePlayer(string referrer)
        {
            LookupVersion();
            DefaultStyleKey = typeof(CompletePlayer);

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                MapSomeKeyPresses();

                SettingsKey sk;
                if (Enum.TryParse<SettingsKey>(referrer, true, out sk) && settingsUrls.ContainsKey(sk)) { SettingsUrl = settingsUrls[sk]; }
                var settings = new Settings();
                settings.ApplySettingsSource(SettingsUrl, referrer);

                SettingsLoader.OnSettingsLoaded += SettingsLoader_OnSettingsLoaded;
                SettingsLoader.OnSettingsLoadError += SettingsLoader_OnSettingsLoadError;
                SettingsLoader.LoadSettings(settings);
            }
        }

        /// <summary>
        /// The load uses the settingsUrl argument. SettingsUrl still changes when the referrer
        /// names a key, but only later readers of that property see it.
        /// </summary>
        public CompletePlayer(string settingsUrl, string referrer)
        {
            LookupVersion();
            DefaultStyleKey = typeof(CompletePlayer);

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                MapSomeKeyPresses();

                SettingsKey sk;
                if (Enum.TryParse<SettingsKey>(referrer, true, out sk) && settingsUrls.ContainsKey(sk)) { SettingsUrl = settingsUrls[sk]; }
                var settings = new Settings();
                settings.ApplySettingsSource(settingsUrl, referrer);

                SettingsLoader.OnSettingsLoaded += SettingsLoader_OnSettingsLoaded;
                SettingsLoader.OnSettingsLoadError += SettingsLoader_OnSettingsLoadError;
                SettingsLoader.LoadSettings(settings);
            }
        }

        protected CompletePlayer(Settings settings)
        {
            DefaultStyleKey = typeof(CompletePlayer);
            LookupVersion();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                MapSomeKeyPresses();

                settings.ApplySettingsSource(SettingsUrl, "");

                // subscribe to load external app settings event
                SettingsLoader.OnSettingsLoaded += SettingsLoader_OnSettingsLoaded;
                SettingsLoader.OnSettingsLoadError += SettingsLoader_OnSettingsLoadError;
                SettingsLoader.LoadSettings(settings);
            }
        }

        /// <summary>
        /// The adManager given here is the one ApplySettings passes to the view model and
        /// SetupBindingsAndEvents initialises with the media element.
        /// </summary>
        protected CompletePlayer(Settings settings, string referrer, IAdManager adManager)
        {
            DefaultStyleKey = typeof(CompletePlayer);
            LookupVersion();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                MapSomeKeyPresses();

                settings.ApplySettingsSource(SettingsUrl, referrer);

                // subscribe to load external app settings event
                SettingsLoader.OnSettingsLoaded += SettingsLoader_OnSettingsLoaded;
                SettingsLoader.OnSettingsLoadError += SettingsLoader_OnSettingsLoadError;
                SettingsLoader.LoadSettings(settings);
            }

            this.adManager = adManager;
        }

        protected CompletePlayer(Settings settings, string settingsUrl, string referrer, IAdManager adManager)
        {
            DefaultStyleKey = typeof(CompletePlayer);
            LookupVersion();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                MapSomeKeyPresses();

                settings.ApplySettingsSource(settingsUrl, referrer);

                // subscribe to load external app settings event
                SettingsLoader.OnSettingsLoaded += SettingsLoader_OnSettingsLoaded;
                SettingsLoader.OnSettingsLoadError += SettingsLoader_OnSettingsLoadError;
                SettingsLoader.LoadSettings(settings);
            }

            this.adManager = adManager;
        }

        private void LookupVersion()
        {
            var currentAssembly = Assembly.GetExecutingAssembly();
            var assemblyName = new AssemblyName(currentAssembly.FullName);
            Version = assemblyName.Version.ToString();
        }


        /// <summary>
        /// Both handlers are removed, so this player reacts to only one outcome. No view model is
        /// built, so playback calls stay inert; the poster shows the error if the template is
        /// already applied, and PlayerFailed gets the same arguments.
        /// </summary>
        private void SettingsLoader_OnSettingsLoadError(object sender, SimpleEventArgs<Exception> e)
        {
            // unsubscribe to load external app settings event
            SettingsLoader.OnSettingsLoaded -= SettingsLoader_OnSettingsLoaded;
            SettingsLoader.OnSettingsLoadError -= SettingsLoader_OnSettingsLoadError;

            if (poster != null)
            {
                poster.Message = new UiMessage
                {
                    Error = e.Result,
                    Message = string.Format("Unable to read settings from server: {0}", e.Result.Message)
                };
            }

            if (PlayerFailed != null)
            {
                PlayerFailed(this, e);
            }
        }

		/// <summary>
		/// The result must be a Settings instance: otherwise Settings becomes null and
		/// ApplySettings fails when it first reads it.
		/// </summary>
		void SettingsLoader_OnSettingsLoaded(object sender, Microsoft.SilverlightMediaFramework.Data.Settings.SettingsBase result)
		{
            // unsubscribe to load external app settings event
            SettingsLoader.OnSettingsLoaded -= SettingsLoader_OnSettingsLoaded;
            SettingsLoader.OnSettingsLoadError -= SettingsLoader_OnSettingsLoadError;

			Settings = result as Settings;
			ApplySettings();            
		}

		/// <summary>
		/// Builds the per-player storage client, creates the shared clients once, builds the view
		/// model and passes its events on. If the template's media element already exists, it wires
		/// everything here; otherwise OnApplyTemplate or videoPlayer_ContentChanged does the wiring
		/// later.
		/// </summary>
		protected virtual void ApplySettings()
		{
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				appStorageClient = new AppStorageClient(Settings.StoragePropertyPrefix);
				
				// The session client is fetched right after creation and only once, so later
				// players share the first fetch.
				if (sessionControlClient == null)
				{
					sessionControlClient = new SessionControlClient(Settings.GetDataSource("SessionControl"));
					sessionControlClient.Fetch();
				}

                if (jsLogger == null)
                {
                    jsLogger = new JavascriptLogDumper();
                }

                if (playbackLogger == null)
                {
                    playbackLogger = new PlaybackLogger(Settings.GetDataSource("PlaybackLogger"));
                }

				// set up view model
                viewModel = new MainViewModel(new PlaybackDetailsClient(Settings.GetDataSource("PlaybackDetails")),
					new ItemsClient(Settings.GetDataSource("Items"), Settings.ItemImageUrlFormat),
                    appStorageClient,
					sessionControlClient,
					new AssetMetadataClient(Settings.GetDataSource("AssetMetadata")),adManager);
				viewModel.ControlPropertyInternallyChanged += viewModel_ControlPropertyInternallyChanged;

				// events
                viewModel.AccessUserCancelled += (s, e) => { if (AccessUserCancelled != null) AccessUserCancelled(s, e); };
                viewModel.BandwidthTestEnded += (s, e) => { if (BandwidthTestEnded != null) BandwidthTestEnded(s, e); };
                viewModel.BandwidthTestStarting += (s, e) => { if (BandwidthTestStarting != null) BandwidthTestStarting(s, e); };
                viewModel.PositionUpdated += (s, e) => { if (PositionUpdated != null) PositionUpdated(s, e); };
                // A null field adds nothing here; handlers added after this point attach directly
                // through the event accessor.
                viewModel.LoginRequested += loginRequested;
                viewModel.PlaybackCompleted += (s, e) => { if (PlaybackCompleted != null) PlaybackCompleted(s, e); };
                viewModel.PlaybackEnded += (s, e) => { if (PlaybackEnded != null) PlaybackEnded(s, e); };
                viewModel.PlaybackFailed += (s, e) => { if (PlaybackFailed != null) PlaybackFailed(s, e); };
                viewModel.PlaybackGeoBlocked += (s, e) => { if (PlaybackGeoBlocked != null) PlaybackGeoBlocked(s, e); };
                viewModel.PlaybackReadyToStart += (s, e) => { if (PlaybackReadyToStart != null) PlaybackReadyToStart(s, e); };
                viewModel.PlaybackStarted += (s, e) => { if (PlaybackStarted != null) PlaybackStarted(s, e); };
                viewModel.PlaybackStopped += (s, e) => { if (PlaybackStopped != null) PlaybackStopped(s, e); };
                viewModel.PlaylistEntryChanged += (s, e) => { if (PlaylistEntryChanged != null) PlaylistEntryChanged(s, e); };
                viewModel.PurchaseCompleted += (s, e) => { if (PurchaseCompleted != null) PurchaseCompleted(s, e); };
                viewModel.PurchaseRequested += purchaseRequested;
                viewModel.TransmissionNotStarted += (s, e) => { if (TransmissionNotStarted != null) TransmissionNotStarted(s, e); };
                viewModel.UserAuthenticated += (s, e) => { if (UserAuthenticated != null) UserAuthenticated(s, e); };
				// property defaults
				viewModel.Volume					  = Settings.DefaultVolume;
				viewModel.IspName					  = Settings.IspName;
				viewModel.MaximumAllowedBandwidth     = Settings.IspMaxBandwidth;

				// apply query Dictionary
				if (mediaElement != null)
				{
					ApplyExposedProperties();
					videoPlayer.DataContext = viewModel;
					SetupBindingsAndEvents();
				}
			}
		}

		#endregion

		#region inherited and overridden

		/// <summary>
		/// The console may not have its media element yet; in that case the one-shot ContentChanged
		/// handler waits for it. Wiring happens here only when the settings have already produced
		/// the view model.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Get the template children.
			videoPlayer = GetTemplateChild(ElementName.VideoPlayer) as PlayerConsole;
			if (videoPlayer != null)
			{
				if (VideoPlayerStyle != null) { videoPlayer.Style = VideoPlayerStyle; }

				if (videoPlayer.MediaElement == null)
				{
					videoPlayer.ContentChanged += new EventHandler<EventArgs>(videoPlayer_ContentChanged);
				}
				else
				{
					mediaElement = videoPlayer.MediaElement as CoreSmoothStreamingMediaElement;
				}
			}
			templateRoot = GetTemplateChild(ElementName.TemplateRoot) as Panel;
			backstage = GetTemplateChild(ElementName.Backstage) as Backstage;
			poster = GetTemplateChild(ElementName.Poster) as Poster;

			// wire up if view model and media element are ready
			if (viewModel != null && mediaElement != null)
			{
				ApplyExposedProperties();
				videoPlayer.DataContext = viewModel;
				SetupBindingsAndEvents();				
			}
		}

        /// <summary>
        /// The handler removes itself first, so it runs once per template application.
        /// </summary>
        protected void videoPlayer_ContentChanged(object sender, EventArgs e)
        {
            videoPlayer.ContentChanged -= videoPlayer_ContentChanged;

            // A media element taken from an earlier template would leave every subscription
            // pointing at it, so a second one is refused.
            if (mediaElement != null) { throw new Exception("Reapplying templates is not supported at this time (a lot of references needs to be unwired and re-wired to new instances)."); }

            mediaElement = videoPlayer.MediaElement as CoreSmoothStreamingMediaElement;

            if (viewModel != null)
            {
                ApplyExposedProperties();
                videoPlayer.DataContext = viewModel;
                SetupBindingsAndEvents();
            }
        }

		/// <summary>
		/// The queue isn't changed during the loop: the view model exists now, so any SetValue
		/// triggered by the replay is forwarded by OnExposedPropertyChanged and never queued.
		/// </summary>
		private void ApplyExposedProperties()
		{
			viewModel.DrmLicenseRequested += (s, e) => tempLicenseAquirer = e.Result;
			
			foreach (var dp in controlPropertyQueue.Keys)
			{
				viewModel.UpdateFromControlProperty(dp, controlPropertyQueue[dp]);				
			}
			controlPropertyQueue.Clear();
		}

		/// <summary>
		/// Logs for playback entries, streams and video ads are credited to the media element;
		/// every other log is credited to the player.
		/// </summary>
		private void viewModel_VideoPlayerLogRequested(object sender, SimpleEventArgs<PlaybackBaseLog> e)
		{
			var log = e.Result;

			if (log is PlaybackEntryLog || log is StreamLog || log is VideoAdLog)
			{
				log.Sender = mediaElement;
			}
			else
			{
				log.Sender = this;
			}

            Logger.Log(log);
		}         

		/// <summary>
		/// The marker data is replaced on every call. Pointing InStreamData at the console's
		/// collection makes the exposed property and the console share one collection.
		/// </summary>
		private void SetupInstreamDataHandling()
		{
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				videoPlayer.MarkerData = new MarkerData();
				// Each received envelope is added as its ToString() text.
				viewModel.InstreamEnvelopesReceived += (s, e) => videoPlayer.InStreamData.AddElement(e.Result.ToString());
				viewModel.PlaybackFailed += (a, b) => videoPlayer.MarkerData.Markers.Clear();

				// The items client watches the console's in-stream collection and reports items as
				// they are added or removed, and these handlers keep the markers in step with it.
				inStreamItemsClient = new InStreamItemsClient(videoPlayer.InStreamData);
				inStreamItemsClient.ItemAdded += (s, e) => AddItemToMarkerData(e.Result);
				inStreamItemsClient.ItemRemoved += (s, e) => RemoveItemFromMarkerData(e.Result);
				inStreamItemsClient.Fetch();

				// MarkerClicked belongs to the ItemMarker type, so each player's handler receives
				// clicks from every player; the Contains check limits a seek to this player's own
				// markers.
				ItemMarker.MarkerClicked += (s, e) =>
				{
					if (s is MarkerControl && videoPlayer.MarkerData.Markers.Contains(((MarkerControl)s).DataContext as Marker))
					{
						var marker = ((MarkerControl)s).DataContext as Marker;
						mediaElement.Position = marker.Time;
					}
				};

				if (mediaElement != null)
				{
					mediaElement.MediaOpened += mediaElement_MediaOpened;
				}
			}
			
			// update source
			InStreamData = videoPlayer.InStreamData;
		}

		/// <summary>
		/// Marker times are computed with StartPosition when an item is added, so a non-zero start
		/// makes the client refresh its items.
		/// </summary>
		void mediaElement_MediaOpened(object sender, RoutedEventArgs e)
		{			
			if (mediaElement.StartPosition != TimeSpan.Zero)
			{
				inStreamItemsClient.Refresh(); // get items again
			}
		}

		/// <summary>
		/// Example: TimeBegin 10 s, TimeEnd 25 s and StartPosition 60 s give a marker at 70 s that
		/// lasts 15 s.
		/// </summary>
		protected virtual void AddItemToMarkerData(ItemBase item)
		{
			var marker = new ItemMarker
			{
				Item = item,
				Time = item.TimeBegin + mediaElement.StartPosition,
				Duration = item.TimeEnd - item.TimeBegin
			};
			videoPlayer.MarkerData.Markers.Add(marker);
		}

		/// <summary>
		/// Markers that aren't ItemMarkers are skipped. Only the first marker with the same runtime
		/// item type and Id is removed.
		/// </summary>
		protected virtual void RemoveItemFromMarkerData(ItemBase item)
		{
			for (int i = 0; i < videoPlayer.MarkerData.Markers.Count; i++)
			{
				if (videoPlayer.MarkerData.Markers[i] is ItemMarker)
				{
					var tempItem = (videoPlayer.MarkerData.Markers[i] as ItemMarker).Item;
					if (tempItem.GetType() == item.GetType() && tempItem.Id == item.Id)
					{
						videoPlayer.MarkerData.Markers.RemoveAt(i);
						break;
					}
				}
			}

		}


		/// <summary>
		/// Shows the access view and starts login, then reacts to the next change of
		/// LoginCompleted. OnLoginCompleted checks the value, because a change to false must not
		/// load the asset.
		/// </summary>
		private void viewModel_LoginRequested(object sender, SimpleEventArgs<PlaybackDetails> e)
		{
			if (addRemoveAccessView(true))
			{
				accessService.InitLogin(e.Result);
				ObservablePropertyChanged.OnChanged(accessService.Data, s => s.LoginCompleted).DoOnce(s => OnLoginCompleted());
			}
		}

		/// <summary>
		/// On payment, OnPaymentCompleted gives the control's own Playback back to the view model
		/// before loading.
		/// </summary>
		private void viewModel_PurchaseRequested(object sender, SimpleEventArgs<PlaybackDetails> e)
		{
			if (addRemoveAccessView(true))
			{
				accessService.InitPurchase(e.Result, -1, -1);
				ObservablePropertyChanged.OnChanged(accessService.Data, s => s.PaymentCompleted).DoOnce(s => OnPaymentCompleted());
			}
		}

		/// <summary>
		/// The view is taken out before the service is reset.
		/// </summary>
		private void viewModel_ResetAccessViewRequested(object sender, EventArgs e)
		{
			if (addRemoveAccessView(false))
			{
				accessService.Reset();
			}
		}

		protected void showReceipt(string orderId)
		{
			if (addRemoveAccessView(true))
			{
				accessService.ShowReceipt(orderId);
				ObservablePropertyChanged.OnChanged(accessService.Data, s => s.PaymentCompleted).DoOnce(s => OnPaymentCompleted());
			}
		}

		private void OnLoginCompleted()
		{
			if (accessService.Data.LoginCompleted)
			{
				viewModel.User = accessService.Data.CurrentUser;
				viewModel.LoadAsset();
			}
		}

		private void OnPaymentCompleted()
		{
			if (accessService.Data.PaymentCompleted)
			{
				viewModel.Playback = this.Playback;
				viewModel.LoadAsset();
			}
		}

		/// <summary>
		/// Uses the panel that holds the backstage, or the template root when there is no
		/// backstage. The view is inserted at the backstage's index, so the backstage stays after
		/// it in the panel's child order. Returns true whenever the service and the template root
		/// exist, even when nothing changed.
		/// </summary>
		private bool addRemoveAccessView(bool add)
		{
			// insert or remove access ui
			if (accessService != null && templateRoot != null)
			{
				var backstageParent = (backstage != null) ? backstage.Parent as Panel : null;
				var parentPanel = (backstageParent != null) ? backstageParent : templateRoot;

				if (add)
				{
					if (!parentPanel.Children.Contains((FrameworkElement)accessService.AccessView))
					{
						if (backstage != null)
						{
							parentPanel.Children.Insert(parentPanel.Children.IndexOf(backstage), (FrameworkElement)accessService.AccessView);
						}
						else
						{
							parentPanel.Children.Add((FrameworkElement)accessService.AccessView);
						}
					}
				}
				else
				{
					if (parentPanel.Children.Contains((FrameworkElement)accessService.AccessView))
					{
						parentPanel.Children.Remove((FrameworkElement)accessService.AccessView);
					}
				}
				return true;
			}
			return false;
		}

		#endregion

		#region  Private Methods

		#region Log In Utility

		/// <summary>
		/// Expensive operation that just retrieves the user object from the server.
		/// </summary>
		protected void RetrieveUserObject()
		{
            // On success the user from the result is given to the view model; a null or failed
            // result changes nothing.
            var userObjectService = new UserObjectService();
			userObjectService.OnUserObjectReady += new UserObjectService.UserObjectReadyEvent(UserObjectService_OnUserObjectReady);
			userObjectService.GetUserObject();
		}

		private void UserObjectService_OnUserObjectReady(object sender, LoginCompletedEventArgs e)
		{
			if (e.Result != null && e.Result.Success)
			{
                viewModel.User = e.Result.User;
			}
		}

		#endregion

		#region Convenience Methods

		/// <summary>
		/// Temporary convenience method to help out when integrating.
		/// </summary>
		private void MapSomeKeyPresses()
		{
			this.KeyUp += (s,e) =>{
					if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
					{
				        switch(e.Key)
				        {
							// allow property reset
							case Key.R:
                                if (appStorageClient != null) {
								    appStorageClient.Reset();
                                }
					            break;
                            
							// allow entering settings mode
							case Key.I:
								if (backstage != null) { VisualStateManager.GoToState(this, VisualStateName.BackstageView, false); }
								break;
				        }
					}
				};
		}
		#endregion

		#region Backstage, Ads And Stuff


		/// <summary>
		/// Returns null until the settings are loaded, or when they name no AssetMetadata source.
		/// </summary>
		protected AssetMetadataClient GetAssetMetadataClientInstance()
		{
			var metadataSource = (Settings != null) ? Settings.GetDataSource("AssetMetadata") : null;

			if (metadataSource != null)
			{
				return new AssetMetadataClient(metadataSource);
			}

			return null;
		}

		/// <summary>
		/// Valid only after ApplySettings has built the view model; before that, either accessor
		/// throws.
		/// </summary>
		protected ObservableObject additionalData
		{
			get { return viewModel.AdditionalData; }
			set { viewModel.AdditionalData = value; }
		}

		/// <summary>
		/// Assigned when the settings finish loading; it stays null before then and after a load
		/// error.
		/// </summary>
		protected Settings Settings { get; set; }
		#endregion
		#endregion
	}
}
