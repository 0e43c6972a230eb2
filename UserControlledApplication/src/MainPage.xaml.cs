/*
 * Hosts a smooth streaming player, wires its buttons to play, pause, stop and full-screen
 * toggling, and forwards player changes as strings to a StatisticsProcess. That object is built
 * with the page, the player and the info block, and receives the current play state, the bitrate
 * of the video track now playing, and the host's full-screen flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Web.Media.SmoothStreaming;

namespace UserControlledApplication
{
    public partial class MainPage : UserControl
    {
        private StatisticsProcess statisticsProcess;

        public MainPage()
        {
            InitializeComponent();
            // Built after InitializeComponent, because SmoothPlayer and infoBlock are only
            // assigned by that call.
            statisticsProcess = new StatisticsProcess(this, SmoothPlayer, infoBlock);
        }

        private void SmoothPlayer_CurrentStateChanged(object sender, RoutedEventArgs e) {
            this.statisticsProcess.playStateChanged((sender as SmoothStreamingMediaElement).CurrentState.ToString());
        }

        private void SmoothPlayer_PlaybackTrackChanged(object sender, TrackChangedEventArgs e) {
            // The value passed on is the bitrate of the playback video track, converted to text.
            this.statisticsProcess.downloadBitrateChanged((sender as SmoothStreamingMediaElement).VideoPlaybackTrack.Bitrate.ToString());
        }

        private void SmoothPlayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Size changes act as the full-screen signal, reporting "True" or "False". Any resize
            // sends the flag again, even if it has not changed.
            this.statisticsProcess.fullScreenChanged(Application.Current.Host.Content.IsFullScreen.ToString());
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            // The toggle runs inside a button click, a user-initiated event, which Silverlight
            // requires before it will enter full screen.
            Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e) {
            SmoothPlayer.Play();
        }

        private void StopButton_Click(object sender, RoutedEventArgs e) {
            SmoothPlayer.Stop();
        }

        private void PauseButton_Click(object sender, RoutedEventArgs e) {
            SmoothPlayer.Pause();
        }

        private void SmoothPlayer_ManifestReady(object sender, EventArgs e) {

        }

    }

    
}
