/*
 * Code-behind for a page with a smooth-streaming player: buttons toggle full screen and play, stop
 * or pause it, and a StatisticsProcess is attached once media opens.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.Media.SmoothStreaming;

namespace ReportingSilverlightApp2
{
    public partial class MainPage : UserControl
    {

        /// <summary>
        /// Stays null until MediaOpened fires, and is replaced with a new instance each time it
        /// fires again.
        /// </summary>
        private StatisticsProcess statisticsProcess;
        public MainPage()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Flips the current state, so one button both enters and leaves full screen.
            Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
			SmoothPlayer.Play();
		}

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            SmoothPlayer.Stop();
        }

        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            SmoothPlayer.Pause();
        }

        private void SmoothPlayer_MediaOpened(object sender, RoutedEventArgs e) {
            statisticsProcess = new StatisticsProcess(this, this.SmoothPlayer, this.infoBlock);
        }
    }
}
