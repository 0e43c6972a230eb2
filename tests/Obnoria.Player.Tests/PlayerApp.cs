using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obnoria.Controls;
using Obnoria.Controls.Toolbox;
using Obnoria.Utilities.App;
using Silverlight.Hosting;
using TestSupport;
using Xunit;
using PlaybackState = Microsoft.SilverlightMediaFramework.Player.PlaybackState;
using Screen2 = Silverlight.Hosting.Screen;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obnoria.Player.Tests
{
    /// <summary>The shortest host application for the library's player: StandaloneInitializer sets it up from the init params.</summary>
    public class PlayerApp : Application
    {
        /// <summary>Another settings address for the next player (null: the player's own).</summary>
        public static string SettingsUrl;

        public PlayerApp()
        {
            Startup += (s, e) => RootVisual = new StandaloneInitializer().Apply(SettingsUrl == null ? new CompletePlayer() : new CompletePlayer(SettingsUrl, ""), e);
        }
    }

    /// <summary>A player started by the host with init params, and what page script saw.</summary>
    sealed class Player
    {
        public PluginHost Host { get; private set; }

        /// <summary>Starts the player on a page that asks for its log in the console (the player reads that once).</summary>
        public static Player Start(params string[] initParams)
        {
            var server = Backend.Server;
            var parameters = initParams.Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
            var page = new BrowserPage { DocumentUri = new Uri("http://www.example/player.html?logToConsole=true") };
            return new Player { Host = PluginHost.Start(typeof(PlayerApp), parameters, page) };
        }

        /// <summary>Waits for the player to be registered for page script (its settings may still be on their way).</summary>
        public Player Loaded()
        {
            Assert.True(WaitForCall("PlayerLoaded"), Screen);
            return this;
        }

        public object Script(string method, params object[] args)
        {
            return Host.Call("Player", method, args);
        }

        public string Text(string name)
        {
            return Host.Ui(() =>
            {
                var block = Host.Find<System.Windows.Controls.TextBlock>(name);
                return block == null || !Screen2.IsShown(block) ? null : block.Text;
            });
        }

        public bool IsShown(string name)
        {
            return Host.Ui(() =>
            {
                var element = Host.Find(name);
                return element != null && Screen2.IsShown(element);
            });
        }

        public PlaybackState State
        {
            get { return Host.Ui(() => Media.CurrentPlaybackState); }
        }

        public CompletePlayer Control
        {
            get { return Host.Ui(() => Host.Application.RootVisual as CompletePlayer); }
        }

        public CoreSmoothStreamingMediaElement Media
        {
            get { return Host.Find<CoreSmoothStreamingMediaElement>("MediaElement"); }
        }

        public bool WaitForCall(string call, int timeoutMs = 15000)
        {
            return Host.WaitFor(() => Host.Page.Calls.Any(c => c.StartsWith("callbackObj." + call)), timeoutMs);
        }

        public string Screen
        {
            get { return Host.Screen(); }
        }
    }
}
