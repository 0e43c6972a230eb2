/*
 * Drives ReportingSilverlightApp2 end to end, and each test starts its own Player. Buttons are
 * clicked by their captions through Host, and element and Application state is read inside
 * Host.Ui. Reports are awaited by event name and message at the Collector and Logger hosts. Tests
 * that break the collector set a flag on the shared Backend.Server state and restore it in
 * finally. The last test is timed: it counts the periodic posts over a fixed window after a stop
 * and a play.
 */
using System;
using System.Linq;
using Microsoft.Web.Media.SmoothStreaming;
using TestSupport;
using Xunit;

namespace Statistics.Tests
{
    public class ReportingSilverlightApp2Tests
    {
        const string Collector = "collector.example:23500";
        const string Logger = "reports.example";

        /// <summary>
        /// Looks the element up by the name SmoothPlayer on every call and reads CurrentState
        /// inside Host.Ui, so each check sees the live state.
        /// </summary>
        static SmoothStreamingMediaElementState State(Player player)
        {
            return player.Host.Ui(() => player.Host.Find<SmoothStreamingMediaElement>("SmoothPlayer").CurrentState);
        }

        [Fact]
        public void ButtonsDriveThePlayerAndFullScreen()
        {
            var player = Player.Start(typeof(ReportingSilverlightApp2.App));
            // Playback starts without a click, so waiting for Playing first gives the later clicks
            // a known starting state.
            Assert.True(player.Host.WaitFor(() => State(player) == SmoothStreamingMediaElementState.Playing));

            player.Host.Click("Pause");
            Assert.Equal(SmoothStreamingMediaElementState.Paused, State(player));
            player.Host.Click("Play");
            Assert.Equal(SmoothStreamingMediaElementState.Playing, State(player));
            player.Host.Click("Stop");
            Assert.Equal(SmoothStreamingMediaElementState.Stopped, State(player));
            player.Host.Click("Full Screen");
            // Full Screen toggles: the first click sets IsFullScreen and the second clears it.
            Assert.True(player.Host.Ui(() => System.Windows.Application.Current.Host.Content.IsFullScreen));
            player.Host.Click("Full Screen");
            Assert.False(player.Host.Ui(() => System.Windows.Application.Current.Host.Content.IsFullScreen));
        }

        [Fact]
        public void ReportsEachEventToBothCollectorsAndShowsTheReply()
        {
            var player = Player.Start(typeof(ReportingSilverlightApp2.App));

            var done = player.WaitForPost(Collector, Logger, "InitialInformation", "DONE");
            Assert.Equal("Playing", done["playState"]);
            // The available bitrates arrive as one string, joined by " - " in ascending order.
            Assert.Equal("300000 - 600000 - 1500000 - 3000000", done["avaliableVideoBitrates"]);
            var up = player.WaitForPost(Collector, Logger, "DownloadBitrateChanged", "UP");
            // The UP report carries 3000000, the highest of the four listed rates.
            Assert.Equal("3000000", up["videoDownloadBitrate"]);

            player.Host.Click("Pause");
            player.WaitForPost(Collector, Logger, "PlayStateChanged", "Paused");
            player.Host.Click("Full Screen");
            player.WaitForPost(Collector, Logger, "FullScreenChanged", "True");
            // Besides posting, the app shows the reply in Info, and that text includes this
            // player's ClientId.
            Assert.True(player.Host.WaitFor(() => player.Info.StartsWith("Received FullScreenChanged True from " + player.ClientId)));
            player.Host.Click("Full Screen");
            player.WaitForPost(Collector, Logger, "FullScreenChanged", "False");
        }

