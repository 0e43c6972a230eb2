using System;
using System.Windows;
using System.Windows.Controls;
using Obnoria.Data;
using Obnoria.Data.oldAndBad;
using Obnoria.Model;
using Settings = Obnoria.Model.Settings;
using Silverlight.Hosting;
using StandIn.Server;
using TestSupport;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obnoria.Data.Tests
{
    /// <summary>The plainest plug-in application: the data layer runs on its UI thread.</summary>
    public class TestApp : Application
    {
        public TestApp()
        {
            Startup += (s, e) => RootVisual = new Grid();
        }
    }

    /// <summary>A plug-in on the UI thread with the player settings loaded from the TV site, signed out.</summary>
    public abstract class PluginTest
    {
        public const string SettingsUrl = "http://webtv.example/webtv/obnoria/sl/settings.do?referrer={0}";
        public const string PageUrl = "http://page.example/tv";

        protected readonly StandInServer server = Backend.Server;
        protected readonly PluginHost host = PluginHost.Start(typeof(TestApp), null);

        protected PluginTest()
        {
            server.State.Logout();
            if (host.Ui(() => Settings.Global) == null) LoadSettings(SettingsUrl);
        }

        /// <summary>Starts something on the UI thread and waits for the result it hands to done.</summary>
        protected T Await<T>(Action<Action<T>> start, string what = "result") where T : class
        {
            T result = null;
            host.Ui(() => start(r => result = r));
            Assert.True(host.WaitFor(() => result != null), "no " + what);
            return result;
        }

        /// <summary>Loads settings through SettingsLoader: the settings object, or the load error.</summary>
        protected object LoadSettings(string url)
        {
            return Await<object>(done =>
            {
                SettingsLoadedEvent loaded = null;
                EventHandler<Microsoft.SilverlightMediaFramework.SimpleEventArgs<Exception>> failed = null;
                loaded = (s, settings) => { SettingsLoader.OnSettingsLoaded -= loaded; SettingsLoader.OnSettingsLoadError -= failed; done(settings); };
                failed = (s, e) => { SettingsLoader.OnSettingsLoaded -= loaded; SettingsLoader.OnSettingsLoadError -= failed; done(e.Result); };
                SettingsLoader.OnSettingsLoaded += loaded;
                SettingsLoader.OnSettingsLoadError += failed;
                var fresh = new Settings();
                fresh.ApplySettingsSource(url, PageUrl);
                SettingsLoader.LoadSettings(fresh);
            }, "settings");
        }

        /// <summary>Signs in through the player's own login service.</summary>
        protected LoginResult SignIn(string username, string password)
        {
            return Await<LoginCompletedEventArgs>(done =>
            {
                var login = new WebtvLoginService();
                login.OnLoginCompleted += (s, e) => done(e);
                login.Login(username, password, false);
            }, "login").Result;
        }
    }
}
