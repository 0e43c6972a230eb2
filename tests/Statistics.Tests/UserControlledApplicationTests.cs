/*
 * Covers UserControlledApplication: its buttons, the events it posts to the Collector and Logger
 * hosts, and how a bitrate cap taken from the collector's reply limits the tracks it plays. Fault
 * and cap cases set a flag or value on the shared Backend.Server state and reset it in finally.
 * Here the element is fetched once, and some waits read its state directly rather than through
 * Host.Ui.
 */
using System.Linq;
using Microsoft.Web.Media.SmoothStreaming;
using TestSupport;
using Xunit;

namespace Statistics.Tests
{
    public class UserControlledApplicationTests
    {
        const string Collector = "rate-control.example:23500";
        const string Logger = "stats-logging.example";

        static SmoothStreamingMediaElement Element(Player player)
        {
            return player.Host.Find<SmoothStreamingMediaElement>("SmoothPlayer");
        }

        [Fact]
        public void ButtonsDriveThePlayer()
        {
            var player = Player.Start(typeof(UserControlledApplication.App));
            var element = Element(player);
            Assert.True(player.Host.WaitFor(() => element.CurrentState == SmoothStreamingMediaElementState.Playing));

            player.Host.Click("Pause");
            Assert.Equal(SmoothStreamingMediaElementState.Paused, player.Host.Ui(() => element.CurrentState));
            player.Host.Click("Stop");
            Assert.Equal(SmoothStreamingMediaElementState.Stopped, player.Host.Ui(() => element.CurrentState));
            player.Host.Click("Play");
            Assert.Equal(SmoothStreamingMediaElementState.Playing, player.Host.Ui(() => element.CurrentState));
        }

        [Fact]
        public void ReportsEventsToBothCollectors()
        {
            var player = Player.Start(typeof(UserControlledApplication.App));

            var done = player.WaitForPost(Collector, Logger, "InitialInformation", "DONE");
            Assert.Equal("AS64500 ExampleNet", done["ispAS"]);
            player.WaitForPost(Collector, Logger, "DownloadBitrateChanged", "UP");
            player.Host.Click("Pause");
            player.WaitForPost(Collector, Logger, "PlayStateChanged", "Paused");
            // After the pause, Info must settle on exactly "0".
            Assert.True(player.Host.WaitFor(() => player.Info == "0"));
        }

        [Fact]
        public void AFailedAddressLookupIsAskedAgainAndAnErrorReplyLeavesTheReportingGoing()
        {
            var player = Player.StartWhileTheLookupFails(typeof(UserControlledApplication.App), Logger);
            var done = player.WaitForPost(Collector, Logger, "InitialInformation", "DONE");
            Assert.Equal("127.0.0.1", done["myIp"]);

            // the collector's error reply has no cap to read
            Backend.Server.State.CollectorDown = true;
            try
            {
                player.Host.Click("Pause");
                // With no usable reply to wait on, the logger's Paused post is the sign that the
                // report went out.
                Assert.True(player.Host.WaitFor(() => player.Posts(Logger, "/logger/logScript.php").Any(f => f["eventMessage"] == "Paused")));
            }
            finally
            {
                Backend.Server.State.CollectorDown = false;
            }
            // After the reset, a Play must again be reported at both hosts.
            player.Host.Click("Play");
            player.WaitForPost(Collector, Logger, "PlayStateChanged", "Playing");
        }

        [Fact]
        public void ASizeChangeWithoutFullScreenIsNotReportedButFullScreenIs()
        {
            var player = Player.Start(typeof(UserControlledApplication.App));
            player.WaitForPost(Collector, Logger, "InitialInformation", "DONE");

            // Only Width changes here, not full screen. The size change must post nothing, so the
            // Single check below finds only the one False from leaving full screen.
            player.Host.Ui(() => Element(player).Width = 320);
            player.Host.Click("Full Screen");
            player.WaitForPost(Collector, Logger, "FullScreenChanged", "True");
            player.Host.Click("Full Screen");
            player.WaitForPost(Collector, Logger, "FullScreenChanged", "False");
            Assert.Single(player.Posts(Collector, "/receiveParams2.php"), f => f["event"] == "FullScreenChanged" && f["eventMessage"] == "False");
        }

        [Fact]
        public void TheCollectorsCapStopsHigherTracksBeingPicked()
        {
            var player = Player.Start(typeof(UserControlledApplication.App));
            var element = Element(player);
            player.WaitForPost(Collector, Logger, "DownloadBitrateChanged", "UP");
            // Before any cap, the 3000000 track is playing. Bitrate is a ulong, hence the UL
            // suffix.
            Assert.Equal(3000000UL, player.Host.Ui(() => element.VideoPlaybackTrack.Bitrate));

            // A 600000 cap is read from the collector's reply, and the pause sends a report that
            // gets such a reply.
            Backend.Server.State.MaxBitrate = 600000;
            try
            {
                player.Host.Click("Pause");
                Assert.True(player.Host.WaitFor(() => element.VideoPlaybackTrack.Bitrate == 600000UL));
                // The drop from 3000000 to 600000 is reported as DOWN.
                player.WaitForPost(Collector, Logger, "DownloadBitrateChanged", "DOWN");
                player.Host.Click("Play");
                // After 2500 ms of playback the track is still 600000, so the cap also holds for
                // tracks picked later.
                player.Host.Wait(2500);
                Assert.Equal(600000UL, player.Host.Ui(() => element.VideoPlaybackTrack.Bitrate));
            }
            finally
            {
                // Reset in finally so the shared server does not cap later tests.
                Backend.Server.State.MaxBitrate = 0;
            }
        }
    }
}
