namespace Obnoria.Controls
{
    #region Using Directives
    using System;
    using System.Windows;
    using System.Windows.Threading;
    using Obnoria.Services;
    using Microsoft.SilverlightMediaFramework;
    using CoreSmoothStreamingMediaElement = Obnoria.Controls.Toolbox.CoreSmoothStreamingMediaElement;
    #endregion

    public partial class CompletePlayer
    {
        #region Private Fields
        /// <summary>Reports the media element's position, duration and frame rate to the view model.</summary>
        private DispatcherTimer videoStatusTimer;
        #endregion

        /// <summary>
        /// Joins the view model, the media element, the poster, the backstage and the video player
        /// once both the settings (view model) and the template (media element) are in place.
        /// </summary>
        protected virtual void SetupBindingsAndEvents()
        {
            // requests from the view model
            if (accessService != null)
            {
                viewModel.LoginRequested += viewModel_LoginRequested;
                viewModel.PurchaseRequested += viewModel_PurchaseRequested;
                viewModel.ResetAccessViewRequested += viewModel_ResetAccessViewRequested;
            }
            viewModel.VideoPlayerLogRequested += viewModel_VideoPlayerLogRequested;
            viewModel.VideoStopRequested += (s, e) => mediaElement.Stop();
            // the view model's position is the media element's own: it comes back as a video's start, which the media element seeks to as it is
            viewModel.PositionPropertyChanged += (s, e) => mediaElement.Position = e.Result;
            viewModel.BandwidthTestRequested += viewModel_BandwidthTestRequested;
            viewModel.DrmLicenseRequested += (s, e) => mediaElement.LicenseAcquirer = e.Result;
            if (tempLicenseAquirer != null)
            {
                mediaElement.LicenseAcquirer = tempLicenseAquirer;
            }

            SetupInstreamDataHandling();
            // the markers are the items of the playback that is on (they outlive its stream changes): a new playback's replace them
            viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Playback")
                {
                    videoPlayer.InStreamData.Clear();
                    videoPlayer.MarkerData.Markers.Clear();
                }
            };

            // the media element's events
            mediaElement.MediaOpened += (s, e) => viewModel.OnVideoOpened(s);
            mediaElement.MediaEnded += (s, e) => viewModel.OnVideoEnded(s);
            mediaElement.MediaStopped += (s, e) => viewModel.OnVideoStopped();
            mediaElement.MediaFailed += (s, e) => viewModel.OnVideoFailed(s, e);
            mediaElement.CurrentStateChanged += (s, e) => viewModel.OnPlayStateChanged(mediaElement.CurrentPlaybackState);

            videoStatusTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            videoStatusTimer.Tick += (s, e) => viewModel.UpdateVideoStatus(mediaElement.Position, mediaElement.EstimatedDuration, 0);
            videoStatusTimer.Start();

            if (adManager != null)
            {
                adManager.Init(mediaElement);
            }

            // poster and backstage
            if (poster != null)
            {
                poster.MainClick += (s, e) => Play();
                poster.CloseClick += (s, e) => OnCloseRequested();
            }
            if (backstage != null)
            {
                backstage.CloseClick += (s, e) => VisualStateManager.GoToState(this, VisualStateName.OK, true);
            }

            // the video player's controls
            if (videoPlayer.Quality != null)
            {
                videoPlayer.Quality.RetestBitrateRequested += (s, e) => viewModel.StartBandwidthTest(false);
            }
            videoPlayer.ControlsActivated += (s, e) =>
            {
                if (ControlsActivated != null) { ControlsActivated(this, e); }
            };
            videoPlayer.ControlsDeactivated += (s, e) =>
            {
                if (ControlsDeactivated != null) { ControlsDeactivated(this, e); }
            };
        }

        private void OnCloseRequested()
        {
            if (CloseRequested != null)
            {
                CloseRequested(this, EventArgs.Empty);
            }
        }

        private void viewModel_BandwidthTestRequested(object sender, EventArgs e)
        {
            bandwidthTester = new BandwidthTester(Settings.BandwidthTestFileUrl, Settings.BandwidthTestFileSize, Settings.DefaultBandwidth);
            bandwidthTester.BWTestFinished += (s, result) =>
                viewModel.OnBandwidthTestComplete(result.Bandwidth, result.Result == BandwidthTester.BWTestEventArgs.RESULT_TYPE.SUCCESS);
            bandwidthTester.TestBandwidth(templateRoot);
        }
    }
}
