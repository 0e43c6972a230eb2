using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Loader;
using System.Windows.Controls;
using Silverlight.Hosting;
using TestSupport;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Statistics.Tests
{
    /// <summary>One statistics program started by the host, and what it posted to the collectors.</summary>
    sealed class Player
    {
        public PluginHost Host { get; private set; }
        public string ClientId { get; private set; }

        static Player last;

        public static Player Start(Type app)
        {
            var server = Backend.Server;
            if (last != null) last.Quiet();
            // Each player gets its own copy of its program, so of its statics, as each plug-in has its own process.
            app = new AssemblyLoadContext(app.FullName).LoadFromAssemblyPath(app.Assembly.Location).GetType(app.FullName);
            var player = last = new Player { Host = PluginHost.Start(app, null) };
            string greeting = null;
            Assert.True(player.Host.WaitFor(() => (greeting = player.Info) != null && greeting.Contains("clientId: ")), "no greeting");
            player.ClientId = greeting.Substring(greeting.IndexOf("clientId: ") + 10).Trim();
            return player;
        }

        /// <summary>The last player is stopped, and its reporting has sent that, before the next player starts.</summary>
        void Quiet()
        {
            if (!Host.WaitFor(() => Posts("", "/receiveParams2.php").Any(f => f["event"] == "InitialInformation"), 5000)) return;
            Host.Click("Stop");
            Host.WaitFor(() => Posts("", "/logger/logScript.php").Any(f => f["playState"] == "Stopped"), 5000);
        }

        public string Info
        {
            get { return Host.Ui(() => ((TextBlock)Host.Find("infoBlock")).Text); }
        }

        /// <summary>The forms this client posted to the collector (or logger) path, in order.</summary>
        public List<Dictionary<string, string>> Posts(string host, string path)
        {
            return Backend.Server.RecordsFor(path)
                .Where(r => r.Host.StartsWith(host) && r.Body.Contains("clientId=" + ClientId))
                .Select(r => r.Body.Split('&').Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : ""))
                .ToList();
        }

        /// <summary>The address lookups the stand-in server has had on that host.</summary>
        static int Lookups(string host)
        {
            return Backend.Server.RecordsFor("/getIpAndAS.php").Count(r => r.Host == host);
        }

        /// <summary>Starts the program while its address lookup (on that host) fails, until it has asked twice.</summary>
        public static Player StartWhileTheLookupFails(Type app, string lookupHost)
        {
            var lookups = Lookups(lookupHost);
            Backend.Server.State.CollectorDown = true;
            try
            {
                var player = Start(app);
                Assert.True(player.Host.WaitFor(() => Lookups(lookupHost) >= lookups + 2), "the failed lookup was not asked again");
                return player;
            }
            finally
            {
                Backend.Server.State.CollectorDown = false;
            }
        }

        /// <summary>Waits for a post of that event and message to reach both the collector and the logger.</summary>
        public Dictionary<string, string> WaitForPost(string collector, string logger, string eventName, string message, int timeoutMs = 15000)
        {
            Func<string, string, Dictionary<string, string>> find = (host, path) =>
                Posts(host, path).LastOrDefault(f => f["event"] == eventName && f["eventMessage"] == message);
            Assert.True(Host.WaitFor(() => find(collector, "/receiveParams2.php") != null && find(logger, "/logger/logScript.php") != null, timeoutMs),
                "no " + eventName + " " + message + " posted to " + collector + " and " + logger);
            return find(collector, "/receiveParams2.php");
        }
    }
}
