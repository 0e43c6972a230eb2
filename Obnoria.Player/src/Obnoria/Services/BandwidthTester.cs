using System;
using System.Windows.Controls;
using System.Windows.Threading;
namespace Obnoria.Services
{
    /// <summary>Utility class to test the bandwidth availability</summary>
    class BandwidthTester
    {
        // The amount of overhead in the bandwidth calculations
        private double overheadFactor = 1.05;

        /// <summary>Event delegate for the BWTestFinished event</summary>
        public delegate void BWTestEventHandler(object sender, BWTestEventArgs e);
        /// <summary>The event is fired when the test is completed or failed</summary>
        public event BWTestEventHandler BWTestFinished;

        /// <summary>The max time allowed for the test</summary>
        private TimeSpan maxTime = TimeSpan.FromSeconds(15.0);
        /// <summary>The url used to perform the bandwidth test</summary>
        private string testVideoUrl;
        /// <summary>The build file size of the test file</summary>
        private int testFileSize;
        /// <summary>The lowest bandwidth to assume in the case of test failure</summary>
        private int defaultBandwidth;
        /// <summary>Timer to measure the duration of the bandwidth test</summary>
        private DateTime StartTime;
        /// <summary>Timer to stop the test and move on in the case of failure</summary>
        private DispatcherTimer Timeout;
        /// <summary>Media element containing the test video</summary>
        private MediaElement MeasureVideo;

        /// <summary>Constructor for the BandwidthTester</summary>
        /// <param name="testVideoUrl">The url to preform the test</param>
        /// <param name="testFileSize">The build size of the test file</param>
        /// <param name="defaultBandwidth">The lowest bandwidth to assume in the case of a failure</param>
        internal BandwidthTester(string testVideoUrl, int testFileSize, int defaultBandwidth)
        {
            this.testVideoUrl = testVideoUrl;
            this.testFileSize = testFileSize;
            this.defaultBandwidth = defaultBandwidth;
        }
        /// <summary>Method to add a hidden media element to the DOM to perform the bandwidth test</summary>
        /// <param name="Placeholder">The object to add the test element to (must be on the screen)</param>
        public void TestBandwidth(Panel Placeholder)
        {
            // if the MediaElement does not exist
            if (MeasureVideo == null)
            {
                // create the MediaElement object
                MeasureVideo = new MediaElement();
                // add an event to detect progress
                MeasureVideo.DownloadProgressChanged += new System.Windows.RoutedEventHandler(MeasureVideo_DownloadProgressChanged);
                // add an event to detect failure
                MeasureVideo.MediaFailed += new EventHandler<System.Windows.ExceptionRoutedEventArgs>(MeasureVideo_MediaFailed);
                // make sure the video will play on load
                MeasureVideo.AutoPlay = true;
                // make sure the video is not viewable
                MeasureVideo.Visibility = System.Windows.Visibility.Collapsed;
                // create the timer to stop the test
                Timeout = new DispatcherTimer();
                // set the max time
                Timeout.Interval = maxTime;
                // add an event to timout
                Timeout.Tick += new EventHandler(Timeout_Tick);
                // calculate a random query string to prevent video caching
                string cacheAvoiderQString = "?" + new Random().Next().ToString();
                // add the media element to the page
                Placeholder.Children.Add(MeasureVideo);
                // set the media element source to the test video
                MeasureVideo.Source = new Uri(testVideoUrl + cacheAvoiderQString, UriKind.Absolute);
                // save the start time
                StartTime = DateTime.Now;
                // start the timer
                Timeout.Start();
            }
        }
        /// <summary>Event fired on loading progress to calculate the bandwidth speed</summary>
        /// <param name="sender">The video player</param>
        /// <param name="e">The event args</param>
        void MeasureVideo_DownloadProgressChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // if the player is not null
            if (MeasureVideo != null)
            {
                // if the download is complete
                if (MeasureVideo.DownloadProgress == 1.0)
                {
                    // stop the timer
                    Timeout.Stop();
                    // get the current time
                    DateTime end = DateTime.Now;
                    // measure the time elapsed
                    TimeSpan timeElapsed = end - StartTime;
                    // calculate the bandwith speed
                    // build size × 8 bits × overhead / elapsed milliseconds, rounded to the nearest 100
                    int bandwidth = (int)Math.Round((testFileSize * 8 * overheadFactor) / (100.0 * timeElapsed.TotalMilliseconds)) * 100;
                    // create the data for the success event
                    BWTestEventArgs successArgs = new BWTestEventArgs(BWTestEventArgs.RESULT_TYPE.SUCCESS, bandwidth);
                    // fire the success event
                    OnBWTestFinished(successArgs);
                }
            }
        }
        /// <summary>Method to take action in the case that the bandwidth test failed</summary>
        /// <param name="sender">The video player</param>
        /// <param name="e">The event args</param>
        void MeasureVideo_MediaFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {
            // fire the failed test event passing the default bandwidth
            OnBWTestFailed();
        }
        /// <summary>The method is called if the test passes the max timeout</summary>
        /// <param name="sender">The video player</param>
        /// <param name="e">The event args</param>
        void Timeout_Tick(object sender, EventArgs e)
        {
            // fire the failed test event passing the default bandwidth
            OnBWTestFailed();
        }
        /// <summary>Method to fire the test failed event</summary>
        private void OnBWTestFailed()
        {
            // if the timer is not null
            if (Timeout != null)
            {
                // stop the timer
                Timeout.Stop();
            }
            // create the event
            BWTestEventArgs e = new BWTestEventArgs(BWTestEventArgs.RESULT_TYPE.FAILURE, defaultBandwidth);
            // if the player is not null
            if (MeasureVideo != null)
            {
                // remove the DownloadProgressChanged event
                MeasureVideo.DownloadProgressChanged -= new System.Windows.RoutedEventHandler(MeasureVideo_DownloadProgressChanged);
            }
            // fire the test finished event
            OnBWTestFinished(e);
        }
        /// <summary>Method to fire the TestFinished event</summary>
        /// <param name="e"></param>
        protected virtual void OnBWTestFinished(BWTestEventArgs e)
        {
            // if the player is not null
            if (MeasureVideo != null)
            {
                // remove the MediaFailed event, so a later failure does not finish the test again
                MeasureVideo.MediaFailed -= new EventHandler<System.Windows.ExceptionRoutedEventArgs>(MeasureVideo_MediaFailed);
                // take the media element off the page, which closes it
                ((Panel)MeasureVideo.Parent).Children.Remove(MeasureVideo);
            }
            // set the MeasureVideo to null
            MeasureVideo = null;
            // if the event exists
            if (BWTestFinished != null)
            {
                // fire the event
                BWTestFinished(this, e);
            }
        }

        /// <summary>Event args that contain the result of the bandwidth test</summary>
        public class BWTestEventArgs : EventArgs
        {
            /// <summary>Enum describing the result of the test</summary>
            public enum RESULT_TYPE { SUCCESS, FAILURE };

            /// <summary>The result of the bandwidth test</summary>
            public RESULT_TYPE Result { get; set; }
            /// <summary>The calculated bandwidth</summary>
            public int Bandwidth { get; set; }

            /// <summary>Constructor</summary>
            /// <param name="result">The result of the bandwidth test</param>
            /// <param name="bandwidth">The calculated bandwidth</param>
            public BWTestEventArgs(RESULT_TYPE result, int bandwidth)
            {
                Result = result;
                Bandwidth = bandwidth;
            }
        }
    }
}
