using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.SilverlightMediaFramework;
using Obnoria.Data.Clients;
using Obnoria.Model;
using Obnoria.Services;
using Xunit;
using Settings = Obnoria.Model.Settings;

namespace Obnoria.Data.Tests
{
    /// <summary>A3 stream choice and fallback, A12 bandwidth test, A11 DRM licence, A13 local storage.</summary>
    public class PlaybackTests : PluginTest
    {
        static List<AsxRef> Progressive(params int[] bitrates)
        {
            return bitrates.Select(b => new AsxRef { Bitrate = b, HRef = "http://media.example/media/testcard-" + b + ".wmv" }).ToList();
        }

        /// <summary>Every StreamReady and BandwidthSettingMissing of a StreamManager.</summary>
        sealed class Streams
        {
            public readonly StreamManager Manager = new StreamManager();
            public readonly List<Tuple<AsxRef, bool>> Ready = new List<Tuple<AsxRef, bool>>();
            public readonly List<bool> BandwidthMissing = new List<bool>();
            public readonly List<ExceptionRoutedEventArgs> Failed = new List<ExceptionRoutedEventArgs>();

            public Streams()
            {
                Manager.StreamReady += (asx, isFallback, keepPosition) => Ready.Add(Tuple.Create(asx, isFallback));
                Manager.BandwidthSettingMissing += (s, e) => BandwidthMissing.Add(e.Result);
                Manager.MediaFailed += (s, e) => Failed.Add(e);
            }
        }

        [Fact]
        public void A3_StreamManager_plays_the_smooth_stream_of_the_playback_details_first()
        {
            var details = Await<SimpleEventArgs<PlaybackTechnicalDetails>>(done =>
            {
                var client = new PlaybackDetailsClient(Settings.Global.GetDataSource("PlaybackDetails"));
                client.FetchCompleted += (s, e) => done(e);
                client.Fetch(new Playback { AssetId = 1001 });
            }).Result;
            var streams = new Streams();
            streams.Manager.Load(details.Urls, 1000);
            Assert.Equal("http://media.example/vod/testcard.ism/Manifest", streams.Ready.Single().Item1.HRef);
            Assert.True(streams.Manager.SelectedStreamIsSmooth);
            Assert.Equal(new[] { 1800 }, streams.Manager.AvailableBitrates.Select(b => b.Bitrate));
            Assert.Equal(-1, streams.Manager.SelectedBitrateIndex);
        }

        [Theory]
        [InlineData(1000, 600)]
        [InlineData(5000, 1800)]
        [InlineData(200, 300)]
        public void A3_without_a_smooth_stream_the_bandwidth_picks_the_highest_bitrate_that_fits(int bandwidth, int chosen)
        {
            var streams = new Streams();
            streams.Manager.Load(Progressive(1800, 600, 300), bandwidth);
            Assert.Equal(chosen, streams.Ready.Single().Item1.Bitrate);
            Assert.Equal(streams.Manager.AvailableBitrates[streams.Manager.SelectedBitrateIndex].Bitrate, chosen);
        }

        [Fact]
        public void A3_choosing_another_bitrate_readies_that_stream_keeping_the_position()
        {
            var streams = new Streams();
            var ready = new List<bool>();
            streams.Manager.StreamReady += (asx, isFallback, keepPosition) => ready.Add(keepPosition);
            streams.Manager.Load(Progressive(1800, 600, 300), 1000);
            streams.Manager.SelectedBitrateIndex = 0;
            Assert.Equal(1800, streams.Ready.Last().Item1.Bitrate);
            Assert.Equal(new[] { false, true }, ready);
        }

        [Fact]
        public void A3_a_media_failure_falls_back_to_the_next_url_until_one_is_left()
        {
            var streams = new Streams();
            var urls = Progressive(1800, 600);
            streams.Manager.Load(urls, 5000);
            streams.Manager.MediaControl_MediaFailed(this, new ExceptionRoutedEventArgs(new Exception("gone")));
            Assert.Equal(Tuple.Create(600, true), Tuple.Create(streams.Ready.Last().Item1.Bitrate, streams.Ready.Last().Item2));
            Assert.Equal(new[] { 600 }, urls.Select(u => u.Bitrate));
            Assert.Empty(streams.Failed);
            streams.Manager.MediaControl_MediaFailed(this, new ExceptionRoutedEventArgs(new Exception("gone too")));
            Assert.Equal("gone too", streams.Failed.Single().ErrorException.Message);
            Assert.Equal(2, streams.Ready.Count);
        }

