using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls;
using Obnoria.Data.oldAndBad;
using Obnoria.Model;
using TestSupport;
using Xunit;
using PlaybackState = Microsoft.SilverlightMediaFramework.Player.PlaybackState;

namespace Obnoria.Player.Tests
{
    /// <summary>A5–A8, A10, A11, A14: transport, poster, markers, quality, hidden keys, session kick, logs.</summary>
    public class ControlTests
    {
        static Player Playing(params string[] initParams)
        {
            var player = Player.Start(initParams);
            Assert.True(player.Host.WaitFor(() => player.State == PlaybackState.Playing), player.Screen);
            return player;
        }

        [Fact]
        public void PauseStopMuteVolumeAndPositionReachTheMedia()
        {
            var player = Playing("assetId=1001", "autoPlay=true");

            player.Script("Pause");
            Assert.True(player.Host.WaitFor(() => player.Control.IsPaused), player.Screen);
            Assert.Equal(PlaybackState.Paused, player.State);
            player.Host.Ui(() => { player.Control.IsMuted = true; player.Control.Volume = 0.3; player.Control.PositionSeconds = 30; });
            Assert.True(player.Host.Ui(() => player.Media.IsMuted));
            Assert.Equal(0.3, player.Host.Ui(() => player.Media.Volume));
            Assert.Equal(TimeSpan.FromSeconds(30), player.Host.Ui(() => player.Media.RelativePosition));
            player.Host.Ui(() => player.Control.IsPaused = false);
            Assert.Equal(PlaybackState.Playing, player.State);
            player.Script("Stop");
            Assert.True(player.Host.WaitFor(() => !player.Control.IsPlaying && player.Media.SmoothStreamingSource == null), player.Screen);
        }

        [Fact]
        public void TheConsoleButtonsAndFullScreen()
        {
            var player = Playing("assetId=1001", "autoPlay=true");

            player.Host.Click("PlayPauseButton");
            Assert.Equal(PlaybackState.Paused, player.State);
            player.Host.Click("SkipForwardButton");
            Assert.Equal(TimeSpan.FromSeconds(10), player.Host.Ui(() => player.Media.RelativePosition));
            player.Host.Click("FullscreenButton");
            Assert.True(player.WaitForCall("FullscreenChanged(true)"), string.Join("\n", player.Host.Page.Calls));
            player.Host.Click("FullscreenButton");
            Assert.True(player.WaitForCall("FullscreenChanged(false)"));
        }

        [Fact]
        public void ThePosterShowsTheStartScreenThenTheEndScreenWithSuggestions()
        {
            var player = Player.Start("assetId=1008", "autoPlay=false");
            Assert.True(player.Host.WaitFor(() => player.Text("AssetTitleTextBlock") == "Kortfilm"), player.Screen);
            Assert.True(player.IsShown("StartButton"));
            player.Host.Ui(() => player.Control.EndSuggestions = 2);

            player.Host.Click("StartButton");
            Assert.True(player.WaitForCall("PlaybackStarted"), player.Screen);
            Assert.False(player.IsShown("AssetTitleTextBlock"));
            Assert.True(player.WaitForCall("PlaybackCompleted", 20000), player.Screen);
            Assert.True(player.Host.WaitFor(() => player.Host.Find("Norsk film") != null && player.IsShown("Norsk film")), player.Screen);
            Assert.True(player.IsShown("Premiere"));
        }

        [Fact]
        public void ItemMarkersAreShownAndAClickSeeksToTheItem()
        {
            var player = Playing("assetId=1008", "autoPlay=true");

            Assert.True(player.Host.WaitFor(() => player.Host.Find("Slutt") != null), player.Screen);
            Assert.NotNull(player.Host.Find("Start"));
            player.Host.Click("Slutt");
            Assert.True(player.Host.Ui(() => player.Media.RelativePosition) >= TimeSpan.FromSeconds(4), player.Screen);
        }

