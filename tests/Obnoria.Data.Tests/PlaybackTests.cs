/*
 * Tests player-side data pieces: settings loading, StreamManager's bitrate choice and fallback,
 * BandwidthTester and AppStorageClient. Streams wraps a StreamManager and records each StreamReady
 * and MediaFailed it raises. The stream tests read those records straight after Load or after a
 * simulated failure. The settings test keeps Settings.Global and restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obnoria.Data.Clients;
using Obnoria.Model;
using Obnoria.Services;
using Xunit;
using Settings = Obnoria.Model.Settings;

namespace Obnoria.Data.Tests
{
    /// <summary>A1 settings, A3 stream choice and fallback, A12 bandwidth test, A13 local storage.</summary>
    public class PlaybackTests : PluginTest
    {
        static List<AsxRef> Progressive(params int[] bitrates)
        {
            // Builds one reference for each bitrate, in the order given, each with its own URL.
            return bitrates.Select(b => new AsxRef { Bitrate = b, HRef = "http://media.example/media/testcard-" + b + ".wmv" }).ToList();
        }

        /// <summary>Every StreamReady and MediaFailed of a StreamManager.</summary>
        sealed class Streams
        {
            public readonly StreamManager Manager = new StreamManager();
            public readonly List<Tuple<AsxRef, bool>> Ready = new List<Tuple<AsxRef, bool>>();
            public readonly List<ExceptionRoutedEventArgs> Failed = new List<ExceptionRoutedEventArgs>();

            public Streams()
            {
                Manager.StreamReady += (asx, isFallback, keepPosition) => Ready.Add(Tuple.Create(asx, isFallback));
                Manager.MediaFailed += (s, e) => Failed.Add(e);
            }
        }

        /// <summary>A player's own settings kind, as the SELDENOR player loads its own.</summary>
        sealed class PlayerSettings : Settings { }

        [Fact]
        public void A1_settings_of_a_kind_not_yet_loaded_are_fetched_into_the_object_asked_for()
        {
            var global = host.Ui(() => Settings.Global);
            try
            {
                var loaded = Await<object>(done =>
                {
                    SettingsLoadedEvent handler = null;
                    // The handler removes itself before calling done, so it runs once and does not
                    // stay attached to the static event.
                    handler = (s, result) => { SettingsLoader.OnSettingsLoaded -= handler; done(result); };
                    SettingsLoader.OnSettingsLoaded += handler;
                    var own = new PlayerSettings();
                    own.ApplySettingsSource(SettingsUrl, PageUrl);
                    SettingsLoader.LoadSettings(own);
                }, "settings");
                Assert.IsType<PlayerSettings>(loaded);
                Assert.NotNull(((Settings)loaded).GetDataSource("PlaybackDetails"));
            }
            finally
            {
                host.Ui(() => { Settings.Global = global; });
            }
        }

        [Theory]
        [InlineData(1000, 600)]
        [InlineData(200, 300)]
        public void A3_without_a_smooth_stream_the_bandwidth_picks_the_highest_bitrate_that_fits(int bandwidth, int chosen)
        {
            var streams = new Streams();
            // Worked case: 1000 skips 1800 and takes 600, the highest that fits; 200 fits none,
            // and 300, the lowest, is chosen.
            streams.Manager.Load(Progressive(1800, 600, 300), bandwidth);
            // Single shows that Load raised exactly one StreamReady before returning.
            Assert.Equal(chosen, streams.Ready.Single().Item1.Bitrate);
            Assert.Equal(streams.Manager.AvailableBitrates[streams.Manager.SelectedBitrateIndex].Bitrate, chosen);
        }

        [Fact]
        public void A3_a_media_failure_falls_back_to_the_next_url_until_one_is_left()
        {
            var streams = new Streams();
            var urls = Progressive(1800, 600);
            streams.Manager.Load(urls, 5000);
            // The first failure removes 1800 from the same list the test passed in and raises
            // StreamReady with 600 marked as fallback; no MediaFailed is raised.
            streams.Manager.MediaControl_MediaFailed(this, new ExceptionRoutedEventArgs(new Exception("gone")));
            Assert.Equal(Tuple.Create(600, true), Tuple.Create(streams.Ready.Last().Item1.Bitrate, streams.Ready.Last().Item2));
            Assert.Equal(new[] { 600 }, urls.Select(u => u.Bitrate));
            Assert.Empty(streams.Failed);
            // With one URL left, a failure is passed on as MediaFailed and no further StreamReady
            // is raised.
            streams.Manager.MediaControl_MediaFailed(this, new ExceptionRoutedEventArgs(new Exception("gone too")));
            Assert.Equal("gone too", streams.Failed.Single().ErrorException.Message);
            Assert.Equal(2, streams.Ready.Count);
        }

        BandwidthTester.BWTestEventArgs TestBandwidth(string url, int size)
        {
            return Await<BandwidthTester.BWTestEventArgs>(done =>
            {
                var tester = new BandwidthTester(url, size, Settings.Global.DefaultBandwidth);
                tester.BWTestFinished += (s, e) => done(e);
                // The tester is given the root Grid as the panel it works in.
                tester.TestBandwidth((Panel)Application.Current.RootVisual);
            }, "bandwidth test");
        }

        [Fact]
        public void A12_a_failed_download_reports_failure_with_the_default_bandwidth()
        {
            var result = TestBandwidth("http://webtv.example/webtv/obnoria/sl/missing.wmv", 400000);
            Assert.Equal(BandwidthTester.BWTestEventArgs.RESULT_TYPE.FAILURE, result.Result);
            // On failure the result carries the default bandwidth from the loaded settings, 650.
            Assert.Equal(650, result.Bandwidth);
        }

        [Fact]
        public void A13_AppStorageClient_keeps_reads_and_resets_its_own_values()
        {
            host.Ui(() =>
            {
                var storage = new AppStorageClient(Settings.Global.StoragePropertyPrefix);
                // This key lies outside the client's prefix, and the last assert shows Reset
                // leaves it alone.
                System.IO.IsolatedStorage.IsolatedStorageSettings.SiteSettings["Other.Key"] = "kept";
                Assert.True(storage.IsEnabled);
                Assert.Equal(0, storage.Get("UserSetBandwidth", 0));
                Assert.True(storage.Set("UserSetBandwidth", 1800));
                // A second client with the "Obnoria.Player." prefix reads the value, so both
                // clients use that prefix here.
                Assert.Equal(1800, new AppStorageClient("Obnoria.Player.").Get("UserSetBandwidth", 0));
                storage.Reset();
                Assert.Equal(0, storage.Get("UserSetBandwidth", 0));
                Assert.Equal("kept", System.IO.IsolatedStorage.IsolatedStorageSettings.SiteSettings["Other.Key"]);
            });
        }
    }
}