        [Fact]
        public void A3_with_neither_a_smooth_stream_nor_a_bandwidth_it_asks_for_the_bandwidth()
        {
            var streams = new Streams();
            streams.Manager.Load(Progressive(1800, 600), 0);
            Assert.Equal(new[] { false }, streams.BandwidthMissing);
            Assert.Empty(streams.Ready);
        }

        BandwidthTester.BWTestEventArgs TestBandwidth(string url, int size)
        {
            return Await<BandwidthTester.BWTestEventArgs>(done =>
            {
                var tester = new BandwidthTester(url, size, Settings.Global.DefaultBandwidth);
                tester.BWTestFinished += (s, e) => done(e);
                tester.TestBandwidth((Panel)Application.Current.RootVisual);
            }, "bandwidth test");
        }

        [Fact]
        public void A12_the_bandwidth_test_measures_a_download_from_the_server()
        {
            var global = host.Ui(() => Settings.Global);
            var result = TestBandwidth(global.BandwidthTestFileUrl, global.BandwidthTestFileSize);
            Assert.Equal(BandwidthTester.BWTestEventArgs.RESULT_TYPE.SUCCESS, result.Result);
            Assert.True(result.Bandwidth > 0);
            Assert.Equal(0, result.Bandwidth % 100);
            Assert.Matches(@"^\?\d+$", server.RecordsFor("/webtv/obnoria/sl/bwtest/400000.wmv").Last().Query);
        }

        [Fact]
        public void A12_a_failed_download_reports_failure_with_the_default_bandwidth()
        {
            var result = TestBandwidth("http://webtv.example/webtv/obnoria/sl/missing.wmv", 400000);
            Assert.Equal(BandwidthTester.BWTestEventArgs.RESULT_TYPE.FAILURE, result.Result);
            Assert.Equal(650, result.Bandwidth);
        }

        [Fact]
        public void A11_the_licence_challenge_is_posted_with_its_headers_and_the_server_refuses()
        {
            const string challenge = "<Challenge><LicenseAcquisition>KID-1007</LicenseAcquisition></Challenge>";
            var completed = Await<AsyncCompletedEventArgs>(done =>
            {
                var acquirer = new ExplicitLicenseAcquirer(1007) { LicenseServerUriOverride = new Uri("http://drm.example/PlayReady/rightsmanager.asmx") };
                acquirer.AcquireLicenseCompleted += (s, e) => done(e);
                acquirer.AcquireLicense(new MemoryStream(Encoding.UTF8.GetBytes(challenge)), new Uri("http://drm.example/other.asmx"));
            }, "licence answer");
            Assert.Contains("No rights to play this content.", completed.Error.Message);
            var post = server.RecordsFor("/PlayReady/rightsmanager.asmx").Last();
            Assert.Equal("POST", post.Method);
            Assert.Equal(challenge, post.Body);
            Assert.Equal("1007", post.Headers["progId"]);
            Assert.Equal("false", post.Headers["msprdrm_server_redirect_compat"]);
            Assert.Equal("false", post.Headers["msprdrm_server_exception_compat"]);
            Assert.StartsWith("text/xml", post.Headers["Content-Type"]);
        }

        [Fact]
        public void A13_AppStorageClient_keeps_reads_and_resets_its_own_values()
        {
            host.Ui(() =>
            {
                var storage = new AppStorageClient(Settings.Global.StoragePropertyPrefix);
                System.IO.IsolatedStorage.IsolatedStorageSettings.SiteSettings["Other.Key"] = "kept";
                Assert.True(storage.IsEnabled);
                Assert.Equal(0, storage.Get("UserSetBandwidth", 0));
                Assert.True(storage.Set("UserSetBandwidth", 1800));
                Assert.Equal(1800, new AppStorageClient("Obnoria.Player.").Get("UserSetBandwidth", 0));
                storage.Reset();
                Assert.Equal(0, storage.Get("UserSetBandwidth", 0));
                Assert.Equal("kept", System.IO.IsolatedStorage.IsolatedStorageSettings.SiteSettings["Other.Key"]);
            });
        }
    }
}
