/*
 * Shows a templated overlay over a video asset, holding its poster image, title, transmission
 * time, countdown and message text. Changes to Playback, Message or PlayerMode call
 * UpdateVisualState. UpdateVisualState sets ImageAssetId and moves the template to a named visual
 * state. OnApplyTemplate finds the optional named parts, points each part's DataContext at the
 * control and binds it to the control's own properties. The start and close buttons are wired to
 * MainClick and CloseClick through virtual dispatch methods.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obnoria.Converters;
using Obnoria.Data;
using Obnoria.Model;
using System.Resources;

namespace Obnoria.Controls.Toolbox
{
    /// <summary>An overlay for the video asset that contains the assets poster and related text</summary>
    [TemplateVisualState(GroupName = "PosterStates", Name = PosterStates.Start)]
    [TemplateVisualState(GroupName = "PosterStates", Name = PosterStates.End)]
    [TemplateVisualState(GroupName = "PosterStates", Name = PosterStates.EndSuggestions)]
    [TemplateVisualState(GroupName = "PosterStates", Name = PosterStates.NotStarted)]
    [TemplateVisualState(GroupName = "PosterStates", Name = PosterStates.Message)]
    [TemplateVisualState(GroupName = "PosterStates", Name = PosterStates.Open)]
    [TemplatePart(Name = "TransmissionMessageTextBlock", Type = typeof(TextBlock))]
    [TemplatePart(Name = "MessageTextBlock", Type = typeof(TextBlock))]
    [TemplatePart(Name = "AssetImage", Type = typeof(Image))]
    [TemplatePart(Name = "CloseButton", Type = typeof(Button))]
    [TemplatePart(Name = "Content", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "AssetTitleTextBlock", Type = typeof(TextBlock))]
    [TemplatePart(Name = "StartButton", Type = typeof(Button))]
    public class Poster : ContentControl
    {
        /// <summary>Names of the visual states in the control template</summary>
        private class PosterStates
        {
            /// <summary>
            /// Apart from Message, which is chosen directly, a state is entered only when
            /// PlayerMode.ToString() returns its name, so these strings have to equal the
            /// PlayerMode member names. VisualStateManager.GoToState returns false and changes
            /// nothing for a name the template does not define.
            /// </summary>
            public const string Start = "Start";
            public const string End = "End";
            public const string EndSuggestions = "EndSuggestions";
            public const string NotStarted = "NotStarted";
            public const string Message = "Message";
            public const string Open = "Open";
        }

        /// <summary>Names of the Controls in the control template</summary>
        private class ElementName
        {
            /// <summary>
            /// These names are passed to GetTemplateChild and must match x:Name values in the
            /// template. A part that is missing, or of another type, leaves its field null and is
            /// skipped during wiring.
            /// </summary>
            public const string Content = "Content";
            public const string StartButton = "StartButton";
            public const string CloseButton = "CloseButton";
            public const string AssetImage = "AssetImage";
            public const string AssetTitleTextBlock = "AssetTitleTextBlock";
            public const string MessageTextBlock = "MessageTextBlock";
            public const string TransmissionMessageTextBlock = "TransmissionMessageTextBlock";
            public const string Countdown = "Countdown";
        }

        #region Event MainClick

        /// <summary>EventHandler delegate</summary>
        public event EventHandler<EventArgs> MainClick;

        #endregion

        #region Event CloseClick

        /// <summary>EventHandler delegate</summary>
        public event EventHandler<EventArgs> CloseClick;

        #endregion

        #region Property ImageAssetId

        /// <summary>DependencyProperty for the Image AssetId property</summary>
        public static readonly DependencyProperty ImageAssetIdProperty = DependencyProperty.Register("ImageAssetId", typeof(int), typeof(Poster),
            new PropertyMetadata(default(int), null));

        /// <summary>
        /// Holds the string resources from PlayerStrings. It is created in the constructor and read
        /// in OnApplyTemplate for the transmission date format.
        /// </summary>
        protected System.Resources.ResourceManager rm;

        /// <summary>Gets or sets the asset id of the poster image</summary>
        public int ImageAssetId
        {
            get { return (int)GetValue(ImageAssetIdProperty); }
            set { SetValue(ImageAssetIdProperty, value); }
        }

        #endregion

        #region Property Playback

        /// <summary>DependencyProperty for the Playback property</summary>
        public static readonly DependencyProperty PlaybackProperty = DependencyProperty.Register("Playback", typeof(PlaybackBase), typeof(Poster),
            new PropertyMetadata(null, OnPlaybackChanged));

        /// <summary>Gets or sets the playback</summary>
        public PlaybackBase Playback
        {
            get { return (PlaybackBase)GetValue(PlaybackProperty); }
            set { SetValue(PlaybackProperty, value); }
        }

        /// <summary>
        /// A new Playback can change both the asset id shown and the state, so the whole state is
        /// recomputed rather than only the image.
        /// </summary>
        private static void OnPlaybackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Poster poster = (Poster)d;
            poster.UpdateVisualState();
        }

        #endregion

        #region Property AssetMetadata

        /// <summary>DependencyProperty for the AssetMetadata property</summary>
        public static readonly DependencyProperty AssetMetadataProperty = DependencyProperty.Register("AssetMetadata", typeof(AssetMetadata), typeof(Poster),
            new PropertyMetadata(null, OnAssetMetadataChanged));

        /// <summary>Gets or sets the asset metadata</summary>
        public AssetMetadata AssetMetadata
        {
            get { return (AssetMetadata)GetValue(AssetMetadataProperty); }
            set { SetValue(AssetMetadataProperty, value); }
        }

        /// <summary>
        /// The static callback only forwards to the virtual instance method, so subclasses can
        /// react to new metadata by overriding it. The title and transmission text already follow
        /// AssetMetadata through their bindings.
        /// </summary>
        private static void OnAssetMetadataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Poster poster = (Poster)d;
            poster.OnAssetMetadataChanged(e);
        }

        /// <summary>
        /// Empty here; it is a hook for derived controls.
        /// </summary>
        protected virtual void OnAssetMetadataChanged(DependencyPropertyChangedEventArgs e)
        {

        }

        #endregion

        #region Property Message

        /// <summary>DependencyProperty for the Message property</summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(UiMessage), typeof(Poster),
            new PropertyMetadata(null, OnMessageChanged));

        /// <summary>Gets or sets the message</summary>
        public UiMessage Message
        {
            get { return (UiMessage)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// A message is checked before PlayerMode in UpdateVisualState, so setting or clearing its
        /// text switches between the Message state and the player-mode state.
        /// </summary>
        private static void OnMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Poster poster = (Poster)d;
            poster.UpdateVisualState();
        }

        #endregion

        #region Property PlayerMode

        /// <summary>DependencyProperty for the PlayerMode property</summary>
        public static readonly DependencyProperty PlayerModeProperty = DependencyProperty.Register("PlayerMode", typeof(PlayerMode), typeof(Poster),
            new PropertyMetadata(PlayerMode.Open, OnPlayerModeChanged));

        /// <summary>Gets or sets the player mode</summary>
        public PlayerMode PlayerMode
        {
            get { return (PlayerMode)GetValue(PlayerModeProperty); }
            set { SetValue(PlayerModeProperty, value); }
        }

        /// <summary>
        /// Because the state name comes from PlayerMode.ToString(), every mode change is a state
        /// change.
        /// </summary>
        private static void OnPlayerModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Poster poster = (Poster)d;
            poster.UpdateVisualState();
        }

        #endregion

        #region Property LocalTransmissionTime

        /// <summary>DependencyProperty for the LocalTransmissionTime property</summary>
        public static readonly DependencyProperty LocalTransmissionTimeProperty = DependencyProperty.Register("LocalTransmissionTime",
            typeof(DateTime), typeof(Poster), new PropertyMetadata(DateTime.MinValue, OnLocalTransmissionTimeChanged));

        /// <summary>Gets or sets the local transmission time</summary>
        public DateTime LocalTransmissionTime
        {
            get { return (DateTime)GetValue(LocalTransmissionTimeProperty); }
            set { SetValue(LocalTransmissionTimeProperty, value); }
        }

        /// <summary>
        /// Nothing is done here; the countdown picks up new values only through its binding, which
        /// is set up in OnApplyTemplate.
        /// </summary>
        private static void OnLocalTransmissionTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        /// <summary>the content presenter</summary>
        protected ContentPresenter content;
        /// <summary>the button that starts the video playback</summary>
        protected Button startButton;
        /// <summary>the button that closes the poster</summary>
        protected Button closeButton;
        /// <summary>the asset Metadata image</summary>
        protected Image assetImage;
        /// <summary>the textblock that contains the asset title</summary>
        protected TextBlock assetTitleTextBlock;
        /// <summary>the textblock that contains the transmission time</summary>
        protected TextBlock transmissionMessageTextBlock;
        /// <summary>the countdown control</summary>
        protected Countdown countdown;
        /// <summary>the message</summary>
        protected TextBlock messageTextBlock;
        
        /// <summary>Initializes a new instance of the Poster class</summary>
        public Poster()
        {
            // Makes the default style for Poster, and so its template, apply to this control,
            // which is what supplies the parts looked up in OnApplyTemplate.
            DefaultStyleKey = typeof(Poster);
            rm = new System.Resources.ResourceManager(typeof(Obnoria.CommonResources.Resources.PlayerStrings));
        }

        /// <summary>Updates the overlay state from the playerMode</summary>
        protected virtual void UpdateVisualState()
        {
            // The as-cast leaves playback null for any PlaybackBase that is not a Playback, which
            // gives ImageAssetId 0. For example, PlayerMode End, a Playback with AssetId 42 and no
            // message text give ImageAssetId 42 and state "End". The same values with PlayerMode
            // Open give 0 and state "Open". Any non-empty message text gives state "Message"
            // whatever the mode.
            Playback playback = Playback as Playback;
            // if the player is opened or there is no playback
            if (PlayerMode == PlayerMode.Open || playback == null)
            {
                // set the asset id to empty since we have no playback
                ImageAssetId = 0;
            }
            // else
            else
            {
                // set the asset id to the playbacks asset ID
                ImageAssetId = playback.AssetId;
            }
            // if the message is not null and not empty
            if (Message != null && !String.IsNullOrEmpty(Message.Message))
            {
                // display the message state
                VisualStateManager.GoToState(this, PosterStates.Message, true);
            }
            // else
            else
            {
                // display the player state
                VisualStateManager.GoToState(this, PlayerMode.ToString(), true);
            }
        }

        /// <summary>Applies the Control template and binds the controls in the template to their backing objects</summary>
        public override void OnApplyTemplate()
        {
            // Each part is optional. Every lookup below is followed by a null check, so a template
            // without a part simply loses that feature.
            base.OnApplyTemplate();
            content = GetTemplateChild(ElementName.Content) as ContentPresenter;
            startButton = GetTemplateChild(ElementName.StartButton) as Button;
            closeButton = GetTemplateChild(ElementName.CloseButton) as Button;
            assetImage = GetTemplateChild(ElementName.AssetImage) as Image;
            assetTitleTextBlock = GetTemplateChild(ElementName.AssetTitleTextBlock) as TextBlock;
            messageTextBlock = GetTemplateChild(ElementName.MessageTextBlock) as TextBlock;
            transmissionMessageTextBlock = GetTemplateChild(ElementName.TransmissionMessageTextBlock) as TextBlock;
            countdown = GetTemplateChild(ElementName.Countdown) as Countdown;
            if (startButton != null)
            {
                // Clicks go through the virtual dispatch methods rather than raising the events
                // directly, so subclasses can change when the events fire.
                startButton.Click += (s, e) => DispatchStartClick();
            }
            if (closeButton != null)
            {
                closeButton.Click += (s, e) => DispatchCloseClick();
            }
            if (assetImage != null)
            {
                // With the DataContext set to the Poster, the path "ImageAssetId" resolves against
                // this control. Each id that UpdateVisualState writes then reaches the image
                // through the converter.
                assetImage.DataContext = this;
                BindingUtility.AddBinding(assetImage, Image.SourceProperty, "ImageAssetId", BindingMode.OneWay, new AssetIdToImageSourceConverter());
            }
            if (assetTitleTextBlock != null)
            {
                assetTitleTextBlock.DataContext = this;
                // The nested path follows whichever AssetMetadata is currently set. While it is
                // null the binding yields no title.
                BindingUtility.AddBinding(assetTitleTextBlock, TextBlock.TextProperty, "AssetMetadata.Title", BindingMode.OneWay);
            }
            if (messageTextBlock != null)
            {
                messageTextBlock.DataContext = this;
                // The text shown comes from the same Message.Message value that UpdateVisualState
                // and DispatchStartClick test.
                BindingUtility.AddBinding(messageTextBlock, TextBlock.TextProperty, "Message.Message", BindingMode.OneWay);
            }
            if (transmissionMessageTextBlock != null)
            {
                transmissionMessageTextBlock.DataContext = this;
                DateTimeToFriendlyStringConverter converter = new DateTimeToFriendlyStringConverter();
                // The format is set before the binding is added, so the first conversion already
                // uses the resource-defined date format.
                converter.FriendlyDateFormat = rm.GetString("Poster_FriendlyDateTime_DateFormat");
                BindingUtility.AddBinding(transmissionMessageTextBlock, TextBlock.TextProperty, "AssetMetadata.TxTime", BindingMode.OneWay, converter);
            }
            if (countdown != null)
            {
                countdown.DataContext = this;
                // The countdown's launch time follows LocalTransmissionTime, which defaults to
                // DateTime.MinValue until it is set.
                BindingUtility.AddBinding(countdown, Countdown.LaunchTimeProperty, "LocalTransmissionTime", BindingMode.OneWay);
            }
            // State changes made before the template existed had no states to go to. Calling this
            // again here puts the newly applied template in the state that matches the current
            // property values.
            UpdateVisualState();
        }

        protected virtual void DispatchStartClick()
        {
            // An event with no subscribers is null, so the check avoids a null call. MainClick is
            // also held back while non-empty message text is shown, so clicking start does nothing
            // in the Message state.
            if (MainClick != null)
            {
                // if we dont have an error message
                if (Message == null || String.IsNullOrEmpty(Message.Message))
                {
                    // fire the MainClick event
                    MainClick(this, new EventArgs());
                }
            }
        }
        protected virtual void DispatchCloseClick()
        {
            // Unlike MainClick, CloseClick fires whenever there are subscribers, even while a
            // message is displayed.
            if (CloseClick != null)
            {
                // fire the CloseClick event
                CloseClick(this, new EventArgs());
            }
        }
    }
}
