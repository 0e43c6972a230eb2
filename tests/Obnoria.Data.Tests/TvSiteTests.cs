using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SilverlightMediaFramework;
using Microsoft.SilverlightMediaFramework.Logging;
using Obnoria.Data.Clients;
using Obnoria.Model;
using Settings = Obnoria.Model.Settings;
using Obnoria.Model.Logging;
using Xunit;

namespace Obnoria.Data.Tests
{
    /// <summary>A1, A2, A4–A7: settings, playback details, items, metadata, session control and the playback log.</summary>
    public class TvSiteTests : PluginTest
    {
        [Fact]
        public void A1_settings_load_into_Global_and_a_failing_settings_url_raises_the_load_error()
        {
            host.Ui(() => Settings.Global = null);
            var loaded = LoadSettings(SettingsUrl);
            Assert.Same(loaded, host.Ui(() => Settings.Global));
            var global = host.Ui(() => Settings.Global);
            Assert.Equal(0.8, global.DefaultVolume);
            Assert.Equal(400000, global.BandwidthTestFileSize);
            Assert.Equal(PageUrl, global.Referrer);
            Assert.Equal("http://webtv.example/webtv/obnoria/sl/items.do?progId={0}", global.GetDataSource("Items").Url.OriginalString);
            Assert.Equal(TimeSpan.FromMinutes(1), global.GetDataSource("Items").Interval);
            Assert.Contains(server.RecordsFor("/webtv/obnoria/sl/settings.do"), r => r.Query == "?referrer=" + PageUrl);

            host.Ui(() => Settings.Global = null);
            var error = LoadSettings("http://webtv.example/webtv/obnoria/sl/nosettings.do?referrer={0}");
            Assert.IsAssignableFrom<Exception>(error);
            Assert.Null(host.Ui(() => Settings.Global));
            LoadSettings(SettingsUrl);
        }

        PlaybackTechnicalDetails Details(int assetId)
        {
            return Await<SimpleEventArgs<PlaybackTechnicalDetails>>(done =>
            {
                var client = new PlaybackDetailsClient(Settings.Global.GetDataSource("PlaybackDetails"));
                client.FetchCompleted += (s, e) => done(e);
                client.Fetch(new Playback { AssetId = assetId, Referrer = PageUrl });
            }, "playback details").Result;
        }

        [Theory]
        [InlineData(1001, PlaybackStatus.OK)]
        [InlineData(1002, PlaybackStatus.NOT_LOGGED_IN)]
        [InlineData(1003, PlaybackStatus.NO_SUBSCRIPTION)]
        [InlineData(1004, PlaybackStatus.GEO_BLOCKED)]
        [InlineData(1005, PlaybackStatus.NOT_STARTED)]
        [InlineData(1006, PlaybackStatus.BANDWIDTH_NOT_SET)]
        [InlineData(4711, PlaybackStatus.NO_PROGRAM)]
        public void A2_playback_details_come_back_with_their_status_and_streams_only_for_OK(int assetId, PlaybackStatus status)
        {
            var details = Details(assetId);
            Assert.Equal(status, details.Status);
            Assert.Equal(assetId, details.AssetId);
            Assert.Equal(status == PlaybackStatus.OK, details.Urls != null);
            var query = server.RecordsFor("/webtv/obnoria/sl/playback.do").Last().Query;
            Assert.Equal("?progId=" + assetId + "&itemId=&bw=20000&referrer=" + PageUrl + "&player=sl", query);
            if (status == PlaybackStatus.OK)
            {
                Assert.Equal("Dagsnytt", details.Asset.Title);
                Assert.Equal(new[] { true, false }, details.Urls.Select(u => u.IsSmooth));
                Assert.Equal(1800, details.Urls[1].Bitrate);
            }
            if (status == PlaybackStatus.GEO_BLOCKED) Assert.Equal("SE", details.GeoCountryCode);
            if (status == PlaybackStatus.NOT_STARTED) Assert.True(details.Asset.TxTime > details.ServerTime);
        }

        [Fact]
        public void A2_a_signed_in_user_may_watch_what_needs_a_login()
        {
            Assert.True(SignIn("ola", "nordmann1").Success);
            Assert.Equal(PlaybackStatus.OK, Details(1002).Status);
            Assert.Equal(PlaybackStatus.NO_SUBSCRIPTION, Details(1003).Status);
        }

