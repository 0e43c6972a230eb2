// Stand-in for Silverlight's application model (System.Windows): the Application with its
// startup, exit and unhandled-exception events and its root visual, the plug-in host's content
// (full screen, size) and settings, Deployment, AssemblyPart and Analytics.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;

// the media framework stand-in builds its elements on the runtime's internals (tree, clock, host)
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MediaFramework")]

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public sealed class StartupEventArgs : EventArgs
    {
        internal StartupEventArgs(IDictionary<string, string> initParams)
        {
            InitParams = initParams;
        }

        public IDictionary<string, string> InitParams { get; private set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        static Application current;
        UIElement rootVisual;
        ResourceDictionary resources;

        public Application()
        {
            current = this;
            Host = new SilverlightHost();
        }

        public static Application Current
        {
            get { return current; }
        }

        public SilverlightHost Host { get; private set; }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        public bool IsRunningOutOfBrowser
        {
            // Always false in this stub, unlike Silverlight, which gives true for an application
            // installed and run out of the browser.
            get { return false; }
        }

        /// <summary>Set once, as in the plug-in; the tree joins the live tree and is loaded.</summary>
        public UIElement RootVisual
        {
            get { return rootVisual; }
            set
            {
                if (rootVisual != null) throw new InvalidOperationException("The root visual is already set.");
                rootVisual = value;
                var fe = value as FrameworkElement;
                if (fe == null) return;
                fe.Attach();
                Host.Content.Resized += (s, e) => Arrange();
                Dispatcher.UI.Post(Arrange);
            }
        }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Gives the root visual the plug-in's size (again when it goes full screen).</summary>
        void Arrange()
        {
            var fe = rootVisual as FrameworkElement;
            if (fe != null) fe.ArrangeTree(new Size(Host.Content.ActualWidth, Host.Content.ActualHeight));
        }

        /// <summary>Builds the component's tree from the XAML embedded beside it.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlReaderContext.LoadComponent(component, resourceLocator);
        }

        internal void RaiseStartup(IDictionary<string, string> initParams)
        {
            var handler = Startup;
            if (handler != null) handler(this, new StartupEventArgs(initParams));
        }

        internal void RaiseExit()
        {
            var handler = Exit;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>Gives an exception from the UI thread to the application; true when it handled it.</summary>
        internal bool RaiseUnhandledException(Exception e)
        {
            var handler = UnhandledException;
            if (handler == null) return false;
            var args = new ApplicationUnhandledExceptionEventArgs(e, false);
            handler(this, args);
            return args.Handled;
        }

        /// <summary>Forgets the running application (the host starts a new one).</summary>
        internal static void Reset()
        {
            current = null;
        }
    }

    public sealed class Deployment : DependencyObject
    {
        static readonly Deployment current = new Deployment();

        public static Deployment Current
        {
            get { return current; }
        }
    }

    public class AssemblyPart : DependencyObject
    {
        public string Source { get; set; }

        public Assembly Load(Stream assemblyStream)
        {
            var buffer = new MemoryStream();
            assemblyStream.CopyTo(buffer);
            return Assembly.Load(buffer.ToArray());
        }
    }

    /// <summary>The process's processor use, averaged since the last reading.</summary>
    public class Analytics
    {
        TimeSpan lastCpu;
        DateTime lastTime;

        public Analytics()
        {
            lastCpu = Process.GetCurrentProcess().TotalProcessorTime;
            lastTime = DateTime.UtcNow;
        }

        public float AverageProcessLoad
        {
            get { return Sample(); }
        }

        public float AverageProcessorLoad
        {
            get { return Math.Min(100f, Sample() * Environment.ProcessorCount); }
        }

        float Sample()
        {
            var cpu = Process.GetCurrentProcess().TotalProcessorTime;
            var now = DateTime.UtcNow;
            var wall = (now - lastTime).TotalMilliseconds;
            float load = wall <= 0 ? 0f : (float)((cpu - lastCpu).TotalMilliseconds / wall / Environment.ProcessorCount * 100.0);
            lastCpu = cpu;
            lastTime = now;
            return Math.Max(0f, Math.Min(100f, load));
        }
    }

    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }
}

namespace System.Windows.Interop
{
    public sealed class SilverlightHost
    {
        internal SilverlightHost()
        {
            Content = new Content();
            Settings = new Settings();
        }

        public Content Content { get; private set; }
        public Settings Settings { get; private set; }
        public Uri Source { get { return Silverlight.Hosting.BrowserPage.Current.DocumentUri; } }
        /// <summary>
        /// A fixed value here, unlike Silverlight, which gives the background the hosting page set
        /// for the plug-in.
        /// </summary>
        public string Background { get { return "White"; } }
    }

    public sealed class Content
    {
        bool fullScreen;
        readonly Size embedded;

        internal Content()
        {
            embedded = Silverlight.Hosting.BrowserPage.Current.PluginSize;
            ActualWidth = embedded.Width;
            ActualHeight = embedded.Height;
        }

        public double ActualWidth { get; internal set; }
        public double ActualHeight { get; internal set; }
        public FullScreenOptions FullScreenOptions { get; set; }

        public bool IsFullScreen
        {
            get { return fullScreen; }
            set
            {
                if (fullScreen == value) return;
                fullScreen = value;
                // Full screen gives a fixed 1920 by 1080 here, unlike Silverlight, which takes the
                // size of the screen the plug-in is on.
                ActualWidth = value ? 1920 : embedded.Width;
                ActualHeight = value ? 1080 : embedded.Height;
                var handler = FullScreenChanged;
                if (handler != null) handler(this, EventArgs.Empty);
                var resized = Resized;
                if (resized != null) resized(this, EventArgs.Empty);
            }
        }

        public event EventHandler FullScreenChanged;
        public event EventHandler Resized;
    }

    public sealed class Settings
    {
        internal Settings()
        {
            // Always true here, unlike Silverlight, which follows the hosting page's
            // enableHtmlAccess setting.
            EnableHTMLAccess = true;
        }

        public bool EnableHTMLAccess { get; internal set; }
    }

    [Flags]
    public enum FullScreenOptions
    {
        None = 0,
        StaysFullScreenWhenUnfocused = 1
    }
}

namespace System.ComponentModel
{
    using System.Windows;

    public static class DesignerProperties
    {
        public static bool GetIsInDesignMode(DependencyObject element)
        {
            // Always false here, unlike Silverlight, which gives true while the element is shown
            // in a designer.
            return false;
        }
    }
}