        [Fact]
        public void WithoutAStoredBandwidthTheTestRunsThenAnotherQualityKeepsThePosition()
        {
            var player = Player.Start();
            player.Loaded();
            player.Host.Key("ctrl+alt+R");
            Assert.Empty(player.Host.Ui(() => IsolatedStorageSettings.SiteSettings.Keys.Cast<string>().Where(k => k.StartsWith("Obnoria.Player."))));
            player.Host.Ui(() => player.Control.AutoPlay = true);

            player.Script("Play", 1009);
            Assert.True(player.Host.WaitFor(() => player.State == PlaybackState.Playing), player.Screen);
            Assert.Contains(Backend.Server.Records, r => r.Path.StartsWith("/webtv/obnoria/sl/bwtest/"));
            Assert.Contains(player.Host.Ui(() => IsolatedStorageSettings.SiteSettings.Keys.Cast<string>()), k => k.StartsWith("Obnoria.Player."));
            var first = player.Host.Ui(() => player.Media.Source.OriginalString);
            Assert.Equal(3, player.Host.Ui(() => player.Host.Find<ListBox>("BitrateList").Items.Count + ((System.Collections.IList)player.Host.Find<ListBox>("BitrateList").ItemsSource).Count));

            player.Host.Ui(() => player.Control.PositionSeconds = 20);
            player.Host.Select("BitrateList", "2");
            Assert.True(player.Host.WaitFor(() => player.Media.Source.OriginalString != first && player.State == PlaybackState.Playing), player.Screen);
            Assert.True(player.Host.Ui(() => player.Media.RelativePosition) >= TimeSpan.FromSeconds(20), player.Screen);
        }

        [Fact]
        public void AStreamThatFailsFallsBackToTheNext()
        {
            var player = Playing("assetId=1010", "autoPlay=true");

            Assert.Equal("http://media.example/vod/testcard.ism/Manifest", player.Host.Ui(() => player.Media.SmoothStreamingSource.OriginalString));
            Assert.Contains(Backend.Server.Records, r => r.Path == "/vod/missing.ism/Manifest");
        }

        [Fact]
        public void TheBackstageFormPlaysAnotherAsset()
        {
            var player = Playing("assetId=1001", "autoPlay=true");

            player.Host.Key("ctrl+alt+I");
            Assert.True(player.IsShown("Backstage"), player.Screen);
            Assert.Equal("1001", player.Host.Ui(() => player.Host.Find<TextBox>("AssetIdTextBox").Text));
            player.Host.Type("AssetIdTextBox", "1008");
            player.Host.Click("SubmitButton");
            Assert.False(player.IsShown("Backstage"));
            Assert.True(player.Host.WaitFor(() => player.Media.SmoothStreamingSource != null && player.Media.SmoothStreamingSource.OriginalString.Contains("short")), player.Screen);
        }

        [Fact]
        public void ASessionEndedElsewhereStopsPlaybackWithItsMessage()
        {
            var signedIn = false;
            var player = Playing("assetId=1001", "autoPlay=true");
            player.Host.Ui(() =>
            {
                var login = new WebtvLoginService();
                login.OnLoginCompleted += (s, e) => signedIn = e.Result.Success;
                login.Login("ola", "nordmann1", false);
            });
            Assert.True(player.Host.WaitFor(() => signedIn));

            Backend.Server.State.EndSessionElsewhere();
            Assert.True(player.Host.WaitFor(() => player.Text("MessageTextBlock") == "Du er nå logget ut."), player.Screen);
            Assert.Null(player.Host.Ui(() => player.Media.SmoothStreamingSource));
            Backend.Server.State.Logout();
        }

        [Fact]
        public void EntryStartIsLoggedToTheSiteAndToThePageConsole()
        {
            var player = Playing("assetId=1008", "autoPlay=true");

            Assert.True(player.Host.WaitFor(() => Backend.Server.Records.Any(r => r.Path == "/webtv/obnoria/sl/log.do" && r.Query == "?progId=1008")));
            Assert.True(player.WaitForCall("Debug(\"PlaybackEntryStarted\")"), string.Join("\n", player.Host.Page.Calls));
        }
    }
}
