/*
 * Runs one media player's playback lifecycle and exposes its state as bindable properties. A
 * playback request arrives through Playback, or through UpdateFromControlProperty when the control
 * changes it. PrepareAsset and LoadAsset then either fetch technical details from the playback
 * details client or build a Video directly for a simple playback. Fetched details go to the stream
 * manager, whose ready callback produces the Video the view plays. The optional ad manager can
 * swap the main Video for an ad, and adVideoHalter remembers what to resume. Stop and end paths
 * share OnVideoStoppedOrEnded, where the blockStopAndEndEvents flag set by StopVideo decides
 * whether lifecycle events and logs are raised.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.SilverlightMediaFramework;
using Microsoft.SilverlightMediaFramework.Player;
using Obnoria.CommonResources.Resources;
using Obnoria.Controls;
using Obnoria.Data;
using Obnoria.Data.Clients;
using Obnoria.Model;
using Obnoria.Model.Helpers;
using Obnoria.Services;
using Obnoria.Model.Logging;

#endregion

namespace Obnoria.ViewModels
{
    /// <summary>
    /// Acts as both the binding source and the event source for the player control. Stream-related
    /// properties are read from the private StreamManager rather than stored here.
    /// </summary>
    public class MainViewModel : ObservableObject, IPlayerEvents, IStreamProperties
    {
        /// <summary>
        /// DateTime.MinValue means no scheduled start. Only the NOT_STARTED branch of the details
        /// fetch sets a real time, and PrepareAsset and LoadAsset reset it.
        /// </summary>
        private DateTime localStartTime = DateTime.MinValue;
        /// <summary>
        /// The position the next Video is built with. It is taken from the fetched details,
        /// replaced by the current Position when the stream manager reloads with keepPosition, and
        /// reset to zero on stop or end.
        /// </summary>
        private TimeSpan startPosition = TimeSpan.Zero;

        #region Events

        /// <summary>
        /// Only the Position setter raises this. UpdateVideoStatus writes the backing field
        /// directly, so periodic position reports from the player do not come back as seek
        /// requests.
        /// </summary>
        internal event EventHandler<SimpleEventArgs<TimeSpan>> PositionPropertyChanged;

        /// <summary>
        /// Raised by StopVideo after blockStopAndEndEvents has been set for the stop that follows.
        /// </summary>
        internal event EventHandler VideoStopRequested;

        /// <summary>
        /// Raised by StartBandwidthTest. The result is expected back through
        /// OnBandwidthTestComplete, which resumes loading the stream.
        /// </summary>
        internal event EventHandler BandwidthTestRequested;
        /// <summary>
        /// Raised only when session control rejects the session while a Video was present.
        /// </summary>
        internal event EventHandler UserSessionKicked;

        /// <summary>
        /// Raised once for each XElement in a completed instream items fetch.
        /// </summary>
        internal event EventHandler<SimpleEventArgs<XElement>> InstreamEnvelopesReceived;

        /// <summary>
        /// Carries a license acquirer whose server URI is overridden. It is raised for licensed
        /// simple playbacks in LoadAsset and, when the details name a licensing server, in the
        /// stream ready handler.
        /// </summary>
        internal event EventHandler<SimpleEventArgs<ExplicitLicenseAcquirer>> DrmLicenseRequested;
        internal event EventHandler<SimpleEventArgs<PlaybackBaseLog>> VideoPlayerLogRequested;
        #endregion

        #region Public properties

        /// <summary>
        /// The reference comparison means any new instance counts as a change, even one equal in
        /// content. A change resets the access view, then PrepareAsset stops the old video with
        /// events blocked. Only after that are bindings and the control told.
        /// </summary>
        public PlaybackBase Playback
        {
            get { return playback; }
            set
            {
                if (!ReferenceEquals(value, playback))
                {
                    // The field is assigned before PrepareAsset because PrepareAsset and LoadAsset
                    // read the new value through Playback.
                    playback = value;

                    // Copying the delegate to a local before the null check keeps the check and
                    // the call on the same handler list.
                    EventHandler handler = ResetAccessViewRequested;
                    if (handler != null)
                        handler(this, new EventArgs());
                    PrepareAsset();
                    OnPropertyChanged("Playback");
                    OnPropertyInternallyChanged(CompletePlayer.PlaybackProperty, value);
                }
            }
        }

        public PlaybackTechnicalDetails PlaybackDetails
        {
            get { return playbackDetails; }
            set
            {
                if (playbackDetails != value)
                {
                    playbackDetails = value;
                    OnPropertyChanged("PlaybackDetails");
                    OnPropertyInternallyChanged(CompletePlayer.PlaybackDetailsProperty, value);
                }
            }
        }

        public AssetMetadata AssetMetadata
        {
            get { return assetMetadata; }
            set
            {
                if (!ReferenceEquals(value, assetMetadata))
                {
                    assetMetadata = value;
                    OnPropertyChanged("AssetMetadata");
                    OnPropertyInternallyChanged(CompletePlayer.AssetMetadataProperty, value);
                }
            }
        }

        /// <summary>
        /// Like the other mirrored properties, an actual change raises PropertyChanged for bindings
        /// and ControlPropertyInternallyChanged to push the value to the control. Assigning the
        /// current value does nothing.
        /// </summary>
        public bool IsMuted
        {
            get { return isMuted; }
            set
            {
                if (value != isMuted)
                {
                    isMuted = value;
                    OnPropertyChanged("IsMuted");
                    OnPropertyInternallyChanged(CompletePlayer.IsMutedProperty, value);
                }
            }
        }

        public bool IsPaused
        {
            get { return isPaused; }
            set
            {
                if (value != isPaused)
                {
                    isPaused = value;
                    OnPropertyChanged("IsPaused");
                    OnPropertyInternallyChanged(CompletePlayer.IsPausedProperty, value);
                }
            }
        }

        public bool GoToLiveWhenPlay
        {
            get { return goToLiveWhenPlay; }
            set
            {
                if (value != goToLiveWhenPlay)
                {
                    goToLiveWhenPlay = value;
                    OnPropertyChanged("GoToLiveWhenPlay");
                    OnPropertyInternallyChanged(CompletePlayer.GoToLiveWhenPlayProperty, value);
                }
            }
        }

        /// <summary>
        /// Besides mirroring the value, AutoPlay picks the screen. True shows Open and false shows
        /// Start, and UpdateFromControlProperty applies the same rule.
        /// </summary>
        public bool AutoPlay
        {
            get { return autoPlay; }
            set
            {
                if (value != autoPlay)
                {
                    autoPlay = value;
                    OnPropertyChanged("AutoPlay");
                    OnPropertyInternallyChanged(CompletePlayer.AutoPlayProperty, value);
                    if (value)
                        PlayerMode = PlayerMode.Open;
                    else
                        PlayerMode = PlayerMode.Start;
                }
            }
        }

        /// <summary>
        /// A value above zero makes the end of playback show PlayerMode.EndSuggestions instead of
        /// End. The value is also passed as the count to the asset metadata fetch.
        /// </summary>
        public int EndSuggestions
        {
            get { return _endSuggestions; }
            set
            {
                if (value != _endSuggestions)
                {
                    _endSuggestions = value;
                    OnPropertyChanged("EndSuggestions");
                    OnPropertyInternallyChanged(CompletePlayer.EndSuggestionsProperty, value);
                }
            }
        }

        /// <summary>
        /// This setter only records state. Starting or stopping from the control goes through the
        /// IsPlaying branch of UpdateFromControlProperty, and OnPlayStateChanged drives this value
        /// from the player.
        /// </summary>
        public bool IsPlaying
        {
            get { return isPlaying; }
            set
            {
                if (value != isPlaying)
                {
                    isPlaying = value;
                    OnPropertyChanged("IsPlaying");
                    OnPropertyInternallyChanged(CompletePlayer.IsPlayingProperty, value);
                }
            }
        }

        public AdOptions AdOptions
        {
            get { return adOptions; }
            set
            {
                if (!ReferenceEquals(value, adOptions))
                {
                    adOptions = value;
                    OnPropertyChanged("AdOptions");
                    OnPropertyInternallyChanged(CompletePlayer.AdOptionsProperty, value);
                }
            }
        }

        public bool IsAssetInfoOverlayEnabled
        {
            get { return isAssetInfoOverlayEnabled; }
            set
            {
                if (value != isAssetInfoOverlayEnabled)
                {
                    isAssetInfoOverlayEnabled = value;
                    OnPropertyChanged("IsAssetInfoOverlayEnabled");
                    OnPropertyInternallyChanged(CompletePlayer.IsAssetInfoOverlayEnabledProperty, value);
                }
            }
        }

        /// <summary>
        /// Unlike the other mirrored properties, Position does not raise
        /// ControlPropertyInternallyChanged. The control learns of a new position through
        /// PositionPropertyChanged instead.
        /// </summary>
        public TimeSpan Position
        {
            get { return position; }
            set
            {
                if (value != position)
                {
                    position = value;
                    OnPropertyChanged("Position");
                    if (PositionPropertyChanged != null)
                    {
                        PositionPropertyChanged(this, new SimpleEventArgs<TimeSpan>(position));
                    }
                }
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return duration;
            }
            set
            {
                if (value != duration)
                {
                    duration = value;
                    OnPropertyChanged("Duration");
                    OnPropertyInternallyChanged(CompletePlayer.DurationProperty, value);
                }
            }
        }

        /// <summary>
        /// The comparison is an exact double comparison, so any difference, however small, counts
        /// as a change.
        /// </summary>
        public double Volume
        {
            get { return volume; }
            set
            {
                if (value != volume)
                {
                    volume = value;
                    OnPropertyChanged("Volume");
                    OnPropertyInternallyChanged(CompletePlayer.VolumeProperty, value);
                }
            }
        }

        public event EventHandler<SimpleEventArgs<PlaybackDetails>> PlaybackStarted;
        public event EventHandler<SimpleEventArgs<PlaybackDetails>> PlaybackReadyToStart;
        public event EventHandler<SimpleEventArgs<PlaybackDetails>> TransmissionNotStarted;
        public event EventHandler<SimpleEventArgs<PlaybackDetails>> PlaybackEnded;
        public event EventHandler<SimpleEventArgs<PlaybackDetails>> PlaybackCompleted;
        public event EventHandler<SimpleEventArgs<PlaybackDetails>> PlaybackStopped;
        public event EventHandler PlaylistEntryChanged;
        public event EventHandler<SimpleEventArgs<PlaybackDetails>> LoginRequested;
        public event EventHandler<SimpleEventArgs<PlaybackDetails>> PurchaseRequested;
        public event EventHandler ResetAccessViewRequested;

        public event EventHandler<DataAndMessageEventArgs<PlaybackDetails, string>> PlaybackGeoBlocked;
        public event EventHandler<DataAndMessageEventArgs<PlaybackDetails, string>> PlaybackFailed;
        public event EventHandler<DataAndMessageEventArgs<PlaybackDetails, TimeSpan>> PositionUpdated;

        public event EventHandler<SimpleEventArgs<PlaybackDetails>> BandwidthTestStarting;
        public event EventHandler<DataAndMessageEventArgs<PlaybackDetails, int>> BandwidthTestEnded;
        public event EventHandler<SimpleEventArgs<PlaybackDetails>> AccessUserCancelled;

        public event EventHandler<SimpleEventArgs<User>> UserAuthenticated;
        public event EventHandler<DataAndMessageEventArgs<PlaybackDetails, string>> PurchaseCompleted;

        /// <summary>
        /// Applies a value that came from one of the control's dependency properties. Backing
        /// fields are written and only PropertyChanged is raised, so the value is not pushed back
        /// to the control it came from. Properties without a branch here, such as Duration,
        /// PlaybackDetails, AssetMetadata and GoToLiveWhenPlay, are ignored. Each branch casts
        /// newValue to the property's type, so a value of another type throws.
        /// </summary>
        internal void UpdateFromControlProperty(System.Windows.DependencyProperty controlProperty, object newValue)
        {
            if (controlProperty == CompletePlayer.PlaybackProperty)
            {
                // This mirrors the Playback setter step for step, including the access view reset
                // and PrepareAsset, except that it does not notify the control.
                var castValue = (PlaybackBase)newValue;
                if (!ReferenceEquals(castValue, playback))
                {
                    playback = castValue;

                    EventHandler handler = ResetAccessViewRequested;
                    if (handler != null)
                        handler(this, new EventArgs());
                    PrepareAsset();
                    OnPropertyChanged("Playback");
                }
            }
            else if (controlProperty == CompletePlayer.IsMutedProperty)
            {
                var castValue = (bool)newValue;
                if (castValue != isMuted)
                {
                    isMuted = castValue;
                    OnPropertyChanged("IsMuted");
                }
            }
            else if (controlProperty == CompletePlayer.IsPausedProperty)
            {
                var castValue = (bool)newValue;
                if (castValue != isPaused)
                {
                    isPaused = castValue;
                    OnPropertyChanged("IsPaused");
                }
            }
            else if (controlProperty == CompletePlayer.AutoPlayProperty)
            {
                var castValue = (bool)newValue;
                if (castValue != autoPlay)
                {
                    autoPlay = castValue;
                    OnPropertyChanged("AutoPlay");

                    // Same mode rule as the AutoPlay setter: Open when auto-playing, Start
                    // otherwise.
                    if (castValue)
                        PlayerMode = PlayerMode.Open;
                    else
                        PlayerMode = PlayerMode.Start;
                }
            }
            else if (controlProperty == CompletePlayer.EndSuggestionsProperty)
            {
                var castValue = (int)newValue;
                if (castValue != _endSuggestions)
                {
                    _endSuggestions = castValue;
                    OnPropertyChanged("EndSuggestions");
                }
            }
            else if (controlProperty == CompletePlayer.IsAssetInfoOverlayEnabledProperty)
            {
                var castValue = (bool)newValue;
                if (castValue != isAssetInfoOverlayEnabled)
                {
                    isAssetInfoOverlayEnabled = castValue;
                    OnPropertyChanged("IsAssetInfoOverlayEnabled");
                }
            }
            else if (controlProperty == CompletePlayer.AdOptionsProperty)
            {
                var castValue = (AdOptions)newValue;
                if (!ReferenceEquals(castValue, adOptions))
                {
                    adOptions = castValue;
                    OnPropertyChanged("AdOptions");
                }
            }
            else if (controlProperty == CompletePlayer.IsPlayingProperty)
            {
                // The control's IsPlaying acts as a command and isPlaying is not assigned here; it
                // follows OnPlayStateChanged. True calls LoadAsset only when not already playing.
                // For example, control true while isPlaying is false gives Open mode and a details
                // fetch. False calls StopVideo(false) only when playing, so the stop still raises
                // PlaybackStopped.
                var isPlaying = (bool)newValue;
                if (isPlaying)
                {
                    if (!this.IsPlaying)
                        LoadAsset();
                }
                else
                {
                    if (this.IsPlaying)
                        StopVideo(false);
                }
            }
            else if (controlProperty == CompletePlayer.VolumeProperty)
            {
                var castValue = (double)newValue;
                if (castValue != volume)
                {
                    volume = castValue;
                    OnPropertyChanged("Volume");
                }
            }
        }

        /// <summary>
        /// The single route by which changes made in the view model reach the control's dependency
        /// properties.
        /// </summary>
        private void OnPropertyInternallyChanged(DependencyProperty controlProperty, object newValue)
        {
            if (ControlPropertyInternallyChanged != null)
                ControlPropertyInternallyChanged(this, new ControlPropertyChangedEventArgs(controlProperty, newValue));
        }

        internal event ControlPropertyChangedEventHandler ControlPropertyInternallyChanged;

        #endregion

        #region View content properties

        /// <summary>
        /// Assigning a Video is what hands a stream to the view, and null clears it. No control
        /// notification is raised for this property.
        /// </summary>
        public Video Video
        {
            get { return video; }
            set
            {
                if (!ReferenceEquals(value, video))
                {
                    video = value;
                    OnPropertyChanged("Video");
                }
            }
        }

        public bool IsAdPlaying
        {
            get { return isAdPlaying; }
            set
            {
                if (value != isAdPlaying)
                {
                    isAdPlaying = value;
                    OnPropertyChanged("IsAdPlaying");
                }
            }
        }

        /// <summary>
        /// There is no change check. Every assignment, including null on session loss, also stores
        /// the value in the static User.Global and raises UserAuthenticated.
        /// </summary>
        public User User
        {
            get { return _user; }
            set
            {
                _user = value;
                User.Global = value;

                var handler = UserAuthenticated;
                if (handler != null)
                    handler(this, new SimpleEventArgs<User>(_user));
            }
        }

        public PlayerMode PlayerMode
        {
            get { return playerMode; }
            set
            {
                if (playerMode != value)
                {
                    playerMode = value;
                    OnPropertyChanged("PlayerMode");
                }
            }
        }

        public UiMessage Message
        {
            get { return message; }
            set
            {
                if (!ReferenceEquals(value, message))
                {
                    message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        public DateTime LocalStartTime
        {
            get { return localStartTime; }
            set
            {
                if (value != localStartTime)
                {
                    localStartTime = value;
                    OnPropertyChanged("LocalStartTime");
                }
            }
        }

        public string PreferredAudioLanguage
        {
            get { return preferredAudioLanguage; }
            set
            {
                if (value != preferredAudioLanguage)
                {
                    preferredAudioLanguage = value;
                    OnPropertyChanged("PreferredAudioLanguage");
                }
            }
        }

        /// <summary>
        /// Returns null before a stream manager exists. The constructor always creates one, so it
        /// is normally forwarded.
        /// </summary>
        public List<VideoBitrate> AvailableBitrates
        {
            get { return streamManager == null ? null : streamManager.AvailableBitrates; }
        }

        public bool SelectedStreamIsSmooth
        {
            get { return streamManager == null ? false : streamManager.SelectedStreamIsSmooth; }
        }

        /// <summary>
        /// The value is passed to the stream manager, and the getter returns 0 when there is none.
        /// Bindings learn of changes through the stream manager's PropertyChanged events, which the
        /// constructor forwards.
        /// </summary>
        public int SelectedBitrateIndex
        {
            get { return streamManager == null ? 0 : streamManager.SelectedBitrateIndex; }
            set
            {
                if (streamManager != null)
                    streamManager.SelectedBitrateIndex = value;
            }
        }

        /// <summary>
        /// There is no equality check, so every assignment raises PropertyChanged.
        /// </summary>
        public string IspName
        {
            get { return ispName; }
            set
            {
                ispName = value;
                OnPropertyChanged("IspName");
            }
        }

        /// <summary>
        /// This cap only ever lowers the current limit. When loaded details allow more than the new
        /// cap, CurrentSmoothMaxBandwidthBits becomes the cap times 1000. For example, a cap of
        /// 2000 and details allowing 3000 give 2000000, while details allowing 1500 leave the
        /// current value alone.
        /// </summary>
        public int MaximumAllowedBandwidth
        {
            get { return maximumAllowedBandwidth; }
            set
            {
                maximumAllowedBandwidth = value;
                OnPropertyChanged("MaximumAllowedBandwidth");

                if (PlaybackDetails != null)
                    if (PlaybackDetails.MaximumBandwidth > maximumAllowedBandwidth)
                        CurrentSmoothMaxBandwidthBits = maximumAllowedBandwidth * 1000;
            }
        }

        public int CurrentSmoothMaxBandwidthBits
        {
            get { return currentSmoothMaxBandwidthBits; }
            set
            {
                currentSmoothMaxBandwidthBits = value;
                OnPropertyChanged("CurrentSmoothMaxBandwidthBits");
            }
        }

        /// <summary>
        /// Stored through storageClient under the key "UserSetBandwidth" and read back on every
        /// get, with 0 when absent. The getter casts the stored object to int, so the stored value
        /// must be an int. OnBandwidthTestComplete writes it, and FindInitialBandwidth reads it.
        /// </summary>
        public int UserSetBandwidth
        {
            get { return (int)storageClient.Get("UserSetBandwidth", 0); }
            set
            {
                storageClient.Set("UserSetBandwidth", value);
                OnPropertyChanged("UserSetBandwidth");
            }
        }

        public double LiveDurationExtendPercentage
        {
            get { return liveDurationExtendPercentage; }
            set
            {
                liveDurationExtendPercentage = value;
                OnPropertyChanged("LiveDurationExtendPercentage");
            }
        }

        public int FrameRate
        {
            get { return frameRate; }
            set
            {
                if (value != frameRate)
                {
                    frameRate = value;
                    OnPropertyChanged("FrameRate");
                }
            }
        }

        public ObservableObject AdditionalData
        {
            get { return additionalData; }
            set
            {
                if (!ReferenceEquals(value, additionalData))
                {
                    additionalData = value;
                    OnPropertyChanged("AdditionalData");
                }
            }
        }
        #endregion

        #region Clients

        /// <summary>
        /// The constructor subscribes to these clients. Their fetches complete asynchronously
        /// through the *_FetchCompleted and *_FetchFailed handlers below.
        /// </summary>
        private PlaybackDetailsClient playbackDetailsClient;
        private ItemsClient itemsClient;
        private AppStorageClient storageClient;
        private AssetMetadataClient assetMetadataClient;
        private SessionControlClient sessionControlClient;

        #endregion

        #region Managers

        private StreamManager streamManager;
        /// <summary>
        /// May be null. Several paths treat null as playing without an ad manager, most visibly
        /// OnVideoEnded and the PlayerMode choice in OnVideoStoppedOrEnded.
        /// </summary>
        private IAdManager adManager;

        #endregion

        #region Supporting variables

        /// <summary>
        /// Looks up the localized user messages from PlayerStrings, some of them used as format
        /// strings.
        /// </summary>
        private ResourceManager rm;
        private PlaybackBase playback;
        private PlaybackTechnicalDetails playbackDetails;
        private AssetMetadata assetMetadata;
        private bool isMuted;
        private bool isPaused;
        private bool goToLiveWhenPlay;
        private bool autoPlay;
        private int _endSuggestions;
        private bool isPlaying;
        private AdOptions adOptions;
        private bool isAssetInfoOverlayEnabled;
        private TimeSpan position;
        private TimeSpan duration;
        /// <summary>
        /// The countdown to a scheduled transmission start. It is stopped whenever loading
        /// restarts, so at most one countdown is pending.
        /// </summary>
        private DispatcherTimer startTimer;
        private double volume;
        private Video video;
        private bool isAdPlaying;
        private User _user;
        private PlayerMode playerMode;
        private UiMessage message;
        private string preferredAudioLanguage;
        private string ispName;
        private int maximumAllowedBandwidth;
        private int currentSmoothMaxBandwidthBits;
        private double liveDurationExtendPercentage;
        private int frameRate;
        private ObservableObject additionalData;
        /// <summary>
        /// While IsHaltingAdPlaying is true, an ad is shown in place of the main Video, and
        /// VideoToBeResumed holds the main video to restore. Failure forwarding, opening seeks and
        /// status updates are all skipped in that state, and a newly ready stream is parked in
        /// VideoToBeResumed instead of replacing the ad.
        /// </summary>
        private AdVideoHalter adVideoHalter = new AdVideoHalter
                                                  {
                                                      IsHaltingAdPlaying = false
                                                  };

        #endregion

        #region Constructor

        /// <summary>
        /// Ads are allowed by default until AdOptions is replaced. The ad manager is optional and
        /// only subscribed when present, while the stream manager is always created here.
        /// </summary>
        internal MainViewModel(PlaybackDetailsClient playbackDetailsClient, ItemsClient itemsClient,
            AppStorageClient storageClient, SessionControlClient sessionControlClient,
            AssetMetadataClient assetMetadataClient, IAdManager adManager)
        {
            adOptions = new AdOptions { IsAdsAllowed = true };
            rm = new ResourceManager(typeof(PlayerStrings));
            this.playbackDetailsClient = playbackDetailsClient;
            this.assetMetadataClient = assetMetadataClient;
            this.itemsClient = itemsClient;
            this.storageClient = storageClient;
            this.sessionControlClient = sessionControlClient;

            

            itemsClient.FetchCompleted += itemsClient_FetchCompleted;
            playbackDetailsClient.FetchFailed += playbackDetailsClient_FetchFailed;
            playbackDetailsClient.FetchCompleted += playbackDetailsClient_FetchCompleted;
            sessionControlClient.FetchCompleted += sessionControlClient_FetchCompleted;
            assetMetadataClient.FetchCompleted += assetMetadataClient_FetchCompleted;

            this.adManager = adManager;
            if (adManager != null)
            {
                adManager.AdEntryStarted += adManager_AdEntryStarted;
                adManager.AdEntryEnded += adManager_AdEntryEnded;
                adManager.AdSessionEnded += adManager_AdSessionEnded;
                adManager.PlaybackEnded += adManager_PlaybackEnded;

                adManager.AdPlaybackAsMainVideoRequested += adManager_AdPlaybackAsMainVideoRequested;
                adManager.ResumeMainVideo += adManager_ResumeMainVideo;
            }

            streamManager = new StreamManager();
            // Property changes from the stream manager are re-raised under the same names, so
            // bindings to AvailableBitrates, SelectedStreamIsSmooth and SelectedBitrateIndex
            // refresh.
            streamManager.PropertyChanged += (s, e) => OnPropertyChanged(e.PropertyName);
            streamManager.StreamReady += streamManager_OnPlayReady;
            // Stream errors become a playback failure whose message embeds the exception's
            // message, and the exception itself is kept on the UiMessage.
            streamManager.MediaFailed += (s, e) => OnPlaybackFailed(string.Format(rm.GetString("Playback_StreamError"), e.ErrorException.Message), e.ErrorException);
            
            // The flag carried by the event is passed on as isFallback and is remembered for the
            // reload after the bandwidth test.
            streamManager.BandwidthSettingMissing += 
                (s, e) => StartBandwidthTest(e.Result);
        }

        #region Events from Managers

        /// <summary>
        /// Ends the ad hold and restores the saved main video. If none was saved, Video is left as
        /// it is.
        /// </summary>
        void adManager_ResumeMainVideo(object sender, EventArgs e)
        {
            adVideoHalter.IsHaltingAdPlaying = false;
            if (adVideoHalter.VideoToBeResumed != null)
                this.Video = adVideoHalter.VideoToBeResumed;
        }

        /// <summary>
        /// Only the first ad of a run saves the main video, since later ads arrive while
        /// IsHaltingAdPlaying is already true and must not overwrite it with an ad. The resume
        /// position is the current Position, unless that is zero and the video had a positive start
        /// position. For example, Position 0 with StartPosition 30s resumes at 30s, and Position
        /// 12s resumes at 12s. The saved object is the same Video instance, so its StartPosition is
        /// changed in place.
        /// </summary>
        void adManager_AdPlaybackAsMainVideoRequested(object sender, SimpleEventArgs<Video> e)
        {
            if (this.Video != null)
            {
                if (!adVideoHalter.IsHaltingAdPlaying)
                {
                    adVideoHalter.VideoToBeResumed = this.Video;
                    TimeSpan positionToResume = (this.Position == TimeSpan.Zero && this.Video.StartPosition > TimeSpan.Zero) ? this.Video.StartPosition : this.Position;
                    adVideoHalter.VideoToBeResumed.StartPosition = positionToResume;
                }
                this.Video = e.Result;
            }
            else
                adVideoHalter.VideoToBeResumed = null;
            adVideoHalter.IsHaltingAdPlaying = true;
        }

        /// <summary>
        /// An end reported by the ad manager is treated as a natural end, not a user stop.
        /// </summary>
        private void adManager_PlaybackEnded(object sender, DataAndMessageEventArgs<PlaybackDetails, AdType> e)
        {
            OnVideoStoppedOrEnded(false);
        }

        private void adManager_AdEntryEnded(object sender, SimpleEventArgs<VideoAd> e)
        {
            IsAdPlaying = false;

            if (VideoPlayerLogRequested != null)
                VideoPlayerLogRequested(this, new SimpleEventArgs<PlaybackBaseLog>(new VideoAdLog(PlaybackLogType.AdEntryCompleted, this.PlaybackDetails, e.Result) { Message = "AdEntryEnded"}));
        }

        private void adManager_AdEntryStarted(object sender, SimpleEventArgs<VideoAd> e)
        {
            IsAdPlaying = true;

            if (VideoPlayerLogRequested != null)
                VideoPlayerLogRequested(this, new SimpleEventArgs<PlaybackBaseLog>(new VideoAdLog(PlaybackLogType.AdEntryStarted, this.PlaybackDetails, e.Result) { Message = "AdEntryStarted" }));
        }

        /// <summary>
        /// With an ad manager, OnVideoStoppedOrEnded leaves the screen alone after a natural end,
        /// so the end screen is chosen here once the ad session is over. When AutoPlay is on and
        /// there are no suggestions, the mode stays unchanged.
        /// </summary>
        private void adManager_AdSessionEnded(object sender, EventArgs e)
        {
            // Turn off player screen if AutoPlay is off, or the the current video has not matching EndSuggetions
            if (!AutoPlay || EndSuggestions > 0)
                PlayerMode = EndSuggestions > 0 ? PlayerMode.EndSuggestions : PlayerMode.End;
        }

        /// <summary>
        /// Treated as an end rather than a stop, so PlaybackEnded is raised instead of
        /// PlaybackStopped unless events are blocked.
        /// </summary>
        internal void StopPlaybackSession()
        {
            OnVideoStoppedOrEnded(false);
        }

        #endregion

        /// <summary>
        /// Stops instream item fetching, shows the message and unloads any stream, then reports the
        /// failure. PlaybackDetails may be null here, for example for simple playbacks. Video and
        /// PlayerMode are not changed. When logging is subscribed, an entry-ended log is written
        /// before the failure log.
        /// </summary>
        internal void OnPlaybackFailed(string message, Exception e)
        {
            itemsClient.StopFetch();

            Message = new UiMessage { Message = message, Error = e };
            if (streamManager != null)
                streamManager.Unload();

            EventHandler<DataAndMessageEventArgs<PlaybackDetails, string>> handler = PlaybackFailed;
            if (handler != null)
                handler(this, new DataAndMessageEventArgs<PlaybackDetails, string>(PlaybackDetails, message));

            if (VideoPlayerLogRequested != null)
            {
                VideoPlayerLogRequested(this, new SimpleEventArgs<PlaybackBaseLog>(
                    new PlaybackEntryLog(PlaybackLogType.PlaybackEntryEnded, this.PlaybackDetails, Video)
                    {Message = "PlaybackEntryEnded"}));
                VideoPlayerLogRequested(this, new SimpleEventArgs<PlaybackBaseLog>(
                    new PlaybackLog(PlaybackLogType.PlaybackFailed, this.PlaybackDetails, e) {Message = "PlaybackFailed"}));
            }
        }

        internal void OnVideoEnded(object sender)
        {
            // Ignore this handler if we use SSAI. When SSAI is used, OnVideoStoppedOrEnded is called anyway from MediaPlaybackStopped
            if (adManager == null)
                OnVideoStoppedOrEnded(false);
                
        }

        /// <summary>
        /// A stop requested from the player, which leads to PlaybackStopped rather than
        /// PlaybackEnded.
        /// </summary>
        internal void OnVideoStopped()
        {
            OnVideoStoppedOrEnded(true);
        }

        /// <summary>
        /// Media failures during an ad hold are not forwarded, so only failures of the main stream
        /// reach the stream manager's handling.
        /// </summary>
        internal void OnVideoFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {
            if (! adVideoHalter.IsHaltingAdPlaying)
                streamManager.MediaControl_MediaFailed(sender, e);
        }

        internal void OnVideoOpened(object sender)
        {
            // Important to not change position if an ad is supposed to be playing. This is the case when we set a start point (in seconds) in the player (like _startpoi when using flowplayer)
            if (!adVideoHalter.IsHaltingAdPlaying)
            {
                // Simple playbacks have no details, so their request's start position is used.
                // Otherwise the details' start position is used, which the details fetch has
                // already replaced with any non-zero requested start. Assigning Position raises
                // PositionPropertyChanged for the control to seek.
                if (PlaybackDetails == null)
                {
                    if (Playback.StartPosition > TimeSpan.Zero)
                        Position = Playback.StartPosition;
                }
                else if (PlaybackDetails.StartPosition > TimeSpan.Zero)
                    Position = PlaybackDetails.StartPosition;
            }
        }

        void assetMetadataClient_FetchCompleted(object sender, SimpleEventArgs<AssetMetadata> e)
        {
            AssetMetadata = e.Result;
        }

        /// <summary>
        /// A false result means the user's session is no longer valid.
        /// </summary>
        void sessionControlClient_FetchCompleted(object sender, SimpleEventArgs<bool> e)
        {
            if (!e.Result)
            {
                // Whether a video was present is captured before stopping, so the kicked event
                // reflects the state at the moment the session was rejected.
                var videoIsPlaying = Video != null;

                // Events are blocked so that dropping the session is not reported as a stop or
                // end.
                StopVideo(true);

                Message = new UiMessage { Message = rm.GetString("LogoutDialog_Text") };
                // Clearing the user also clears User.Global and raises UserAuthenticated with
                // null.
                User = null;

                if (videoIsPlaying)
                {
                    EventHandler handler = UserSessionKicked;
                    if (handler != null)
                        UserSessionKicked(this, new EventArgs());
                }
            }
        }

        void itemsClient_FetchCompleted(object sender, SimpleEventArgs<List<XElement>> e)
        {
            if (InstreamEnvelopesReceived != null && e.Result != null)
                foreach (XElement envelope in e.Result)
                    InstreamEnvelopesReceived(this, new SimpleEventArgs<XElement>(envelope));
        }

        /// <summary>
        /// Called whenever a different Playback is set. The old video is stopped with its events
        /// blocked, and any message is cleared. With AutoPlay the new asset loads at once.
        /// Otherwise any countdown is cancelled and the start screen is shown, with metadata
        /// fetched only for the Playback type, using its item id and a suggestion count of 0.
        /// </summary>
        private void PrepareAsset()
        {
            StopVideo(true);
            Message = null;

            if (AutoPlay)
            {
                LoadAsset();
            }
            else
            {
                var playback = Playback as Playback;

                if (startTimer != null)
                    startTimer.Stop();
                LocalStartTime = DateTime.MinValue;

                if (playback != null)
                    assetMetadataClient.Fetch(playback.AssetId, playback.ItemId, 0);

                PlayerMode = PlayerMode.Start;
            }
        }

        /// <summary>
        /// Starts loading the current Playback. A Playback with a positive AssetId goes through an
        /// asynchronous details fetch, while a SimplePlayback becomes a Video immediately. Any
        /// other case only switches to Open mode.
        /// </summary>
        public void LoadAsset()
        {
            PlayerMode = PlayerMode.Open;

            if (startTimer != null)
                startTimer.Stop();
            LocalStartTime = DateTime.MinValue;

            if (Playback is Playback)
            {
                var playback = Playback as Playback;

                // Start playback from OVP
                if (playback.AssetId > 0)
                {
                    // A zero or too-large requested bandwidth is replaced by the allowed maximum
                    // before the ×1000 conversion. For example, with MaximumAllowedBandwidth 3000,
                    // a request of 0 gives 3000000 and a request of 1500 gives 1500000.
                    var bandwidth = playback.MaximumBandwidth;
                    if (bandwidth == 0 || bandwidth > MaximumAllowedBandwidth)
                        bandwidth = MaximumAllowedBandwidth;
                    CurrentSmoothMaxBandwidthBits = bandwidth * 1000;
                    // The request's own referrer takes precedence, and the global setting fills it
                    // only when the request has none.
                    if (string.IsNullOrWhiteSpace(playback.Referrer) && !string.IsNullOrWhiteSpace(Settings.Global.Referrer))
                        playback.Referrer = Settings.Global.Referrer;
                    playbackDetailsClient.Fetch(playback);
                }
            }
            else if (Playback is SimplePlayback)
            {
                // Start playback from non OVP (it has no playback details; those of a programme played before are not its own)
                PlaybackDetails = null;
                
                // Request a new license if a licensing server is set
                var licensedPlayback = Playback as SimpleLicensedPlayback;
                // A license is requested only when Playback is also a SimpleLicensedPlayback with
                // a licensing URI set.
                if (licensedPlayback != null && licensedPlayback.LicensingUri != null)
                {
                    DrmLicenseRequested(this, new SimpleEventArgs<ExplicitLicenseAcquirer>(
                        new ExplicitLicenseAcquirer(licensedPlayback.AssetId)
                        { LicenseServerUriOverride = licensedPlayback.LicensingUri }));
                }
                
                Video = new Video { VideoUri = ((SimplePlayback)Playback).SourceUri, IsFallbackStream = false };
                // This path does not pass through the stream manager's ready handler, which is
                // where the flag is otherwise cleared. Clearing it here lets the end of this video
                // raise its events.
                blockStopAndEndEvents = false;
            }
        }

        /// <summary>
        /// A null exception is reported as asset not found. Otherwise the exception text is
        /// formatted into the start-failed message, but the exception is not attached to the
        /// UiMessage.
        /// </summary>
        void playbackDetailsClient_FetchFailed(object sender, SimpleEventArgs<Exception> e)
        {
            if (e.Result == null)
                OnPlaybackFailed(rm.GetString("Playback_AssetNotFound"), null);
            else
                OnPlaybackFailed(string.Format(rm.GetString("Playback_PlaybackStartFailed"), e.Result), null);
        }

        /// <summary>
        /// Applies a fetched set of technical details and acts on their status. Everything runs
        /// inside a try, so any exception becomes a start-failed message, including one from the
        /// default case.
        /// </summary>
        void playbackDetailsClient_FetchCompleted(object sender, SimpleEventArgs<PlaybackTechnicalDetails> e)
        {
            try
            {
                // The request's values are read before PlaybackDetails is replaced, because
                // non-zero request values override the server's. For example, a request starting
                // at 90s over a server value of 0 gives details and startPosition of 90s.
                var startPosition = Playback.StartPosition;
                var maximumBandwidth = Playback is Playback ? (Playback as Playback).MaximumBandwidth : 0;


                PlaybackDetails = e.Result;
                if (startPosition != TimeSpan.Zero)
                    PlaybackDetails.StartPosition = startPosition;
                this.startPosition = PlaybackDetails.StartPosition;
                if (maximumBandwidth > 0)
                    PlaybackDetails.MaximumBandwidth = maximumBandwidth;

                switch (PlaybackDetails.Status)
                {
                    case PlaybackStatus.OK:
                        if (PlaybackDetails.Urls == null)
                        {
                            OnPlaybackFailed(string.Format(rm.GetString("Playback_PlaybackStartFailed"), "No streams to play"), null);
                            return;
                        }
                        // Instream items are fetched for the asset alongside playback, and their
                        // results are raised through InstreamEnvelopesReceived.
                        var requestedTimeBegin = -PlaybackDetails.TimeBegin;
                        itemsClient.Fetch(PlaybackDetails.AssetId, requestedTimeBegin);

                        // PlaybackReadyToStart handlers see the details before the ad category is
                        // adjusted below.
                        if (PlaybackReadyToStart != null)
                            PlaybackReadyToStart(this, new SimpleEventArgs<PlaybackDetails>(PlaybackDetails));

                        // When ads are not allowed, the category is emptied. Otherwise a non-empty
                        // override category replaces the server's category.
                        if (!AdOptions.IsAdsAllowed)
                            PlaybackDetails.AdCategory = "";
                        else if (!string.IsNullOrEmpty(AdOptions.OverrideAdCategory))
                            PlaybackDetails.AdCategory = AdOptions.OverrideAdCategory;

                        PreferredAudioLanguage = PlaybackDetails.PreferredAudioLanguage;
                        
                        // Ads are prepared before the stream loads, with the same initial
                        // bandwidth the stream will use.
                        if (adManager != null)
                            adManager.PrepareAds(PlaybackDetails, AdOptions, this.FindInitialBandwidth());

                        // A fresh load always starts as a primary stream, not a fallback.
                        considerStreamAsFallback = false;
                        streamManager.Load(PlaybackDetails.Urls, this.FindInitialBandwidth());


                        break;

                    // The message shows the country, its code and the IP address from the fetched
                    // result. No streams are loaded and PlaybackFailed is not raised, only
                    // PlaybackGeoBlocked.
                    case PlaybackStatus.GEO_BLOCKED:
                        var geoBlockedMessage = string.Format(rm.GetString("Playback_AssetGeoBlocked"),
                                                         e.Result.GeoCountry, e.Result.GeoCountryCode,
                                                         e.Result.GeoIpAddress);
                        Message = new UiMessage { Message = geoBlockedMessage };

                        EventHandler<DataAndMessageEventArgs<PlaybackDetails, string>> geoBlockedHandler = PlaybackGeoBlocked;
                        if (geoBlockedHandler != null) geoBlockedHandler(this, new DataAndMessageEventArgs<PlaybackDetails, string>(PlaybackDetails, geoBlockedMessage));

                        break;

                    case PlaybackStatus.NOT_LOGGED_IN:
                        // Without a LoginRequested subscriber, a missing login becomes a plain
                        // no-access failure. NO_SUBSCRIPTION below follows the same pattern with
                        // PurchaseRequested.
                        if (LoginRequested != null)
                            LoginRequested(this, new SimpleEventArgs<PlaybackDetails>(e.Result));
                        else
                            OnPlaybackFailed(rm.GetString("Playback_NoAccess"), null);
                        break;

                    case PlaybackStatus.NO_SUBSCRIPTION:
                        if (PurchaseRequested != null)
                            PurchaseRequested(this, new SimpleEventArgs<PlaybackDetails>(e.Result));
                        else
                            OnPlaybackFailed(rm.GetString("Playback_NoAccess"), null);
                        break;

                    case PlaybackStatus.NO_PROGRAM:
                        OnPlaybackFailed(rm.GetString("Playback_AssetNotFound"), null);
                        break;

                    case PlaybackStatus.BANDWIDTH_NOT_SET:
                        OnPlaybackFailed(string.Format(rm.GetString("Playback_TooLowBandwidth"), PlaybackDetails.MaximumBandwidth), null);
                        break;

                    case PlaybackStatus.NOT_STARTED:
                        // Metadata is fetched for the waiting screen before the countdown starts.
                        assetMetadataClient.Fetch(PlaybackDetails.AssetId, "", false);

                        PlayerMode = PlayerMode.NotStarted;

                        if (TransmissionNotStarted != null)
                            TransmissionNotStarted(this, new SimpleEventArgs<PlaybackDetails>(PlaybackDetails));

                        // PlaybackDetails.Asset.TxTime is the time when transmission will start in UTC, due to technical reasons so
                        // PlaybackDetails.ServerTime is the server time in UTC corrected for time differences on our side.
                        // By adding PlaybackDetails.ServerTime with LocalStartTime, we get the time when transmission will start in local time.
                        LocalStartTime = DateTime.Now.Add(PlaybackDetails.Asset.TxTime - PlaybackDetails.ServerTime);

                        if (startTimer != null)
                            startTimer.Stop();
                        startTimer = new DispatcherTimer();
                        // The timer fires once: it stops and clears itself, then calls LoadAsset,
                        // which fetches the details again so the status is checked anew at start
                        // time.
                        startTimer.Tick += (s, e2) =>
                        {
                            startTimer.Stop();
                            startTimer = null;

                            LoadAsset();
                        };

                        // The interval is the same TxTime minus ServerTime difference used for
                        // LocalStartTime.
                        startTimer.Interval = PlaybackDetails.Asset.TxTime - PlaybackDetails.ServerTime;

                        startTimer.Start();
                        break;

                    default:
                        throw new NotImplementedException("Whoa. Are there really more PlaybackStatuses? How could the control library developer forget to handle those?");
                }
                
            }
            catch (Exception ex)
            {
                OnPlaybackFailed(string.Format(rm.GetString("Playback_PlaybackStartFailed"), ex.Message), ex);
            }
        }

        /// <summary>
        /// Uses the smaller of the details' cap and the user's measured bandwidth when a cap is
        /// set, and the user value alone otherwise. For example, cap 2000 and user 3500 give 2000,
        /// while cap 0 gives 3500. PlaybackDetails must not be null here.
        /// </summary>
        private int FindInitialBandwidth()
        {
            if (PlaybackDetails.MaximumBandwidth > 0)
                return Math.Min(PlaybackDetails.MaximumBandwidth, UserSetBandwidth);
            return UserSetBandwidth;
        }

        /// <summary>
        /// Reached from the stream manager's BandwidthSettingMissing event. The current video is
        /// stopped without stop or end events, the fallback choice is remembered for the reload,
        /// and both the public and the internal events are raised.
        /// </summary>
        internal void StartBandwidthTest(bool isFallback)
        {
            StopVideo(true);

            considerStreamAsFallback = isFallback;

            if (BandwidthTestStarting != null)
                BandwidthTestStarting(this, new SimpleEventArgs<PlaybackDetails>(PlaybackDetails));
            
            if (BandwidthTestRequested != null)
                BandwidthTestRequested(this, new EventArgs());
        }

        /// <summary>
        /// Stores the measured bandwidth whatever the success flag says, and the flag is not read.
        /// It then clears event blocking and reloads the stream with the remembered fallback
        /// choice. With no URLs, the failure is reported and an exception naming the asset is also
        /// thrown to the caller.
        /// </summary>
        internal void OnBandwidthTestComplete(int bandwidth, bool success)
        {
            UserSetBandwidth = bandwidth;

            if (BandwidthTestEnded != null)
                BandwidthTestEnded(this, new DataAndMessageEventArgs<PlaybackDetails, int>(PlaybackDetails, bandwidth));
            blockStopAndEndEvents = false;

            if (PlaybackDetails.Urls == null)
            {
                OnPlaybackFailed(string.Format(rm.GetString("Playback_PlaybackStartFailed"), "No streams to play"), null);
                var errorMessage = string.Format("AssetId: {0}, Title: {1}, Live: {2}", PlaybackDetails.AssetId, PlaybackDetails.Asset.Title, PlaybackDetails.Asset.Live);
                throw new Exception(errorMessage);
            }

            streamManager.Load(PlaybackDetails.Urls, FindInitialBandwidth(), considerStreamAsFallback);
        }

        /// <summary>
        /// Set by StopVideo. It is cleared by the stream ready handler, by bandwidth test
        /// completion, by a simple playback load and at the end of OnVideoStoppedOrEnded. A blocked
        /// stop therefore suppresses the events of the next stop or end processing only.
        /// </summary>
        private bool blockStopAndEndEvents;
        /// <summary>
        /// Set when a bandwidth test is started and passed to the stream manager on reload. It is
        /// reset on fresh loads and on stop or end.
        /// </summary>
        private bool considerStreamAsFallback;

        /// <summary>
        /// Called by the stream manager when a stream has been chosen. Any exception is turned into
        /// a start-failed message.
        /// </summary>
        private void streamManager_OnPlayReady(AsxRef asxRef, bool isFallback, bool keepPosition)
        {
            blockStopAndEndEvents = false;
            try
            {
                // When the stream manager asks to keep the position, for example on a stream
                // switch, the new Video resumes from the current Position instead of the details'
                // start.
                if (keepPosition && Position != TimeSpan.Zero)
                    startPosition = Position;

                if (PlaybackDetails.LicensingServer != string.Empty && DrmLicenseRequested != null)
                {
                    DrmLicenseRequested(this, new SimpleEventArgs<ExplicitLicenseAcquirer>(
                        new ExplicitLicenseAcquirer(PlaybackDetails.AssetId)
                        { LicenseServerUriOverride = new Uri(PlaybackDetails.LicensingServer) }));
                }

                var newVideo = new Video
                {
                    VideoUri = new Uri(asxRef.HRef),
                    Bitrate = asxRef.Bitrate,
                    StartPosition = startPosition,
                    IsFallbackStream = isFallback,
                    IsLive = PlaybackDetails.Asset.Live,
                    IsWidescreen = PlaybackDetails.IsWidescreen,
                    ServerName = asxRef.Base == null ? "" : asxRef.Base.IndexOf("//") < 0 ? asxRef.Base : asxRef.Base.Substring(asxRef.Base.IndexOf("//") + 2)
                };
                newVideo.TimeBegin = PlaybackDetails.TimeBegin;
                newVideo.TimeEnd = PlaybackDetails.TimeEnd;
                
                // During an ad hold the new stream is parked for resumption rather than replacing
                // the ad on screen.
                if (adVideoHalter.IsHaltingAdPlaying)
                    adVideoHalter.VideoToBeResumed = newVideo;
                else
                    Video = newVideo;

                if (VideoPlayerLogRequested != null)
                {
                    // A fallback stream writes only a fallback log, while a primary stream writes
                    // the entry-started, started and primary-stream logs. These logs use Video,
                    // which during an ad hold is still the ad.
                    if (isFallback)
                        VideoPlayerLogRequested(this, new SimpleEventArgs<PlaybackBaseLog>(
                            new StreamLog(PlaybackLogType.FallbackStreamStarted, this.PlaybackDetails, Video) {Message = "FallbackStreamStarted"}));
                    else
                    {
                        VideoPlayerLogRequested(this, new SimpleEventArgs<PlaybackBaseLog>(
                            new PlaybackEntryLog(PlaybackLogType.PlaybackEntryStarted, this.PlaybackDetails, Video)
                            { Message = "PlaybackEntryStarted" }));
                        VideoPlayerLogRequested(this, new SimpleEventArgs<PlaybackBaseLog>(
                            new PlaybackLog(PlaybackLogType.PlaybackStarted, this.PlaybackDetails)
                            {Message = "PlaybackStarted"}));
                        VideoPlayerLogRequested(this, new SimpleEventArgs<PlaybackBaseLog>(
                            new StreamLog(PlaybackLogType.PrimaryStreamStarted, this.PlaybackDetails, Video)
                            {Message = "PrimaryStreamStarted"}));
                    }
                }
                
                // Switching to a fallback stream is not reported as a new start.
                if (PlaybackStarted != null && !isFallback)
                    PlaybackStarted(this, new SimpleEventArgs<PlaybackDetails>(PlaybackDetails));
            }
            catch (Exception e)
            {
                OnPlaybackFailed(string.Format(rm.GetString("Playback_PlaybackStartFailed"), e.Message), e);
            }
        }

        /// <summary>
        /// The shared end of both stop and natural end. It halts item fetching and the stream,
        /// clears the video, message and positions and ends any ad hold. It may then prepare the
        /// end screen and, unless blocked, raise the lifecycle events. The blocking flag is always
        /// cleared on the way out.
        /// </summary>
        private void OnVideoStoppedOrEnded(bool isStoppedOnly)
        {
            itemsClient.StopFetch();
            if (streamManager != null)
                streamManager.Unload();

            // The saved main video is logged instead of the ad when the stop happens during an ad
            // hold.
            Video videoToBeLogged = adVideoHalter.VideoToBeResumed ?? Video;
            
            Video = null;
            Message = null;
            // Resetting Position raises PositionPropertyChanged when it was non-zero.
            Position = TimeSpan.Zero;
            startPosition = TimeSpan.Zero;

            adVideoHalter.VideoToBeResumed = null;
            adVideoHalter.IsHaltingAdPlaying = false;

            // Turn off player screen if AutoPlay is off, or the the current video has not matching EndSuggetions
            if (!AutoPlay || EndSuggestions > 0)
            {
                // Metadata is fetched again when it is missing, belongs to another asset or
                // suggestions are wanted. For example, metadata for asset 5 while the details name
                // asset 7 triggers a fetch.
                if (AssetMetadata == null || PlaybackDetails == null || AssetMetadata.Id != PlaybackDetails.AssetId || EndSuggestions > 0)
                {
                    if (Playback is Playback)
                        assetMetadataClient.Fetch(
                            ((Playback) Playback).AssetId,
                            ((Playback) Playback).ItemId, EndSuggestions);
                    else if (PlaybackDetails != null)
                        assetMetadataClient.Fetch(PlaybackDetails.AssetId, PlaybackDetails.ItemId, EndSuggestions);
                }

                // With an ad manager, a natural end leaves the screen to adManager_AdSessionEnded.
                // Only an explicit stop switches it here.
                if (adManager == null || isStoppedOnly)
                    PlayerMode = EndSuggestions > 0 ? PlayerMode.EndSuggestions : PlayerMode.End;
            }

            considerStreamAsFallback = false;

            if (!blockStopAndEndEvents)
            {
                // A stop raises PlaybackStopped and its log, and a natural end raises
                // PlaybackEnded. Both then raise PlaybackCompleted and write the entry-ended and
                // ended logs.
                if (isStoppedOnly)
                {
                    if (PlaybackStopped != null)
                        PlaybackStopped(this, new SimpleEventArgs<PlaybackDetails>(PlaybackDetails));

                    if (VideoPlayerLogRequested != null)
                    {
                        VideoPlayerLogRequested(this, new SimpleEventArgs<PlaybackBaseLog>(
                                                       new PlaybackLog(PlaybackLogType.PlaybackStopped, this.PlaybackDetails) { Message = "PlaybackStopped" }));
                    }
                }
                else
                {
                    if (PlaybackEnded != null)
                        PlaybackEnded(this, new SimpleEventArgs<PlaybackDetails>(PlaybackDetails));
                }

                if (PlaybackCompleted != null)
                    PlaybackCompleted(this, new SimpleEventArgs<PlaybackDetails>(PlaybackDetails));

                if (VideoPlayerLogRequested != null)
                {
                    VideoPlayerLogRequested(this, new SimpleEventArgs<PlaybackBaseLog>(
                        new PlaybackEntryLog(PlaybackLogType.PlaybackEntryEnded, this.PlaybackDetails, videoToBeLogged){Message = "PlaybackEntryEnded"}));
                    VideoPlayerLogRequested(this, new SimpleEventArgs<PlaybackBaseLog>(
                        new PlaybackLog(PlaybackLogType.PlaybackEnded, this.PlaybackDetails){Message = "PlaybackEnded"}));
                }
            }
                
            blockStopAndEndEvents = false;
        }

        /// <summary>
        /// Asks the host to stop the media. The flag is set before the event so that any stop
        /// processing reached from a handler already sees it.
        /// </summary>
        private void StopVideo(bool blockEvents)
        {
            blockStopAndEndEvents = blockEvents;

            EventHandler handler = VideoStopRequested;
            if (handler != null)
                handler(this, new EventArgs());
        }

        #endregion

        internal void UpdateVideoStatus(TimeSpan position, TimeSpan duration, int frameRate)
        {
            // When ad is playing, Position & other properties should not be updated, otherwie ApplicationUI
            // will show ad values (like duration)
            if (!adVideoHalter.IsHaltingAdPlaying)
            {
                // The field is written directly, so neither PropertyChanged nor
                // PositionPropertyChanged fires for Position. Duration and FrameRate do notify.
                this.position = position;
                Duration = duration;
                FrameRate = frameRate;
            }
        }

        /// <summary>
        /// Maps player states onto IsPlaying and IsPaused. Closed and Stopped leave IsPaused as it
        /// was, and any state without a case changes nothing.
        /// </summary>
        internal void OnPlayStateChanged(PlaybackState newState)
        {
            switch (newState)
            {
                case PlaybackState.Playing:
                    IsPlaying = true;
                    IsPaused = false;
                    break;
                case PlaybackState.Opening:
                    IsPlaying = false;
                    IsPaused = false;
                    break;
                case PlaybackState.Closed:
                case PlaybackState.Stopped:
                    IsPlaying = false;
                    break;
                case PlaybackState.Paused:
                    IsPaused = true;
                    IsPlaying = false;
                    break;
            }
        }
    }
}
