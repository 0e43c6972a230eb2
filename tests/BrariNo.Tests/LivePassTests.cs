using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using BrariNo;
using Silverlight.Hosting;
using StandIn.Server;
using TestSupport;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrariNo.Tests
{
    /// <summary>The plainest plug-in application: BrariNo takes the UI dispatcher from its root visual.</summary>
    public class TestApp : Application
    {
        public TestApp()
        {
            Startup += (s, e) => RootVisual = new Grid();
        }
    }

    /// <summary>E1–E5: LivePass through its public calls, against the stand-in monitoring service and module.</summary>
    public class LivePassTests : IDisposable
    {
        /// <summary>
        /// Base service URL. The configuration, the module, the reports and the pings the tests
        /// check are all recorded under /fennonia on this host.
        /// </summary>
        const string ServiceUrl = "http://monitor.example/fennonia";

        /// <summary>
        /// One server object is shared by every test, so its records pile up across tests; that is
        /// why every lookup below filters on customer.
        /// </summary>
        readonly StandInServer server = Backend.Server;
        readonly PluginHost host = PluginHost.Start(typeof(TestApp), null);
        /// <summary>
        /// Eight hex digits of a new Guid, giving a value such as "cust-" followed by eight
        /// characters. Filtering on this value only works because it differs from test to test.
        /// </summary>
        readonly string customer = "cust-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// The init callback enqueues on the UI thread while the test thread dequeues, so the queue
        /// has to be a concurrent one.
        /// </summary>
        readonly ConcurrentQueue<FennoniaNotification> notes = new ConcurrentQueue<FennoniaNotification>();

        public void Dispose()
        {
            // Leaves the static library not ready, as the cleanup test shows, so the next test's
            // init is not ignored as an init while ready.
            host.Ui(() => LivePass.cleanup());
        }

        void Init(string serviceUrl = ServiceUrl)
        {
            // Init gives no result of its own; success or failure comes back only as a
            // FennoniaNotification through this callback.
            host.Ui(() => LivePass.init(serviceUrl, customer, n => notes.Enqueue(n)));
        }

        FennoniaNotification NextNote()
        {
            FennoniaNotification note = null;
            // WaitFor keeps calling TryDequeue until it succeeds, and the out parameter leaves the
            // dequeued note in the captured local; if nothing arrives in time the assert fails
            // with "no notification".
            Assert.True(host.WaitFor(() => notes.TryDequeue(out note)), "no notification");
            return note;
        }

        void InitReady()
        {
            Init();
            // Code 0 is the ready notification; E1 checks that its message is "Fennonia LivePass
            // is ready".
            Assert.Equal(0, NextNote().code);
        }

        List<JsonElement> Reports()
        {
            // Re-reads and re-parses every recorded report body on each call, keeping only this
            // customer's reports in record order; a body without a customer property would make
            // GetProperty throw.
            return server.RecordsFor("/fennonia/livepass.report")
                .Select(r => JsonDocument.Parse(r.Body).RootElement)
                .Where(r => r.GetProperty("customer").GetString() == customer)
                .ToList();
        }

        JsonElement WaitReport(string type, string objectId = "Nyheter", string state = null)
        {
            // objectId defaults to "Nyheter", the objectId that CreateSession uses, while global
            // metrics reports use "c3.global". A null state matches any state.
            Func<JsonElement, bool> match = r => r.GetProperty("type").GetString() == type
                && r.GetProperty("objectId").GetString() == objectId
                && (state == null || r.GetProperty("state").GetString() == state);
            Assert.True(host.WaitFor(() => Reports().Any(match)), "no " + type + " report for " + objectId);
            // Queries again after the wait and returns the earliest matching report, so a later
            // report of the same kind is not picked.
            return Reports().First(match);
        }

        FennoniaLightSession CreateSession(object streamer)
        {
            // serverName comes back as the start report's resource and ProgId appears under its
            // tags, as E2 checks.
            var tags = new Dictionary<string, string> { { "serverName", "media.example" }, { "ProgId", "42" } };
            // Returns null when the streamer already has a session, as E2 shows.
            return host.Ui(() => LivePass.createMonitoringSession(streamer, "Nyheter", tags, null));
        }

        // E1
        [Fact]
        public void Init_fetches_the_configuration_loads_the_module_and_reports_ready()
        {
            Init();

            var note = NextNote();
            Assert.Equal(0, note.code);
            Assert.Equal("Fennonia LivePass is ready", note.message);
            Assert.True(host.Ui(() => LivePass.ready));
            // Single proves that init fetched the configuration exactly once with this customer in
            // the query.
            var config = server.RecordsFor("/fennonia/livepass.xml").Single(r => r.Query.Contains("cust=" + customer));
            // The version in the query is the same one that stats reports as LivePass.version.
            Assert.Contains("ver=2.17.0.37266", config.Query);
            // The module is downloaded from the service URL's host.
            Assert.Equal("monitor.example", server.RecordsFor("/fennonia/LivePassModule.dll").Last().Host);
        }

        // E2
        [Fact]
        public void A_session_is_created_found_refused_for_the_same_streamer_and_cleaned_up()
        {
            InitReady();
            var streamer = new object();

            var session = CreateSession(streamer);

            Assert.NotNull(session);
            Assert.Same(session, host.Ui(() => LivePass.getMonitoringSession(streamer)));
            // A second create for the same streamer is refused even with a different objectId.
            Assert.Null(host.Ui(() => LivePass.createMonitoringSession(streamer, "Sport", null, null)));
            var start = WaitReport("start");
            Assert.Equal(session.id, start.GetProperty("session").GetInt32());
            Assert.Equal("media.example", start.GetProperty("resource").GetString());
            Assert.Equal("42", start.GetProperty("tags").GetProperty("ProgId").GetString());
            // Only the presence of joinStartTime is checked, because its value is a time.
            Assert.True(start.GetProperty("options").TryGetProperty("joinStartTime", out _));

            host.Ui(() => LivePass.cleanupMonitoringSession(streamer));

            Assert.Null(host.Ui(() => LivePass.getMonitoringSession(streamer)));
            WaitReport("state", state: "stopped");
            // Cleaning up one session yields a state report and then an end report, both with the
            // state stopped.
            WaitReport("end", state: "stopped");
            // The module no longer holds the session: it says so through the loader's callback.
            host.Ui(() => session.pauseMonitor());
            var note = NextNote();
            Assert.Equal(FennoniaNotification.ERROR_ARGUMENT, note.code);
            Assert.Contains(session.id.ToString(), note.message);
        }

        // E2
        [Fact]
        public void Session_calls_reach_the_module_and_its_reports_reach_the_server()
        {
            InitReady();
            var streamer = new object();
            var session = CreateSession(streamer);
            var chosen = new ConcurrentQueue<string>();

            // The five calls run in one UI callback and in this order, so the module sees pause,
            // then a start that resumes from paused, then error, resource choice and stop.
            host.Ui(() =>
            {
                session.pauseMonitor();
                session.startMonitor(streamer, "media.example");
                session.reportError(FennoniaLightSession.ERROR_STREAMING_FAILURE);
                // The chooser gets the session id, an index and a resource, which here gives "<id>
                // 0 media.example" for the one resource.
                session.selectResource((id, index, resource) => chosen.Enqueue(id + " " + index + " " + resource));
                session.stopMonitor();
            });

            Assert.Equal("paused", WaitReport("state", state: "paused").GetProperty("state").GetString());
            // A resumed session reports state monitoring with "from" set to "paused".
            Assert.Equal("paused", WaitReport("state", state: "monitoring").GetProperty("from").GetString());
            Assert.Equal("ERROR_STREAMING_FAILURE", WaitReport("error").GetProperty("error").GetString());
            Assert.Equal("media.example", WaitReport("resource").GetProperty("resource").GetString());
            WaitReport("state", state: "stopped");
            // Exactly one choice is made.
            Assert.Equal(new[] { session.id + " 0 media.example" }, chosen.ToArray());
        }

        // E2: the loader posts a body as a module's report does
        [Fact]
        public void A_DataLoader_post_sends_its_body_and_hands_back_the_answer()
        {
            // The body holds only the customer, so the exact body can be found among the server's
            // records.
            var body = "{\"customer\":\"" + customer + "\"}";
            var answers = new ConcurrentQueue<string>();

            // The loader posts without init. Its callback gets a null exception on success, and
            // then the response is read as a string; on failure the exception's message is queued
            // instead, so the test thread can wait on the queue.
            host.Ui(() => new DataLoader(ServiceUrl + "/livepass.report", (e, loader) => answers.Enqueue(e == null ? loader.Response.ToStr() : e.Message), DataLoadable.FromString(body), null));

            Assert.True(host.WaitFor(() => answers.Count > 0), "no answer");
            Assert.Equal("OK", answers.Single());
            Assert.Contains(server.RecordsFor("/fennonia/livepass.report"), r => r.Body == body);
        }

        // E3
        [Fact]
        public void Metrics_events_measurements_and_states_reach_the_module()
        {
            InitReady();

            host.Ui(() =>
            {
                var metrics = LivePass.metrics;
                // States set here are attached to the events and measurements sent after them; Zap
                // and bandwidth both carry screen=full.
                metrics.setState(new Dictionary<string, string> { { "screen", "full" } });
                metrics.sendEvent("Zap", new Dictionary<string, string> { { "channel", "2" } });
                metrics.sendMeasurement("bandwidth", null, 1500);
                // sendEvent2's dictionary is merged into the states, so Seek carries both
                // quality=HD and the screen=full set earlier.
                metrics.sendEvent2("Seek", new Dictionary<string, string> { { "quality", "HD" } }, null, new Dictionary<string, int> { { "ms", 80 } });
            });

            // Global metrics reports carry the objectId "c3.global".
            var zap = WaitReport("event", "c3.global");
            Assert.Equal("Zap", zap.GetProperty("name").GetString());
            Assert.Equal("full", zap.GetProperty("states").GetProperty("screen").GetString());
            Assert.Equal("2", zap.GetProperty("attributes").GetProperty("channel").GetString());
            var bandwidth = WaitReport("measurement", "c3.global");
            Assert.Equal(1500, bandwidth.GetProperty("value").GetDouble());
            Assert.Equal("full", bandwidth.GetProperty("states").GetProperty("screen").GetString());
            // Seek is found by name across all reports rather than by type, and ToString reads the
            // name without requiring a string value.
            Assert.True(host.WaitFor(() => Reports().Any(r => r.GetProperty("name").ToString() == "Seek")));
            var seek = Reports().Single(r => r.GetProperty("name").ToString() == "Seek");
            Assert.Equal("HD", seek.GetProperty("states").GetProperty("quality").GetString());
            Assert.Equal("full", seek.GetProperty("states").GetProperty("screen").GetString());
            Assert.Equal(80, seek.GetProperty("measurements").GetProperty("ms").GetInt32());
        }

        // E4
        [Fact]
        public void Stats_hold_the_version_the_configuration_and_the_modules_sessions_and_traces_toggle()
        {
            InitReady();
            var session = CreateSession(new object());

            // Stats is a dictionary from string keys to string values, taken once on the UI
            // thread.
            var stats = host.Ui(() => LivePass.stats);
            Assert.Equal("2.17.0.37266", stats["LivePass.version"]);
            Assert.Equal("loaded", stats["LivePassConfigLoader.state"]);
            Assert.Equal("http://monitor.example/fennonia/LivePassModule.dll", stats["LivePassConfigLoader.moduleUrls"]);
            Assert.Equal("2.17.0.37266", stats["LivePassModule.loaderVersion"]);
            // The count is two with one created session; the cleanup test shows the module also
            // ends a c3.global session.
            Assert.Equal("2", stats["LivePassModule.sessions"]);
            // A session's entry reads "<objectId> <state> <resource>".
            Assert.Equal("Nyheter monitoring media.example", stats["LivePassModule.session." + session.id]);
            Assert.Equal("off", stats["LivePassModule.traces"]);

            // Turning traces on also sets BrariNo.Trace.traceToConsole, a static, so the test
            // switches it off again before it ends.
            host.Ui(() => LivePass.toggleTraces(true));

            Assert.Equal("on", host.Ui(() => LivePass.stats)["LivePassModule.traces"]);
            Assert.True(BrariNo.Trace.traceToConsole);
            host.Ui(() => LivePass.toggleTraces(false));
            Assert.False(BrariNo.Trace.traceToConsole);
        }

        // E4
        [Fact]
        public void Cleanup_ends_every_session_and_leaves_the_library_not_ready()
        {
            InitReady();
            var streamer = new object();
            CreateSession(streamer);

            // Dispose runs cleanup once more after this test.
            host.Ui(() => LivePass.cleanup());

            Assert.False(host.Ui(() => LivePass.ready));
            Assert.Null(host.Ui(() => LivePass.getMonitoringSession(streamer)));
            WaitReport("end", state: "stopped");
            // Cleanup ends the global c3.global session as well as the streamer's session.
            WaitReport("end", "c3.global");
        }

        // E5
        [Fact]
        public void ReportError_pings_the_service_with_uuid_version_customer_and_message()
        {
            InitReady();

            // The message ends with the customer, so Pings can pick out this test's ping.
            host.Ui(() => Utils.ReportError("boom " + customer));

            Assert.True(host.WaitFor(() => Pings().Count > 0));
            // ParseQueryString decodes the query; d carries the message with "Error:" in front.
            var ping = HttpUtility.ParseQueryString(server.RecordsFor("/fennonia/ping.ping").Last(r => r.Query.Contains(customer)).Query);
            // The uuid must parse as an unsigned number above zero.
            Assert.True(uint.Parse(ping["uuid"]) > 0);
            Assert.Equal("2.17.0.37266", ping["ver"]);
            Assert.Equal(customer, ping["cust"]);
            Assert.Equal("Error:boom " + customer, ping["d"]);
        }

        List<string> Pings()
        {
            // Returns this customer's ping messages, in the order the server recorded them.
            return server.RecordsFor("/fennonia/ping.ping")
                .Select(r => HttpUtility.ParseQueryString(r.Query)["d"])
                .Where(d => d != null && d.EndsWith(customer))
                .ToList();
        }

        // Rules: init states
        [Fact]
        public void Init_that_cannot_fetch_the_configuration_gives_10_and_is_not_ready()
        {
            // No configuration is served under /nowhere, so the fetch fails with
            // ERROR_LOAD_CONFIGURATION (10). Afterwards the library is neither ready nor pending,
            // which lets init run again.
            Init("http://monitor.example/nowhere");

            var note = NextNote();
            Assert.Equal(FennoniaNotification.ERROR_LOAD_CONFIGURATION, note.code);
            Assert.StartsWith("Error loading module:", note.message);
            Assert.False(host.Ui(() => LivePass.ready));
            Assert.False(host.Ui(() => LivePass.pending));
        }

        [Fact]
        public void Init_whose_module_cannot_be_loaded_gives_11_and_is_not_ready()
        {
            // The configuration under this path names NoSuchModule.dll; the loader requests it, as
            // the last assert shows, and reports ERROR_LOAD_MODULE (11).
            Init("http://monitor.example/fennonia-nomodule");

            Assert.Equal(FennoniaNotification.ERROR_LOAD_MODULE, NextNote().code);
            Assert.False(host.Ui(() => LivePass.ready));
            Assert.NotEmpty(server.RecordsFor("/fennonia-nomodule/NoSuchModule.dll"));
        }

        [Fact]
        public void Init_reads_a_configuration_that_comes_a_line_at_a_time_to_its_end()
        {
            server.State.ConfigSlow = true;
            try
            {
                InitReady();
            }
            finally
            {
                server.State.ConfigSlow = false;
            }
        }

        [Fact]
        public void Init_whose_stored_module_fails_before_the_configuration_comes_gives_11()
        {
            // as a session that loaded this service's module left it; the service no longer serves it
            var service = "http://monitor.example/fennonia-nomodule?run=" + customer;
            host.Ui(() =>
            {
                // lastSwfUrls maps a service URL to the module URL stored for it, with an empty
                // dictionary when nothing is stored.
                var last = (Dictionary<string, string>)PersistentConfig.SafeGetPropElse("lastSwfUrls", new Dictionary<string, string>());
                last[service] = "http://monitor.example/fennonia-nomodule/NoSuchModule.dll";
                PersistentConfig.SetProperty("lastSwfUrls", last);
            });
            // With a slow configuration, the stored module is tried and fails first, so error 11
            // comes before the configuration has arrived.
            server.State.ConfigSlow = true;
            try
            {
                Init(service);

                Assert.Equal(FennoniaNotification.ERROR_LOAD_MODULE, NextNote().code);
            }
            finally
            {
                server.State.ConfigSlow = false;
            }
        }

        [Fact]
        public void Init_takes_the_uuid_stored_in_an_earlier_session()
        {
            host.Ui(() =>
            {
                Uuid.SetUuid(new uint[] { 7, 8, 9, 10 });
                // Cleanup drops the in-memory uuid, so the init below must read back the stored
                // one.
                Uuid.Cleanup(); // the plug-in starts again
            });

            InitReady();

            Assert.Equal(new uint[] { 7, 8, 9, 10 }, host.Ui(() => Uuid.uuid));
        }

        [Fact]
        public void Init_is_ignored_while_pending_or_ready_and_runs_again_after_an_error()
        {
            host.Ui(() =>
            {
                LivePass.init("http://monitor.example/nowhere", customer, n => notes.Enqueue(n));
                // The first init is still pending, so this one is ignored; the next assert proves
                // it fetched no /fennonia configuration.
                LivePass.init(ServiceUrl, customer, n => notes.Enqueue(n));
            });
            Assert.Equal(FennoniaNotification.ERROR_LOAD_CONFIGURATION, NextNote().code);
            Assert.DoesNotContain(server.RecordsFor("/fennonia/livepass.xml"), r => r.Query.Contains(customer));

            // After the error, init runs in full and reaches ready.
            InitReady();
            // Init while ready is ignored: 300 ms later there is no notification and there is
            // still only one configuration fetch for this customer.
            Init();

            host.Wait(300);
            Assert.True(notes.IsEmpty);
            Assert.Single(server.RecordsFor("/fennonia/livepass.xml"), r => r.Query.Contains(customer));
            Assert.True(host.Ui(() => LivePass.ready));
        }

        [Fact]
        public void Session_calls_made_before_ready_reach_the_module_once_it_is_ready()
        {
            var tags = new Dictionary<string, string> { { "serverName", "media.example" } };
            var pending = host.Ui(() =>
            {
                LivePass.init(ServiceUrl, customer, n => notes.Enqueue(n));
                // Before ready, createMonitoringSession still returns a session, and its calls are
                // held until the module is ready.
                var session = LivePass.createMonitoringSession(new object(), "Nyheter", tags, null);
                session.reportError(FennoniaLightSession.ERROR_CONNECTION_FAILURE);
                return LivePass.pending;
            });
            Assert.True(pending);

            Assert.Equal(0, NextNote().code);
            // The held start and error reach the server only after the ready notification.
            WaitReport("start");
            Assert.Equal("ERROR_CONNECTION_FAILURE", WaitReport("error").GetProperty("error").GetString());
        }

        // Rules: ping spacing
        [Fact]
        public void Pings_are_a_second_apart_at_most_three_a_minute_and_not_queued_twice()
        {
            InitReady();
            // Arrival times are taken when the test thread sees a new record, with polling every
            // 20 ms over 3.5 s, so they measure when pings were seen, not when they were sent.
            var clock = Stopwatch.StartNew();
            var arrivals = new List<long>();

            host.Ui(() =>
            {
                // The second "b" is a duplicate and is not queued; the limit of three a minute
                // leaves "d" outstanding.
                foreach (var m in new[] { "a", "b", "b", "c", "d" }) Utils.ReportError(m + " " + customer);
            });
            while (clock.ElapsedMilliseconds < 3500)
            {
                while (arrivals.Count < Pings().Count) arrivals.Add(clock.ElapsedMilliseconds);
                Thread.Sleep(20);
            }

            // Splitting at the space drops the customer suffix from each message.
            Assert.Equal(new[] { "Error:a", "Error:b", "Error:c" }, Pings().Select(d => d.Split(' ')[0]));
            // Gaps of at least 900 ms leave room for the 20 ms polling error around the one-second
            // spacing.
            Assert.True(arrivals[1] - arrivals[0] >= 900 && arrivals[2] - arrivals[1] >= 900, string.Join(",", arrivals));
            // The outstanding ping is kept as its URL-encoded d parameter.
            Assert.Equal(new[] { "d=" + Utils.UrlEncodeString("Error:d " + customer) }, host.Ui(() => Ping.TESTAPI_outstandingPings.ToArray()));
        }
    }
}
