using System;
using System.Linq;
using Obnoria.Data.oldAndBad;
using TestSupport;
using Xunit;
using PlaybackState = Microsoft.SilverlightMediaFramework.Player.PlaybackState;

namespace SELDENOR.Tests
{
    /// <summary>A5–A11 through the program: the player's jobs as the SELDENOR player joins them.</summary>
    public class PlayerJobTests
    {
        static Program Playing(string assetId)
        {
            var program = Program.Start("assetId=" + assetId, "autoPlay=true");
            Assert.True(program.Host.WaitFor(() => program.State == PlaybackState.Playing), program.Host.Screen());
            return program;
        }

        [Fact]
        public void ADrmStreamIsRefusedAndTheFailureShows()
        {
            var program = Program.Start("assetId=1007", "autoPlay=true");

            Assert.True(program.WaitForCall("PlaybackFailed"), program.Calls);
            Assert.NotNull(program.Text("MessageTextBlock"));
            Assert.Contains(Backend.Server.Records, r => r.Path == "/PlayReady/rightsmanager.asmx" && r.Headers["progId"] == "1007");
        }

        [Fact]
        public void TransportGoToLiveAndFullScreen()
        {
            var program = Playing("1005");
            program.Host.Ui(() => program.Player.GoToLiveWhenPlay = true);

            program.Host.Click("PlayPauseButton");
            Assert.Equal(PlaybackState.Paused, program.State);
            program.Host.Click("PlayPauseButton");
            Assert.Equal(PlaybackState.Playing, program.State);
            // the live programme starts from the first of its 30 s sent; play goes on at its edge
            Assert.True(program.Host.Ui(() => program.Media.RelativePosition) >= TimeSpan.FromSeconds(30), program.Host.Screen());
            program.Host.Click("SkipBackButton");
            program.Host.Click("GoToLiveButton");
            Assert.True(program.Host.Ui(() => program.Media.RelativePosition) >= TimeSpan.FromSeconds(30), program.Host.Screen());
            program.Host.Click("FullscreenButton");
            Assert.True(program.WaitForCall("FullscreenChanged(true)"), program.Calls);
            program.Host.Click("FullscreenButton");
            Assert.True(program.WaitForCall("FullscreenChanged(false)"), program.Calls);
            Assert.Equal("callbackObj.FullscreenChanged(false)", program.Host.Page.Calls.Last(c => c.Contains("FullscreenChanged")));
        }

        [Fact]
        public void AFailingStreamFallsBackAndMarkersSeek()
        {
            var program = Playing("1010");
            Assert.EndsWith("testcard.ism/Manifest", program.Source);

            program.Script("Play", 1008);
            Assert.True(program.Host.WaitFor(() => program.Host.Find("Slutt") != null), program.Host.Screen());
            program.Host.Click("Slutt");
            Assert.True(program.Host.Ui(() => program.Media.RelativePosition) >= TimeSpan.FromSeconds(4), program.Host.Screen());
        }

        [Fact]
        public void ThePosterStartScreenStartsThePlayback()
        {
            var program = Program.Start("assetId=1001", "autoPlay=false");

            Assert.True(program.Host.WaitFor(() => program.Text("AssetTitleTextBlock") == "Dagsnytt"), program.Host.Screen());
            var picture = program.Host.Ui(() => program.Host.Find<System.Windows.Controls.Image>("AssetImage").Source as System.Windows.Media.Imaging.BitmapImage);
            Assert.Equal("http://media.example/images/assets/1001.jpg", picture.UriSource.OriginalString);
            program.Host.Click("StartButton");
            Assert.True(program.Host.WaitFor(() => program.State == PlaybackState.Playing), program.Host.Screen());
        }

        [Fact]
        public void TheHiddenKeysOpenTheBackstageForm()
        {
            var program = Playing("1001");

            program.Host.Key("ctrl+alt+I");
            program.Host.Type("AssetIdTextBox", "1008");
            program.Host.Click("SubmitButton");
            Assert.True(program.Host.WaitFor(() => program.Source.Contains("short.ism")), program.Host.Screen());
        }

        [Fact]
        public void ASessionEndedElsewhereStopsThePlaybackWithItsMessage()
        {
            // signed out first: a user an earlier test left signed in would let the wait below pass before
            // this login reaches the server, and that login would then start a new session after the kick
            Backend.Server.State.Logout();
            var program = Playing("1001");
            program.Script("Login", "kari", "nordmann2", false);
            Assert.True(program.Host.WaitFor(() => Backend.Server.State.SignedIn != null));

            Backend.Server.State.EndSessionElsewhere();
            Assert.True(program.Host.WaitFor(() => program.Text("MessageTextBlock") == "Du er nå logget ut."), program.Host.Screen());
            Assert.Equal("", program.Source);
            Backend.Server.State.Logout();
        }
    }
}
