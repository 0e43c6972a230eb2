using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.SilverlightMediaFramework.Player;
using Obnoria.CommonResources.Resources;
using Obnoria.Model;
using TestSupport;
using Xunit;

namespace Obnoria.Player.Tests
{
    /// <summary>A1–A4, A15: settings, playing an asset or a URL, each playback status, DRM, the start-up parameters.</summary>
    public class PlaybackTests
    {
        [Fact]
        public void SettingsThatCannotBeReadShowTheirMessageAndCallPlayerFailed()
        {
            PlayerApp.SettingsUrl = "http://webtv.example/webtv/obnoria/sl/no-such-settings.do";
            Settings.Global = null;
            try
            {
                var player = Player.Start("assetId=1001", "autoPlay=true");
                Assert.True(player.WaitForCall("PlayerFailed"), player.Screen);
                Assert.StartsWith("Unable to read settings from server", player.Text("MessageTextBlock"));
            }
            finally
            {
                PlayerApp.SettingsUrl = null;
            }
        }

        [Fact]
        public void PlaysAnAssetFromTheInitParamsAndReportsItsStartAndEnd()
        {
            var player = Player.Start("assetId=1008", "autoPlay=true");

            Assert.True(player.WaitForCall("PlayerLoaded(\"Player\""), player.Screen);
            Assert.True(player.WaitForCall("PlaybackStarted"), player.Screen);
            Assert.True(player.Host.WaitFor(() => player.State == PlaybackState.Playing), player.Screen);
            Assert.Equal("http://media.example/vod/short.ism/Manifest", player.Host.Ui(() => player.Media.SmoothStreamingSource.OriginalString));
            Assert.True(player.WaitForCall("PlaybackCompleted", 20000), player.Screen);
        }

        [Fact]
        public void PageScriptPlaysAnAssetByIdWithAStartPosition()
        {
            var player = Player.Start().Loaded();
            player.Host.Ui(() => player.Control.AutoPlay = true);

            player.Script("Play", 1001, 20.0);

            Assert.True(player.WaitForCall("PlaybackStarted"), player.Screen);
            Assert.True(player.Host.WaitFor(() => player.Media.RelativePosition >= TimeSpan.FromSeconds(20)), player.Screen);
        }

        [Theory]
        [InlineData(1004, "Denne videoen kan ikke vises i Sverige (SE)")]
        [InlineData(9999, "Fant ikke videoen.")]
        [InlineData(1006, "Båndbredden din er for lav")]
        [InlineData(1002, "Du har ikke tilgang til denne videoen.")]
        public void EachOtherStatusShowsItsMessage(int assetId, string message)
        {
            Backend.Server.State.Logout();
            var player = Player.Start("assetId=" + assetId, "autoPlay=true");

            Assert.True(player.Host.WaitFor(() => (player.Text("MessageTextBlock") ?? "").StartsWith(message)), player.Screen);
            Assert.Null(player.Host.Ui(() => player.Media.SmoothStreamingSource ?? player.Media.Source));
        }

        [Fact]
        public void ATransmissionNotStartedCountsDownThenPlays()
        {
            var player = Player.Start("assetId=1005", "autoPlay=true");

            Assert.True(player.Host.WaitFor(() => !string.IsNullOrEmpty(player.Text("CounterText"))), player.Screen);
            Assert.Null(player.Host.Ui(() => player.Media.SmoothStreamingSource));
            Assert.True(player.WaitForCall("PlaybackStarted", 20000), player.Screen);
            Assert.True(player.Host.WaitFor(() => player.State == PlaybackState.Playing), player.Screen);
        }

        [Fact]
        public void PlaysAPlainUrl()
        {
            var player = Player.Start("videoUrl=http://media.example/vod/testcard.ism/Manifest", "autoPlay=true");

            Assert.True(player.Host.WaitFor(() => player.State == PlaybackState.Playing), player.Screen);
            player.Script("Play", "http://media.example/media/testcard-600.wmv");
            Assert.True(player.Host.WaitFor(() => player.Media.Source != null && player.State == PlaybackState.Playing), player.Screen);
            Assert.Equal("http://media.example/media/testcard-600.wmv", player.Host.Ui(() => player.Media.Source.OriginalString));
        }

        [Fact]
        public void ADrmStreamIsRefusedByTheLicenceServerAndFailsVisibly()
        {
            var player = Player.Start("assetId=1007", "autoPlay=true");

            Assert.True(player.WaitForCall("PlaybackFailed"), player.Screen);
            Assert.NotNull(player.Text("MessageTextBlock"));
            var challenge = Backend.Server.RecordsFor("/PlayReady/rightsmanager.asmx").Last();
            Assert.Equal("1007", challenge.Headers["progId"]);
            Assert.Contains("<Challenge>", challenge.Body);
        }

        [Fact]
        public void WithoutAnAssetOrAVideoUrlTheStartupErrorIsShown()
        {
            var player = Player.Start("itemId=5");

            Assert.Equal("Ingen video er valgt (assetId mangler).", player.Host.Ui(() => ((TextBlock)((Border)player.Host.Application.RootVisual).Child).Text));
        }
    }
}
