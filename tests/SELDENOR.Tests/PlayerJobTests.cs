/*
 * End-to-end tests play assets from the test backend through the whole player and check how its
 * jobs combine: DRM refusal, transport and full screen, bandwidth capping and testing, stream
 * fallback and markers, poster and end screens, hidden keys and a session ended elsewhere. Each
 * test starts its own Program with query parameters such as assetId and autoPlay, then waits on
 * playback state, shown text, the script calls the player makes to the page, or the requests the
 * backend recorded. Two tests touch shared state, the stored bandwidth in isolated storage and the
 * server's signed-in user, and clear it again before they end.
 */
using System;
using System.IO.IsolatedStorage;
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
        /// <summary>
        /// Starts the asset with autoPlay and returns once it plays, failing with a screen dump if
        /// it never does.
        /// </summary>
        static Program Playing(string assetId)
        {
            var program = Program.Start("assetId=" + assetId, "autoPlay=true");
            Assert.True(program.Host.WaitFor(() => program.State == PlaybackState.Playing), program.Host.Screen());
            return program;
        }

        [Fact]
        public void ADrmStreamIsRefusedAndTheFailureShows()
        {
            // Asset 1007 is a DRM stream: the licence request carries the programme id in a progId
            // header, and the player reports PlaybackFailed to the page.
            var program = Program.Start("assetId=1007", "autoPlay=true");

            Assert.True(program.WaitForCall("PlaybackFailed"), program.Calls);
            Assert.NotNull(program.Text("MessageTextBlock"));
            Assert.Contains(Backend.Server.Records, r => r.Path == "/PlayReady/rightsmanager.asmx" && r.Headers["progId"] == "1007");
        }

        [Fact]
        public void ADrmStreamWhoseLicenceServerGivesAnHttpErrorFailsToo()
        {
            // videoUrl and licensingUrl override the stream and licence server, so an HTTP error
            // from that server must also end in PlaybackFailed.
            var program = Program.Start("videoUrl=http://media.example/vod/protected.ism/Manifest", "licensingUrl=http://drm.example/no-licence-here",
                "assetId=1007", "autoPlay=true");

            Assert.True(program.WaitForCall("PlaybackFailed"), program.Calls);
            Assert.Contains(Backend.Server.Records, r => r.Path == "/no-licence-here" && r.Headers["progId"] == "1007");
        }

        [Fact]
        public void TransportGoToLiveAndFullScreen()
        {
            var program = Playing("1011");
            // GoToLiveWhenPlay makes resuming jump to the live edge, which the position check
            // after the second PlayPause relies on.
            program.Host.Ui(() => program.Player.GoToLiveWhenPlay = true);

            program.Host.Click("PlayPauseButton");
            Assert.Equal(PlaybackState.Paused, program.State);
            // Skipping forward while paused moves the position to at least 10 s.
            program.Host.Click("SkipForwardButton");
            Assert.True(program.Host.Ui(() => program.Media.RelativePosition) >= TimeSpan.FromSeconds(10), program.Host.Screen());
            program.Host.Click("PlayPauseButton");
            Assert.Equal(PlaybackState.Playing, program.State);
            // the live programme starts from the first of its 30 s sent; play goes on at its edge
            Assert.True(program.Host.Ui(() => program.Media.RelativePosition) >= TimeSpan.FromSeconds(30), program.Host.Screen());
            program.Host.Click("SkipBackButton");
            // After a skip back, GoToLive brings the position back to the edge at 30 s or later.
            program.Host.Click("GoToLiveButton");
            Assert.True(program.Host.Ui(() => program.Media.RelativePosition) >= TimeSpan.FromSeconds(30), program.Host.Screen());
            program.Host.Click("FullscreenButton");
            Assert.True(program.WaitForCall("FullscreenChanged(true)"), program.Calls);
            program.Host.Click("FullscreenButton");
            Assert.True(program.WaitForCall("FullscreenChanged(false)"), program.Calls);
            // The last full-screen call the page received is the one leaving full screen.
            Assert.Equal("callbackObj.FullscreenChanged(false)", program.Host.Page.Calls.Last(c => c.Contains("FullscreenChanged")));
            program.Script("Stop");
            Assert.True(program.Host.WaitFor(() => program.Source == ""), program.Host.Screen());
        }

        [Fact]
        public void TheQualityIsCappedShownAndRetested()
        {
            // maximumBandwidth=700 caps the stream; the shown value is in kilobits and the track
            // bitrate in bits, so 600000 shows as 600.
            var program = Program.Start("assetId=1001", "autoPlay=true", "maximumBandwidth=700");

            // the smooth stream starts low and climbs to its best track under the cap, which the quality element shows
            Assert.True(program.Host.WaitFor(() => program.Text("TxtBitrateValue") == "300"), program.Host.Screen());
            Assert.True(program.Host.WaitFor(() => program.Media.VideoPlaybackTrack.Bitrate == 600000 && program.Text("TxtBitrateValue") == "600"), program.Host.Screen());
            // The number of bandwidth test downloads so far is the baseline that a remeasure must
            // exceed.
            var tests = Backend.Server.RecordsFor("/webtv/obnoria/sl/bwtest/400000.wmv").Count;
            program.Host.Click("BtnRemeasure");
            program.Host.Click("BtnConfirmRemeasure");
            Assert.True(program.Host.WaitFor(() => Backend.Server.RecordsFor("/webtv/obnoria/sl/bwtest/400000.wmv").Count > tests && program.State == PlaybackState.Playing), program.Host.Screen());
        }

        [Fact]
        public void AFailingStreamFallsBackAndMarkersSeek()
        {
            var program = Playing("1010");
            // Asset 1010's stream fails and the player falls back to the test card manifest.
            Assert.EndsWith("testcard.ism/Manifest", program.Source);

            program.Script("Play", 1008);
            // Asset 1008 has a marker named Slutt that seeks to 4 s or later, and playing 1001
            // removes it again.
            Assert.True(program.Host.WaitFor(() => program.Host.Find("Slutt") != null), program.Host.Screen());
            program.Host.Click("Slutt");
            Assert.True(program.Host.Ui(() => program.Media.RelativePosition) >= TimeSpan.FromSeconds(4), program.Host.Screen());
            program.Script("Play", 1001);
            Assert.True(program.Host.WaitFor(() => program.Source.Contains("testcard.ism") && program.Host.Find("Slutt") == null), program.Host.Screen());
        }

        [Fact]
        public void WithoutAStoredBandwidthTheTestRunsAnotherQualityKeepsThePositionAndCtrlAltRForgetsIt()
        {
            // Bandwidth counts as stored when any isolated storage site setting key starts with
            // Obnoria.Player.
            Func<Program, bool> stored = p => p.Host.Ui(() => IsolatedStorageSettings.SiteSettings.Keys.Cast<string>().Any(k => k.StartsWith("Obnoria.Player.")));
            var program = Program.Start();
            Assert.True(program.WaitForCall("PlayerLoaded"), program.Calls);
            Assert.True(program.Host.WaitFor(() => Obnoria.Model.Settings.Global != null));
            // ctrl+alt+R clears any stored bandwidth first, so playing 1009 must run the bandwidth
            // test and store its result.
            program.Host.Key("ctrl+alt+R");

            program.Script("Play", 1009);
            Assert.True(program.Host.WaitFor(() => program.State == PlaybackState.Playing), program.Host.Screen());
            Assert.Contains(Backend.Server.Records, r => r.Path.StartsWith("/webtv/obnoria/sl/bwtest/"));
            Assert.True(stored(program));
            var first = program.Source;
            // The position is set to 20 s before switching quality, so the new source can be
            // checked to resume there.
            program.Host.Ui(() => program.Player.PositionSeconds = 20); // as page script sets it
            program.Host.Select("BitrateList", "2");
            Assert.True(program.Host.WaitFor(() => program.Source != first && program.State == PlaybackState.Playing), program.Host.Screen());
            Assert.True(program.Host.Ui(() => program.Media.RelativePosition) >= TimeSpan.FromSeconds(20), program.Host.Screen());

            // The same keys forget the stored result again, so no stored bandwidth reaches later
            // tests.
            program.Host.Key("ctrl+alt+R");
            Assert.False(stored(program));
        }

        [Fact]
        public void ThePosterStartScreenStartsThePlaybackAndTheEndScreenFollows()
        {
            // With autoPlay off, asset 1008 shows a poster with its title and image, StartButton
            // plays it, and after PlaybackCompleted the same start screen returns.
            var program = Program.Start("assetId=1008", "autoPlay=false");

            Assert.True(program.Host.WaitFor(() => program.Text("AssetTitleTextBlock") == "Kortfilm"), program.Host.Screen());
            var picture = program.Host.Ui(() => program.Host.Find<System.Windows.Controls.Image>("AssetImage").Source as System.Windows.Media.Imaging.BitmapImage);
            Assert.Equal("http://media.example/images/assets/1008.jpg", picture.UriSource.OriginalString);
            program.Host.Click("StartButton");
            Assert.True(program.Host.WaitFor(() => program.State == PlaybackState.Playing && !program.Shows("StartButton")), program.Host.Screen());
            // The 20000 wait allows the whole short asset to play through.
            Assert.True(program.WaitForCall("PlaybackCompleted", 20000), program.Calls);
            Assert.True(program.Host.WaitFor(() => program.Shows("StartButton") && program.Text("AssetTitleTextBlock") == "Kortfilm"), program.Host.Screen());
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

            // Ending the session on the server stops playback, clears the source and shows the
            // signed-out message; the final Logout keeps this user from reaching later tests.
            Backend.Server.State.EndSessionElsewhere();
            Assert.True(program.Host.WaitFor(() => program.Text("MessageTextBlock") == "Du er nå logget ut."), program.Host.Screen());
            Assert.Equal("", program.Source);
            Backend.Server.State.Logout();
        }
    }
}
