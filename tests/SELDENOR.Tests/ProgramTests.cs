/*
 * Tests the SELDENOR player end to end by starting it through Program with init params, or with
 * nobody signed in through Program.SignedOut, and then polling with Host.WaitFor. They check the
 * page script calls the page recorded, the text shown on screen, the media element's state and the
 * requests the backend server recorded. Each Start first quiets the previous program's statistics
 * and clears the global settings, so every test begins with a fresh plug-in on a fresh page. The
 * backend state and Settings.Global are shared by all tests, which run one at a time. So tests
 * that set server state flags or change a data source put them back before they end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obnoria.Data;
using Obnoria.Model;
using TestSupport;
using Xunit;
using PlaybackState = Microsoft.SilverlightMediaFramework.Player.PlaybackState;

namespace SELDENOR.Tests
{
    /// <summary>A1–A4, A12, A19–A22: the program's start, playing, its logs, sign-in calls, channel menu, statistics and monitoring.</summary>
    public class ProgramTests
    {
        [Fact]
        public void StartsWithItsSettingsAndShowsItsVersion()
        {
            // Each init param is split at its first '=' only. Every assertion message is
            // Host.Screen(), so a failed wait shows what was on screen.
            var program = Program.Start("assetId=1001", "autoPlay=true");

            // Text gives null while the block is missing or hidden, so the "?? \"\"" keeps the
            // wait polling instead of throwing on StartsWith.
            Assert.True(program.Host.WaitFor(() => (program.Text("VersionText") ?? "").StartsWith("SELDENOR build ")), program.Host.Screen());
            // The version line ends with the host the settings were read from.
            Assert.EndsWith("Server: player-settings.example", program.Text("VersionText"));
            Assert.True(program.Host.WaitFor(() => program.State == PlaybackState.Playing), program.Host.Screen());
        }

        [Fact]
        public void ASettingsServerThatFailsShowsItsMessageAndCallsPlayerFailed()
        {
            // StartAt clears the settings again; clearing them here as well makes sure the start
            // has to fetch them from the failing server.
            Settings.Global = null;
            // With SettingsDown the settings request fails with a 503; finally resets it so later
            // tests can read settings.
            Backend.Server.State.SettingsDown = true;
            try
            {
                var program = Program.Start("assetId=1001", "autoPlay=true");

                // WaitForCall matches calls by prefix ("callbackObj." plus this text), so only the
                // start of the error text passed to PlayerFailed is checked.
                Assert.True(program.WaitForCall("PlayerFailed(\"The remote server returned an error: (503)"), program.Calls);
                Assert.StartsWith("Unable to read settings from server", program.Text("MessageTextBlock"));
            }
            finally
            {
                Backend.Server.State.SettingsDown = false;
            }
        }

        [Fact]
        public void PlaysTheAssetOfTheInitParamsAndTellsThePageOfItsStartAndEnd()
        {
            // Asset 1008 is short enough to play to its end within the waits below.
            var program = Program.Start("assetId=1008", "autoPlay=true");

            Assert.True(program.WaitForCall("PlayerLoaded(\"Player\""), program.Calls);
            Assert.True(program.WaitForCall("PlaybackStarted"), program.Calls);
            // The longer 20 s timeout leaves time for the whole asset to play out after it starts.
            Assert.True(program.WaitForCall("PlaybackCompleted", 20000), program.Calls);
        }

        [Fact]
        public void WhileAdsAreAllowedTheProgrammeKeepsItsAdCategory()
        {
            var program = Program.Start("assetId=1001", "autoPlay=true");

            Assert.True(program.Host.WaitFor(() => program.State == PlaybackState.Playing), program.Host.Screen());
            // The test reads the ad category on the UI thread while the programme plays, so it
            // checks the value after playback has begun.
            Assert.Equal("nyheter", program.Host.Ui(() => program.Player.PlaybackDetails.AdCategory));
        }

        [Theory]
        [InlineData(1004, "Denne videoen kan ikke vises i Sverige (SE)")]
        [InlineData(9999, "Fant ikke videoen.")]
        [InlineData(1006, "Båndbredden din er for lav")]
        public void AnAssetThatIsGeoBlockedMissingOrWithoutABandwidthShowsWhy(int assetId, string message)
        {
            // Each row pairs an asset id with the start of the message the test expects for it.
            var program = Program.Start("assetId=" + assetId, "autoPlay=true");

            Assert.True(program.Host.WaitFor(() => (program.Text("MessageTextBlock") ?? "").StartsWith(message)), program.Host.Screen());
            // Source is "" only when the element has neither a smooth streaming source nor a plain
            // one, so this shows no media was loaded.
            Assert.Equal("", program.Source);
        }

        [Fact]
        public void ATransmissionNotStartedCountsDownThenPlays()
        {
            var program = Program.Start("assetId=1005", "autoPlay=true");

            // The counter is shown while the transmission has not started, and until then no
            // source is set.
            Assert.True(program.Host.WaitFor(() => !string.IsNullOrEmpty(program.Text("CounterText"))), program.Host.Screen());
            Assert.Equal("", program.Source);
            // The wait for PlaybackStarted gets 20 s so the countdown can run out first.
            Assert.True(program.WaitForCall("PlaybackStarted", 20000), program.Calls);
        }

        [Fact]
        public void PlaysTheUrlOfTheInitParamsAndWithoutAUrlOrAnAssetShowsTheStartupError()
        {
            var program = Program.Start("videoUrl=http://media.example/vod/testcard.ism/Manifest", "autoPlay=true");
            Assert.True(program.Host.WaitFor(() => program.Source.EndsWith("testcard.ism/Manifest") && program.State == PlaybackState.Playing), program.Host.Screen());

            // This second Start quiets the first program. With only an itemId, and no assetId or
            // videoUrl, the startup error is expected instead of playback.
            program = Program.Start("itemId=5");
            // Shows matches either an element's name or its text, so the error is found by its
            // text.
            Assert.True(program.Shows("Ingen video er valgt (assetId mangler)."), program.Host.Screen());
        }

        [Fact]
        public void PageScriptPlaysAnAssetAnItemAStartPositionAndAUrl()
        {
            // Without init params nothing plays, so the script calls below wait until PlayerLoaded
            // has been called and the settings are loaded.
            var program = Program.Start();
            Assert.True(program.WaitForCall("PlayerLoaded"), program.Calls);
            Assert.True(program.Host.WaitFor(() => Settings.Global != null));

            // Script calls the method on the page's "Player" script object through the host.
            program.Script("Play", 1001);
            Assert.True(program.Host.WaitFor(() => program.State == PlaybackState.Playing), program.Host.Screen());
            // An int second argument is an item id. The request below must carry progId=1008 and
            // then itemId=2.
            program.Script("Play", 1008, 2);
            Assert.True(program.Host.WaitFor(() => Backend.Server.Records.Any(r => r.Path == "/webtv/obnoria/sl/playback.do" && r.Query.StartsWith("?progId=1008&itemId=2&"))));
            // item 2 plays from its own begin, 4 s into the programme
            Assert.True(program.Host.WaitFor(() => program.Source.Contains("short.ism") && program.State == PlaybackState.Playing && program.Media.Position >= TimeSpan.FromSeconds(4) && program.Media.Position < TimeSpan.FromSeconds(6)), program.Host.Screen());
            // Item 2 is played to its end before the next Play, so the next source switch starts
            // from a finished playback.
            Assert.True(program.WaitForCall("PlaybackCompleted"), program.Calls);
            // A double second argument is a start position in seconds. It is checked against
            // RelativePosition rather than Position.
            program.Script("Play", 1001, 30.0);
            Assert.True(program.Host.WaitFor(() => program.Source.Contains("testcard.ism") && program.Media.RelativePosition >= TimeSpan.FromSeconds(30)), program.Host.Screen());
            // A string argument is played as a plain media URL.
            program.Script("Play", "http://media.example/media/testcard-300.wmv");
            Assert.True(program.Host.WaitFor(() => program.Source.EndsWith("testcard-300.wmv") && program.State == PlaybackState.Playing), program.Host.Screen());
        }

        [Fact]
        public void AHandlerThePageAddsAfterTheSettingsHearsTheLoginRequest()
        {
            // SignedOut logs the user out on the server and clears the player's global user before
            // starting.
            var program = Program.SignedOut();
            Assert.True(program.WaitForCall("PlayerLoaded"), program.Calls);
            Assert.True(program.Host.WaitFor(() => Settings.Global != null));
            var asked = new List<int>();
            // The handler is added on the UI thread only after the settings have loaded. It
            // records the asset id each login request carries.
            program.Host.Ui(() => program.Player.LoginRequested += (s, e) => asked.Add(e.Result.AssetId));

            program.Script("Play", 1002);
            // For a signed-out user the test expects playing 1002 to raise LoginRequested with
            // that asset's id.
            Assert.True(program.Host.WaitFor(() => asked.Contains(1002)), program.Host.Screen());
        }

        [Fact]
        public void APlainUrlWithoutAutoPlayStartsFromThePosterAndEndsOnIt()
        {
            // Without autoPlay the poster's StartButton is shown. Starting at 58 s makes the clip
            // end soon after the click.
            var program = Program.Start("videoUrl=http://media.example/media/testcard-300.wmv", "startPosition=58", "autoPlay=false");
            Assert.True(program.Host.WaitFor(() => program.Shows("StartButton")), program.Host.Screen());

            program.Host.Click("StartButton");
            Assert.True(program.Host.WaitFor(() => program.State == PlaybackState.Playing), program.Host.Screen());
            Assert.True(program.WaitForCall("PlaybackCompleted(null)"), program.Calls);
            // After PlaybackCompleted the player is back on the poster, so StartButton is shown
            // again.
            Assert.True(program.Shows("StartButton"), program.Host.Screen());
        }

        [Fact]
        public void APlainUrlPlayedFromAProgrammesPosterEndsOnThePoster()
        {
            var program = Program.Start("assetId=1008", "autoPlay=false");
            // The poster of asset 1008 is up once its title is shown; nothing has played yet.
            Assert.True(program.Host.WaitFor(() => program.Text("AssetTitleTextBlock") == "Kortfilm"), program.Host.Screen());

            // A URL with a start position is played while the programme's poster is still showing.
            program.Script("Play", "http://media.example/media/testcard-300.wmv", 58.0);
            Assert.True(program.WaitForCall("PlaybackCompleted(null)"), program.Calls);
            Assert.True(program.Shows("StartButton"), program.Host.Screen());
        }

        [Fact]
        public void AUrlPlayedAfterAProgrammeStartsFromItsOwnStartPosition()
        {
            var program = Program.Start("assetId=1001", "autoPlay=true");
            Assert.True(program.Host.WaitFor(() => program.State == PlaybackState.Playing), program.Host.Screen());

            // The URL's own start position of 58 applies even though a programme was playing
            // before.
            program.Script("Play", "http://media.example/media/testcard-300.wmv", 58.0);
            Assert.True(program.Host.WaitFor(() => program.Source.EndsWith("testcard-300.wmv") && program.State == PlaybackState.Playing), program.Host.Screen());
            // Position is read on the UI thread once the new source is playing.
            Assert.True(program.Host.Ui(() => program.Media.Position) >= TimeSpan.FromSeconds(58), program.Host.Screen());
            // its end tells the page no programme's details (and comes before the next test's page is up)
            Assert.True(program.WaitForCall("PlaybackCompleted(null)"), program.Calls);
        }

        [Fact]
        public void AnEntryStartGoesToTheSiteLogThePageConsoleAndPlaylistEntryChanged()
        {
            // The entry start is expected three ways: the PlaylistEntryChanged call, a Debug line
            // on the page console, and a log.do request.
            var program = Program.Start("assetId=1008", "autoPlay=true");

            Assert.True(program.WaitForCall("PlaylistEntryChanged(SimpleEntryInfo, CompletePlayer)"), program.Calls);
            Assert.True(program.WaitForCall("Debug(\"PlaybackEntryStarted\")"), program.Calls);
            // The log request's query is exactly "?progId=1008" for this asset.
            Assert.True(program.Host.WaitFor(() => Backend.Server.Records.Any(r => r.Path == "/webtv/obnoria/sl/log.do" && r.Query == "?progId=1008")));
        }

        [Fact]
        public void TheChannelMenuListsTheChannelsAndEachClickPlaysOne()
        {
            var program = Program.Start("assetId=1008", "autoPlay=true");
            Assert.True(program.Host.WaitFor(() => program.State == PlaybackState.Playing), program.Host.Screen());

            // Hovering the menu opens it. Its channels are found by the names "1", "2" and "3".
            program.Host.MouseEnter("ChannelMenu");
            Assert.True(program.Host.WaitFor(() => program.Host.Find("1") != null && program.Host.Find("2") != null && program.Host.Find("3") != null), program.Host.Screen());
            program.Host.Click("1");
            // Clicking channel 1 switches playback to asset 1001.
            Assert.True(program.Host.WaitFor(() => program.Player.PlaybackDetails != null && program.Player.PlaybackDetails.AssetId == 1001 && program.State == PlaybackState.Playing), program.Host.Screen());
            // The menu closes after the click, so channel 2 is no longer found.
            Assert.True(program.Host.WaitFor(() => program.Host.Find("2") == null), program.Host.Screen());

            // Requests for progId 1003 are counted before the second click, so only those that
            // click causes count.
            Func<int> asked = () => Backend.Server.Records.Count(r => r.Path == "/webtv/obnoria/sl/playback.do" && r.Query.StartsWith("?progId=1003&"));
            var before = asked();
            program.Host.MouseEnter("ChannelMenu");
            Assert.True(program.Host.WaitFor(() => program.Host.Find("2") != null), program.Host.Screen());
            program.Host.Click("2");
            // Clicking channel 2 is expected to request asset 1003.
            Assert.True(program.Host.WaitFor(() => asked() > before), program.Host.Screen());
        }

        [Fact]
        public void StatisticsStartWithTheMediaAndTheCollectorsReplyShows()
        {
            var program = Program.Start("assetId=1001", "autoPlay=true");

            // The collector's reply is shown in DebugText as "Received ...", with the client id as
            // its last word.
            Assert.True(program.Host.WaitFor(() => (program.Text("DebugText") ?? "").StartsWith("Received ")), program.Host.Screen());
            // The collector is reached on port 23500, and its first post is InitialInformation.
            Assert.Contains(Backend.Server.Records, r => r.Host == "collector.stats.example:23500" && r.Body.Contains("event=InitialInformation"));
            Assert.True(program.Host.WaitFor(() => Backend.Server.Records.Any(r => r.Host == "logging.stats.example" && r.Path == "/logger/logScript.php")));
            // Starting statistics leaves the media unmuted.
            Assert.False(program.Host.Ui(() => program.Media.IsMuted));

            // each programme switched to reports its Closed, Opening and Playing, one post at a time on the one web client
            var clientId = program.Text("DebugText").Split(' ').Last();
            // Three switches in a row, each waited on until it plays, so every switch posts its
            // own states.
            foreach (var id in new[] { 1009, 1001, 1008 })
            {
                program.Script("Play", id);
                Assert.True(program.Host.WaitFor(() => program.Player.PlaybackDetails.AssetId == id && program.State == PlaybackState.Playing), program.Host.Screen());
            }
            // Three programmes times three states gives at least 3 × 3 = 9 PlayStateChanged posts
            // for this client. On failure the message lists this client's posts.
            Assert.True(program.Host.WaitFor(() => Backend.Server.Records.Count(r => r.Host == "collector.stats.example:23500" && r.Body.Contains("event=PlayStateChanged") && r.Body.Contains(clientId)) >= 9),
                string.Join("\n", Backend.Server.Records.Where(r => r.Body.Contains(clientId))));
        }

        [Fact]
        public void AProgrammePlayedAfterAStopIsReportedWithTheOnePeriodicThread()
        {
            var program = Program.Start("assetId=1001", "autoPlay=true");
            // The client id is taken from the collector's reply once statistics have started.
            Assert.True(program.Host.WaitFor(() => (program.Text("DebugText") ?? "").StartsWith("Received ")), program.Host.Screen());
            var clientId = program.Text("DebugText").Split(' ').Last();
            // A post counts only when its body holds both the given part and this client's id.
            Func<string, bool> posted = part => Backend.Server.Records.Any(r => r.Host == "collector.stats.example:23500" && r.Body.Contains(part) && r.Body.Contains(clientId));

            program.Script("Stop");
            Assert.True(program.Host.WaitFor(() => posted("eventMessage=Closed")), program.Host.Screen());
            // The short pause lets the Closed report settle before the next programme starts.
            program.Host.Wait(500);
            program.Script("Play", 1008);
            Assert.True(program.Host.WaitFor(() => posted("eventMessage=Playing")), program.Host.Screen());
            // the last periodic thread still sleeps out its minute: the restart starts no second one beside it
            Assert.False(program.Host.WaitFor(() => posted("event=PeriodicNotification"), 2000));
        }

        [Fact]
        public void StatisticsStartAfterAFailedAddressLookupOnceAProgrammeAfterARefusedOnePlays()
        {
            // Lookups are counted before the start, so earlier tests' lookups don't count.
            Func<int> lookups = () => Backend.Server.RecordsFor("/getIpAndAS.php").Count(r => r.Host == "logging.stats.example");
            var before = lookups();
            var program = Program.Start("assetId=1007", "autoPlay=true");
            // The collector is taken down right after the start, so the statistics' address
            // lookups fail.
            Backend.Server.State.CollectorDown = true;
            try
            {
                Assert.True(program.WaitForCall("PlaybackFailed"), program.Calls);
                // before + 2 means the failed lookup was asked at least once more.
                Assert.True(program.Host.WaitFor(() => lookups() >= before + 2), "the statistics' start did not ask for the address again");
            }
            finally
            {
                Backend.Server.State.CollectorDown = false;
            }
            // The client id is read after the collector is back up, from the reply shown in
            // DebugText.
            var clientId = program.Text("DebugText").Split(' ').Last();

            program.Script("Play", 1001);
            Assert.True(program.Host.WaitFor(() => Backend.Server.Records.Any(r => r.Host == "collector.stats.example:23500" && r.Body.Contains("event=InitialInformation") && r.Body.Contains("myIp=127.0.0.1&") && r.Body.Contains(clientId))),
                string.Join("\n", Backend.Server.Records.Where(r => r.Body.Contains(clientId))));
        }

        [Fact]
        public void EachStreamThePlayerStartsIsMonitored()
        {
            var program = Program.Start("assetId=1008", "autoPlay=true");

            // The monitoring report must hold a start event that names the programme's title.
            Assert.True(program.Host.WaitFor(() => Backend.Server.RecordsFor("/fennonia/livepass.report").Any(r => r.Body.Contains("\"type\":\"start\"") && r.Body.Contains("Kortfilm"))),
                string.Join("\n", Backend.Server.Records));
            // The monitoring configuration is fetched with the customer query parameter.
            Assert.Contains(Backend.Server.Records, r => r.Path == "/fennonia/livepass.xml" && r.Query.Contains("cust=obnoria-webtv"));
        }

        [Fact]
        public void PageScriptSignsInAndOutAndAsksForTheUser()
        {
            var program = Program.SignedOut();
            Assert.True(program.WaitForCall("PlayerLoaded"), program.Calls);
            Assert.True(program.Host.WaitFor(() => Settings.Global != null));
            // For example, updated("null", "LOGGED_OUT") gives
            // "Player.UserAuthenticationUpdated(CompletePlayer, {Data: null, Message:
            // \"LOGGED_OUT\"})".
            Func<string, string, string> updated = (data, message) => "Player.UserAuthenticationUpdated(CompletePlayer, {Data: " + data + ", Message: \"" + message + "\"})";
            Func<IEnumerable<string>> updates = () => program.Host.Page.Calls.Where(c => c.StartsWith("Player.UserAuthenticationUpdated("));

            // A wrong password is expected to report INVALID_CREDENTIALS with no user data.
            program.Script("Login", "ola", "feil", false);
            Assert.True(program.Host.WaitFor(() => updates().Contains(updated("null", "INVALID_CREDENTIALS"))), program.Calls);
            program.Script("Login", "ola", "nordmann1", true);
            Assert.True(program.Host.WaitFor(() => updates().Contains(updated("User", "LOGGED_IN"))), program.Calls);
            program.Script("AuthenticateUser");
            // AuthenticateUser for a signed-in user repeats LOGGED_IN, so exactly two such updates
            // are expected.
            Assert.True(program.Host.WaitFor(() => updates().Count(u => u == updated("User", "LOGGED_IN")) == 2), program.Calls);
            program.Script("FetchCurrentUser");
            // This is checked without waiting, so the test expects FetchCurrentUser's update to be
            // recorded by the time Script returns.
            Assert.Equal(updated("User", "USER_AVAILABLE"), updates().Last());
            // a logout whose request fails leaves the user signed in
            var logout = Settings.Global.GetDataSource("LogoutService");
            // The URL is kept so the logout service can be restored below.
            var logoutUrl = logout.Url;
            // The logout is pointed at a path the server has no answer for, so the request fails.
            logout.Url = new Uri("http://webtv.example/no-such-logout.do");
            program.Script("Logout");
            Assert.True(program.Host.WaitFor(() => Backend.Server.Records.Any(r => r.Path == "/no-such-logout.do")), program.Calls);
            // The pause lets the failed logout's reply be handled before the user is asked for
            // again.
            program.Host.Wait(500);
            program.Script("FetchCurrentUser");
            Assert.Equal(updated("User", "USER_AVAILABLE"), updates().Last());
            // With the URL restored, the next Logout reaches the working service.
            logout.Url = logoutUrl;
            program.Script("Logout");
            Assert.True(program.Host.WaitFor(() => updates().Contains(updated("null", "LOGGED_OUT"))), program.Calls);
            program.Script("FetchCurrentUser");
            // This uses a wait, unlike the earlier checks, and stops at the first time the last
            // update is USER_NOT_AVAILABLE.
            Assert.True(program.Host.WaitFor(() => updates().Last() == updated("null", "USER_NOT_AVAILABLE")), program.Calls);
        }
    }
}