        [Fact]
        public void A4_items_become_in_stream_envelopes_that_InStreamItemsClient_turns_into_item_markers()
        {
            var global = host.Ui(() => Settings.Global);
            ItemsClient items = null;
            var envelopes = Await<SimpleEventArgs<List<XElement>>>(done =>
            {
                items = new ItemsClient(global.GetDataSource("Items"), global.ItemImageUrlFormat);
                items.FetchCompleted += (s, e) => done(e);
                items.Fetch(1002, TimeSpan.FromSeconds(10));
            }, "items").Result;
            host.Ui(() => items.StopFetch());

            Assert.Equal(new[] { "ADD", "ADD", "ADD" }, envelopes.Select(e => (string)e.Attribute("Action")));
            var pause = envelopes[2].Elements().Single();
            Assert.Equal("Pause", pause.Name.LocalName);
            Assert.Equal("50", (string)pause.Attribute("time-begin"));

            var added = new List<Item>();
            host.Ui(() =>
            {
                var data = new ObservableCollection<XElement>();
                var client = new InStreamItemsClient(data);
                client.ItemAdded += (s, e) => added.Add(e.Result);
                client.Fetch();
                foreach (var envelope in envelopes) data.Add(envelope.Elements().Single());
            });
            Assert.Equal(new[] { 1, 2 }, added.Select(i => i.Id));
            Assert.Equal("http://media.example/images/items/1002-2.jpg", added[1].ImageUrl);
            Assert.Equal(TimeSpan.FromSeconds(35), added[1].TimeBegin);
            Assert.Equal(TimeSpan.FromSeconds(45.5), added[1].TimeEnd);

            object clicked = null;
            host.Ui(() =>
            {
                var marker = new ItemMarker { Item = added[1], Time = added[1].TimeBegin };
                Assert.Equal("Item", marker.ItemType);
                System.Windows.RoutedEventHandler click = (s, e) => clicked = s;
                ItemMarker.MarkerClicked += click;
                marker.OnMarkerClicked(marker);
                ItemMarker.MarkerClicked -= click;
            });
            Assert.NotNull(clicked);
        }

        [Fact]
        public void A5_asset_metadata_holds_the_programme_its_item_and_suggestions()
        {
            var metadata = Await<SimpleEventArgs<AssetMetadata>>(done =>
            {
                var client = new AssetMetadataClient(Settings.Global.GetDataSource("AssetMetadata"));
                client.FetchCompleted += (s, e) => done(e);
                client.Fetch(1002, 2, 2);
            }, "metadata").Result;
            Assert.Equal(1002, metadata.Id);
            Assert.Equal(20, metadata.CategoryId);
            Assert.Equal(new DateTime(2026, 12, 2, 18, 0, 0), metadata.TxTime);
            Assert.Equal("Mål", metadata.Item.Title);
            Assert.Equal(TimeSpan.FromSeconds(35.5), metadata.Item.TimeEnd);
            Assert.Equal(new[] { 1003, 1005 }, metadata.Suggestions.Select(s => s.Id));
            Assert.Equal("Eliteserien", metadata.CategoryProperties["League"]);
        }

        [Fact]
        public void A6_session_control_reports_a_session_ended_elsewhere()
        {
            Assert.True(SignIn("ola", "nordmann1").Success);
            Func<bool> stillLoggedIn = () => Await<SimpleEventArgs<bool>>(done =>
            {
                var client = new SessionControlClient(Settings.Global.GetDataSource("SessionControl"));
                client.FetchCompleted += (s, e) =>
                {
                    client.StopFetch();
                    done(e);
                };
                client.Fetch();
            }, "session control").Result;

            Assert.True(stillLoggedIn());
            server.State.EndSessionElsewhere();
            Assert.False(stillLoggedIn());
        }

        [Fact]
        public void A7_the_playback_log_request_goes_out_when_an_entry_starts()
        {
            int before = server.RecordsFor("/webtv/obnoria/sl/log.do").Count;
            host.Ui(() =>
            {
                using (new PlaybackLogger(Settings.Global.GetDataSource("PlaybackLogger")))
                {
                    var details = new PlaybackDetails { AssetId = 1001, Asset = new Asset { Title = "Dagsnytt" } };
                    var video = new Video { VideoUri = new Uri("http://media.example/vod/testcard.ism/Manifest") };
                    Logger.Log(new PlaybackLog(PlaybackLogType.PlaybackStarted, details) { Message = "PlaybackStarted" });
                    Logger.Log(new PlaybackEntryLog(PlaybackLogType.PlaybackEntryStarted, details, video) { Message = "PlaybackEntryStarted" });
                }
            });
            Assert.True(host.WaitFor(() => server.RecordsFor("/webtv/obnoria/sl/log.do").Count > before), "no playback log");
            Assert.Equal("?progId=1001", server.RecordsFor("/webtv/obnoria/sl/log.do").Last().Query);
            host.Wait(300);
            Assert.Equal(before + 1, server.RecordsFor("/webtv/obnoria/sl/log.do").Count);
        }
    }
}