        [Fact]
        public void AnErrorReplyIsShownAndReportingGoesOnAfterItAndAfterAStop()
        {
            var player = Player.Start(typeof(ReportingSilverlightApp2.App));
            player.WaitForPost(Collector, Logger, "InitialInformation", "DONE");

            // Backend.Server is one instance for all tests, so the flag is cleared in finally,
            // even when the wait fails, to keep it out of later tests.
            Backend.Server.State.CollectorDown = true;
            try
            {
                player.Host.Click("Pause");
                // With the collector down, Info shows this exact error text instead of a reply.
                Assert.True(player.Host.WaitFor(() => player.Info == "Error occured, restarting webclient"));
            }
            finally
            {
                Backend.Server.State.CollectorDown = false;
            }
            player.Host.Click("Stop");
            player.WaitForPost(Collector, Logger, "PlayStateChanged", "Stopped");
            player.Host.Wait(500);
            // Full screen is switched on while stopped and no post is awaited for it. The later
            // Play and the switch back must both still be reported, the second one as False.
            player.Host.Click("Full Screen");
            player.Host.Wait(1000);
            player.Host.Click("Play");
            player.WaitForPost(Collector, Logger, "PlayStateChanged", "Playing");
            player.Host.Click("Full Screen");
            player.WaitForPost(Collector, Logger, "FullScreenChanged", "False");
        }

        [Fact]
        public void APlayRightAfterAStopKeepsTheReportingGoing()
        {
            var player = Player.Start(typeof(ReportingSilverlightApp2.App));
            player.WaitForPost(Collector, Logger, "InitialInformation", "DONE");

            player.Host.Click("Stop");
            // Play follows Stop with no wait between them, and both posts are awaited afterwards
            // in that order.
            player.Host.Click("Play");
            player.WaitForPost(Collector, Logger, "PlayStateChanged", "Stopped");
            player.WaitForPost(Collector, Logger, "PlayStateChanged", "Playing");
            player.Host.Wait(500);
            player.Host.Click("Full Screen");
            player.WaitForPost(Collector, Logger, "FullScreenChanged", "True");
        }

        [Fact]
        public void AFailedAddressLookupIsAskedAgainAndTheStartIsReported()
        {
            var player = Player.StartWhileTheLookupFails(typeof(ReportingSilverlightApp2.App), Logger);

            var done = player.WaitForPost(Collector, Logger, "InitialInformation", "DONE");
            // The lookup failed at start, yet the DONE report still carries the address and the
            // AS, so the lookup was asked again.
            Assert.Equal("127.0.0.1", done["myIp"]);
            Assert.Equal("AS64500 ExampleNet", done["ispAS"]);
        }

        [Fact]
        public void SendsOneAliveAMinuteWhilePlayingAlsoAfterAStopAndAPlay()
        {
            var player = Player.Start(typeof(ReportingSilverlightApp2.App));
            player.WaitForPost(Collector, Logger, "InitialInformation", "DONE");
            // a play within the minute after a stop restarts the reporting while the last periodic thread sleeps
            player.Host.Click("Stop");
            player.WaitForPost(Collector, Logger, "PlayStateChanged", "Stopped");
            player.Host.Wait(500);
            player.Host.Click("Play");
            player.WaitForPost(Collector, Logger, "PlayStateChanged", "Playing");
            var restarted = DateTime.UtcNow;

            // Waits up to 75000 ms for the first ALIVE after the restart, which is longer than the
            // one-minute period.
            var alive = player.WaitForPost(Collector, Logger, "PeriodicNotification", "ALIVE", 75000);
            Assert.Equal("Playing", alive["playState"]);
            // Pads the wait out to 65 s after the restart. If ALIVE came at 61000 ms, this waits
            // 4000 ms more, and Math.Max gives 0 if 65 s have already passed.
            player.Host.Wait(Math.Max(0, 65000 - (int)(DateTime.UtcNow - restarted).TotalMilliseconds));
            // Exactly one PeriodicNotification among the collector posts shows that the reporting
            // left over from before the stop sent no second one.
            Assert.Single(player.Posts(Collector, "/receiveParams2.php"), f => f["event"] == "PeriodicNotification");
        }
    }
}
