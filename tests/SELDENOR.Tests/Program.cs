using System;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using Silverlight.Hosting;
using TestSupport;
using Xunit;
using Screen = Silverlight.Hosting.Screen;
using PlaybackState = Microsoft.SilverlightMediaFramework.Player.PlaybackState;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SELDENOR.Tests
{
    /// <summary>The SELDENOR program started by the host through its App, with init params, on a page.</summary>
    sealed class Program
    {
        public PluginHost Host { get; private set; }

        static Program last;

        public static Program Start(params string[] initParams)
        {
            return StartAt(null, initParams);
        }

        /// <summary>The program on a page that gives the plug-in that size (else the page's default).</summary>
        public static Program StartAt(System.Windows.Size? size, params string[] initParams)
        {
            var server = Backend.Server;
            if (last != null) last.Quiet();
            Obnoria.Model.Settings.Global = null; // a page's plug-in starts without settings
            var parameters = initParams.Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
            var page = new BrowserPage { DocumentUri = new Uri("http://www.example/tv.html?logToConsole=true") };
            if (size.HasValue) page.PluginSize = size.Value;
            return last = new Program { Host = PluginHost.Start(typeof(SELDENOR.App), parameters, page) };
        }

        /// <summary>The program started with nobody signed in, on the server or in the player.</summary>
        public static Program SignedOut(params string[] initParams)
        {
            return SignedOutAt(null, initParams);
        }

        public static Program SignedOutAt(System.Windows.Size? size, params string[] initParams)
        {
            Backend.Server.State.Logout();
            Obnoria.Data.User.Global = null;
            return StartAt(size, initParams);
        }

        /// <summary>
        /// The players' statistics share one web client and one signal per process (the plug-in runs one
        /// player, and its statistics end with its page): the last player's statistics stop following its
        /// media, and their threads end once what they had queued is sent, before the next player starts.
        /// A last player whose statistics have not started yet (its playback starts later) gets a blank
        /// one, which starts no threads, so that they never start.
        /// </summary>
        void Quiet()
        {
            FieldInfo myIp = null;
            object last = null;
            var queue = Host.Ui(() =>
            {
                var field = typeof(SELDENOR.Controls.CompletePlayer).GetField("statisticsProcess", BindingFlags.NonPublic | BindingFlags.Instance);
                var statistics = Player == null ? null : field.GetValue(Player);
                if (statistics == null)
                {
                    if (Player != null) field.SetValue(Player, System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(field.FieldType));
                    return null;
                }
                var type = statistics.GetType();
                var media = type.GetField("_smoothPlayer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(statistics);
                foreach (var name in new[] { "DownloadTrackChanged", "CurrentStateChanged" })
                {
                    var ev = media.GetType().GetEvent(name);
                    ev.RemoveEventHandler(media, Delegate.CreateDelegate(ev.EventHandlerType, statistics, "_smoothPlayer_" + name));
                }
                type.GetField("alive", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(statistics, false);
                myIp = type.GetField("_myIp", BindingFlags.NonPublic | BindingFlags.Instance);
                last = statistics;
                ((System.Threading.AutoResetEvent)type.GetField("autoEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Set();
                return (System.Collections.ICollection)type.GetField("eventQ", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(statistics);
            });
            // its start asks for the address once, on the same web client
            if (queue != null) Host.WaitFor(() => queue.Count == 0 && (string)myIp.GetValue(last) != "", 5000);
        }

        public SELDENOR.Controls.CompletePlayer Player
        {
            get { return Host.Ui(() => Host.Application.RootVisual as SELDENOR.Controls.CompletePlayer); }
        }

        public Obnoria.Controls.Toolbox.CoreSmoothStreamingMediaElement Media
        {
            get { return Host.Find<Obnoria.Controls.Toolbox.CoreSmoothStreamingMediaElement>("MediaElement"); }
        }

        /// <summary>The media element's source ("" when it has none).</summary>
        public string Source
        {
            get { return Host.Ui(() => (Media.SmoothStreamingSource ?? Media.Source ?? new Uri("", UriKind.Relative)).OriginalString); }
        }

        public PlaybackState State
        {
            get { return Host.Ui(() => Media.CurrentPlaybackState); }
        }

        public bool WaitForCall(string call, int timeoutMs = 15000)
        {
            return Host.WaitFor(() => Host.Page.Calls.Any(c => c.StartsWith("callbackObj." + call)), timeoutMs);
        }

        public string Text(string name)
        {
            return Host.Ui(() =>
            {
                var block = Host.Find<TextBlock>(name);
                return block == null || !Screen.IsShown(block) ? null : block.Text;
            });
        }

        /// <summary>The text of the shown element of that name (null when none is shown).</summary>
        public string Shown(string name)
        {
            return Host.Ui(() => Screen.Descendants((System.Windows.FrameworkElement)Host.Root).Where(e => e.Name == name && Screen.IsShown(e)).Select(Screen.TextOf).FirstOrDefault());
        }

        /// <summary>True when an element of that name or text is shown.</summary>
        public bool Shows(string nameOrText)
        {
            return Host.Ui(() =>
            {
                var e = Host.Find(nameOrText);
                return e != null && Screen.IsShown(e);
            });
        }

        public object Script(string method, params object[] args)
        {
            return Host.Call("Player", method, args);
        }

        public string Calls
        {
            get { return string.Join("\n", Host.Page.Calls); }
        }
    }
}
