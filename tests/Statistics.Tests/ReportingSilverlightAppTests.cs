/*
 * Checks the first reporting app against its own two hosts. One Player start runs the init,
 * bitrate, pause and full-screen reports, and a second start shows a failed address lookup being
 * retried.
 */
using Xunit;

namespace Statistics.Tests
{
    public class ReportingSilverlightAppTests
    {
        [Fact]
        public void ReportsInitBitrateStateAndFullScreenToBothCollectors()
        {
            var player = Player.Start(typeof(ReportingSilverlightApp.App));

            var done = player.WaitForPost("click.telemetry.example", "cap.telemetry.example", "InitialInformation", "DONE");
            Assert.Equal("127.0.0.1", done["myIp"]);
            Assert.Equal("AS64500 ExampleNet", done["ispAS"]);
            Assert.Equal("300000 - 600000 - 1500000 - 3000000", done["avaliableVideoBitrates"]);
            // The media source is reported as host:port, here port 80.
            Assert.Equal("media.example:80", done["sourceIpAndPort"]);
            player.WaitForPost("click.telemetry.example", "cap.telemetry.example", "DownloadBitrateChanged", "UP");

            player.Host.Click("Pause");
            player.WaitForPost("click.telemetry.example", "cap.telemetry.example", "PlayStateChanged", "Paused");
            player.Host.Click("Full Screen");
            var fullScreen = player.WaitForPost("click.telemetry.example", "cap.telemetry.example", "FullScreenChanged", "True");
            Assert.Equal("True", fullScreen["fullScreen"]);
            // The reply text is matched only by its prefix, with no ClientId in it.
            Assert.True(player.Host.WaitFor(() => player.Info.StartsWith("Received FullScreenChanged True")));
            // The second click returns to windowed mode, and its report is not awaited.
            player.Host.Click("Full Screen");
        }

        [Fact]
        public void AFailedAddressLookupIsAskedAgainAndTheStartIsReported()
        {
            var player = Player.StartWhileTheLookupFails(typeof(ReportingSilverlightApp.App), "cap.telemetry.example");

            var done = player.WaitForPost("click.telemetry.example", "cap.telemetry.example", "InitialInformation", "DONE");
            Assert.Equal("127.0.0.1", done["myIp"]);
            Assert.Equal("AS64500 ExampleNet", done["ispAS"]);
        }
    }
}
