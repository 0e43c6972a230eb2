/*
 * Lets the user enter playback parameters in a templated panel and shows read-only details of the
 * current asset. Both the Playback and PlaybackDetails dependency properties route into
 * UpdatePlayback and UpdatePlaybackDetails, which copy values into the template text boxes found
 * in OnApplyTemplate. Pressing submit builds a new Playback from the boxes, stores it back into
 * the Playback property (which refreshes the boxes again) and raises CloseClick; cancel only
 * raises CloseClick. Every template part is optional, so each read or write checks its field for
 * null first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Obnoria.Data;
using Obnoria.Model;

namespace Obnoria.Controls.Toolbox
{
    [TemplatePart(Name = ElementName.AssetIdTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = ElementName.ItemIdTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = ElementName.MaximumBandwidthTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = ElementName.StartPositionTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = ElementName.AssetTypeTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = ElementName.CategoryTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = ElementName.MainCategoryTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = ElementName.SubmitButton, Type = typeof(Button))]
    [TemplatePart(Name = ElementName.CancelButton, Type = typeof(Button))]
    public class Backstage : Control
    {
        #region Template part names
        /// <summary>
        /// Names of the template parts looked up in OnApplyTemplate. A style must give its elements
        /// exactly these x:Name values for them to be found.
        /// </summary>
        private static class ElementName
        {
            public const string AssetIdTextBox = "AssetIdTextBox";
            public const string ItemIdTextBox = "ItemIdTextBox";
            public const string MaximumBandwidthTextBox = "MaximumBandwidthTextBox";
            public const string StartPositionTextBox = "StartPositionTextBox";
            public const string AssetTypeTextBox = "AssetTypeTextBox";
            public const string CategoryTextBox = "CategoryTextBox";
            public const string MainCategoryTextBox = "MainCategoryTextBox";
            public const string SubmitButton = "SubmitButton";
            public const string CancelButton = "CancelButton";
            public const string AutoPlayCheckBox = "AutoPlayCheckBox";
        }
        #endregion


        #region Events
        /// <summary>
        /// Raised by both buttons, and by submit only after any new Playback has been stored, so a
        /// listener can hide this panel.
        /// </summary>
        public event EventHandler CloseClick;
        #endregion


        #region Placeholders
        /// <summary>
        /// AssetId
        /// </summary>
        private TextBox assetIdTextBox;
        /// <summary>
        /// ItemId
        /// </summary>
        private TextBox itemIdTextBox;
        /// <summary>
        /// Maximum bandwidth in kbps
        /// </summary>
        private TextBox maxBandwidthTextBox;
        /// <summary>
        /// Start time in seconds
        /// </summary>
        private TextBox startPositionTextBox;
        /// <summary>
        /// Asset type name.
        /// This is derived from the asset belonging to the item.
        /// </summary>
        private TextBox assetTypeTextBox;
        /// <summary>
        /// Category
        /// </summary>
        private TextBox categoryTextBox;
        /// <summary>
        /// Main category
        /// </summary>
        private TextBox mainCategoryTextBox;
        /// <summary>
        /// Submit button
        /// </summary>
        private Button submitButton;
        /// <summary>
        /// Autoplay checkbox
        /// </summary>
        private CheckBox autoPlayCheckBox;
        /// <summary>
        /// Close button
        /// </summary>
        private Button cancelButton;
        #endregion

        #region Constructors
        /// <summary>
        /// Setting DefaultStyleKey to this type makes the framework apply the default style, and so
        /// the template, registered for Backstage.
        /// </summary>
        public Backstage()
        {
            //Set the style of the control to use
            DefaultStyleKey = typeof(Backstage);
            
        }
        #endregion


        #region Dependency properties

        #region Playback

        // Dependency property 'Playback'

        public static readonly DependencyProperty PlaybackProperty =
            DependencyProperty.Register("Playback", typeof(PlaybackBase), typeof(Backstage),
                new PropertyMetadata(null, OnPlaybackChanged));

        public PlaybackBase Playback
        {
            get { return (PlaybackBase)GetValue(PlaybackProperty); }
            set { SetValue(PlaybackProperty, value); }
        }

        /// <summary>
        /// Static callback required by the dependency property system. It forwards to the virtual
        /// instance method so subclasses can extend the reaction.
        /// </summary>
        private static void OnPlaybackChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Backstage target = (Backstage)sender;
            target.OnPlaybackChanged(e);
        }

        /// <summary>
        /// Refreshes both groups of boxes. Each update method writes nothing when its property
        /// gives it no object to read.
        /// </summary>
        protected virtual void OnPlaybackChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdatePlayback();
            UpdatePlaybackDetails();
        }

        #endregion

        #region AutoPlay

        // Dependency property 'AutoPlay'

        public static readonly DependencyProperty AutoPlayProperty =
            DependencyProperty.Register("AutoPlay", typeof(bool), typeof(Backstage),
                new PropertyMetadata(false, OnAutoPlayChanged));

        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }

        private static void OnAutoPlayChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Backstage target = (Backstage)sender;
            target.OnAutoPlayChanged(e);
        }

        /// <summary>
        /// Nothing happens here, so a new AutoPlay value reaches the checkbox only on the next
        /// UpdatePlayback call.
        /// </summary>
        protected virtual void OnAutoPlayChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion


        #region PlaybackDetails


        // Dependency property 'PlaybackDetails'

        public static readonly DependencyProperty PlaybackDetailsProperty =
            DependencyProperty.Register("PlaybackDetails", typeof(PlaybackDetails), typeof(Backstage),
                new PropertyMetadata(null, OnPlaybackDetailsChanged));

        public PlaybackDetails PlaybackDetails
        {
            get { return (PlaybackDetails)GetValue(PlaybackDetailsProperty); }
            set { SetValue(PlaybackDetailsProperty, value); }
        }

        private static void OnPlaybackDetailsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Backstage target = (Backstage)sender;
            target.OnPlaybackDetailsChanged(e);
        }

        protected virtual void OnPlaybackDetailsChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdatePlayback();
            UpdatePlaybackDetails();
        }
        #endregion

        #endregion


        #region Base overrides

        /// <summary>
        /// The template may be applied after Playback and PlaybackDetails were already set. That is
        /// why the two update calls at the end are needed to fill the newly found elements.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //Put all template parts received from the style to the local variable
            assetIdTextBox = GetTemplateChild(ElementName.AssetIdTextBox) as TextBox;
            itemIdTextBox = GetTemplateChild(ElementName.ItemIdTextBox) as TextBox;
            maxBandwidthTextBox = GetTemplateChild(ElementName.MaximumBandwidthTextBox) as TextBox;
            startPositionTextBox = GetTemplateChild(ElementName.StartPositionTextBox) as TextBox;
            assetTypeTextBox = GetTemplateChild(ElementName.AssetTypeTextBox) as TextBox;
            categoryTextBox = GetTemplateChild(ElementName.CategoryTextBox) as TextBox;
            mainCategoryTextBox = GetTemplateChild(ElementName.MainCategoryTextBox) as TextBox;
            submitButton = GetTemplateChild(ElementName.SubmitButton) as Button;
            cancelButton = GetTemplateChild(ElementName.CancelButton) as Button;
            // If no checkbox is found, AutoPlay is neither shown nor changed by submit.
            autoPlayCheckBox = GetTemplateChild(ElementName.AutoPlayCheckBox) as CheckBox;

            //Attach events handlers to the buttons

            if (submitButton != null)
                submitButton.Click += new RoutedEventHandler(submitButton_Click);

            // Cancel closes without touching Playback or AutoPlay.
            if (cancelButton != null)
                cancelButton.Click += (s, e) =>
                {
                    //bubble up the event by raising our own event
                    if (CloseClick != null)
                        CloseClick(this, new EventArgs());
                };
                
            //Put the default value in the elements (they might not exist)
            UpdatePlayback();
            UpdatePlaybackDetails();
        }

        #endregion


        #region UpdateUI
        /// <summary>
        /// Only a PlaybackBase that is actually a Playback instance is shown. For null or any other
        /// subclass the boxes keep their previous text.
        /// </summary>
        private void UpdatePlayback()
        {
            Playback playback = Playback as Playback;
            if (playback != null)
            {
                if (assetIdTextBox != null)
                    assetIdTextBox.Text = playback.AssetId.ToString();
                if (itemIdTextBox != null)
                    itemIdTextBox.Text = playback.ItemId.ToString();
                if (maxBandwidthTextBox != null)
                    maxBandwidthTextBox.Text = playback.MaximumBandwidth.ToString();
                // TotalSeconds is a double, so a start of 1 min 30.5 s shows as 90.5, written with
                // the current culture's decimal separator.
                if (startPositionTextBox != null)
                    startPositionTextBox.Text = playback.StartPosition.TotalSeconds.ToString();
                if (autoPlayCheckBox != null)
                    autoPlayCheckBox.IsChecked = AutoPlay;
            }
        }

        /// <summary>
        /// The names come from the Asset of the details object. When PlaybackDetails is null the
        /// boxes keep their old text.
        /// </summary>
        private void UpdatePlaybackDetails()
        {
            PlaybackDetails playback = PlaybackDetails;
            if (playback != null)
            {
                if (assetTypeTextBox != null)
                    assetTypeTextBox.Text = playback.Asset.AssetTypeName;
                if (categoryTextBox != null)
                    categoryTextBox.Text = playback.Asset.CategoryName;
                if (mainCategoryTextBox != null)
                    mainCategoryTextBox.Text = playback.Asset.MainCategoryName;
            }
        }
        #endregion


        #region Event handlers
        /// <summary>
        /// Builds a fresh Playback rather than editing the current one, so the new reference
        /// differs from the old value and the property's change callback fires. Fields without a
        /// box keep the defaults of a new Playback.
        /// </summary>
        private void submitButton_Click(object sender, RoutedEventArgs e)
        {
            Playback playback = new Playback();
            if (assetIdTextBox != null)
                playback.AssetId = ParseUtility.ParseInt(assetIdTextBox.Text, 0);
            if (itemIdTextBox != null)
                playback.ItemId = ParseUtility.ParseInt(itemIdTextBox.Text, 0);
            if (maxBandwidthTextBox != null)
                playback.MaximumBandwidth = ParseUtility.ParseInt(maxBandwidthTextBox.Text, 0);
            // AutoPlay is set before Playback so that the UpdatePlayback triggered by the Playback
            // change writes the new value back to the checkbox. An indeterminate (null) check
            // state counts as false.
            if (autoPlayCheckBox != null)
                AutoPlay = autoPlayCheckBox.IsChecked ?? false;
            if (startPositionTextBox != null)
                playback.StartPosition = TimeSpan.FromSeconds(ParseUtility.ParseInt(startPositionTextBox.Text, 0));

            // An asset id of 0 leaves the Playback property unchanged, but AutoPlay has already
            // been updated and CloseClick still fires.
            if (playback.AssetId != 0)
                Playback = playback;

            //bubble up the event by raising our own event
            if (CloseClick != null)
                CloseClick(this, new EventArgs());
        }
        #endregion
    }
}
