// Stand-in for Silverlight's System.Windows.Browser: the HTML page belongs to the host
// (Silverlight.Hosting.BrowserPage), which records every call the plug-in makes into page script.
using System;
using System.Collections.Generic;
using Silverlight.Hosting;

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static bool IsEnabled { get { return BrowserPage.Current.IsEnabled; } }
        public static HtmlDocument Document { get { return new HtmlDocument(); } }
        public static HtmlWindow Window { get { return new HtmlWindow(); } }
        public static HtmlElement Plugin { get { return new HtmlElement(); } }
        public static BrowserInformation BrowserInformation { get { return new BrowserInformation(); } }
        /// <summary>
        /// Always true in this stub, while Silverlight reports whether the plug-in's settings allow
        /// HTML pop-up windows.
        /// </summary>
        public static bool IsPopupWindowAllowed { get { return true; } }

        /// <summary>
        /// No member of HtmlPage here checks IsEnabled, unlike Silverlight, whose HTML bridge
        /// members throw InvalidOperationException when the bridge is disabled.
        /// </summary>
        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            BrowserPage.Current.Register(scriptKey, instance);
        }

        /// <summary>
        /// This stub always returns a new window and only records the call, unlike Silverlight,
        /// which can refuse the pop-up when the plug-in's settings or the browser do not allow it.
        /// </summary>
        public static HtmlWindow PopupWindow(Uri navigateToUri, string target, HtmlPopupWindowOptions options)
        {
            BrowserPage.Current.Record("window.open", navigateToUri.OriginalString, target,
                options == null ? "" : string.Format("left={0},top={1},width={2},height={3}", options.Left, options.Top, options.Width, options.Height));
            return new HtmlWindow();
        }
    }

    public class ScriptObject
    {
        /// <summary>
        /// Returns null without reaching any script, while Silverlight reads the property from the
        /// browser's script object.
        /// </summary>
        public virtual object GetProperty(string name)
        {
            return null;
        }

        /// <summary>
        /// Returns null and calls nothing, while Silverlight invokes the named script method and
        /// returns its result.
        /// </summary>
        public virtual object Invoke(string name, params object[] args)
        {
            return null;
        }
    }

    public class HtmlDocument : ScriptObject
    {
        public Uri DocumentUri { get { return BrowserPage.Current.DocumentUri; } }
    }

    public class HtmlWindow : ScriptObject
    {
        /// <summary>
        /// Only records the code and returns null, unlike Silverlight, which runs the code in the
        /// browser and returns its result.
        /// </summary>
        public object Eval(string code)
        {
            BrowserPage.Current.Record("eval", code);
            return null;
        }

        public void Navigate(Uri navigateToUri, string target, string targetFeatures)
        {
            BrowserPage.Current.Record("window.open", navigateToUri.OriginalString, target, targetFeatures);
        }
    }

    /// <summary>The plug-in's own object element; its properties are the page's script objects.</summary>
    public class HtmlElement : ScriptObject
    {
        public override object GetProperty(string name)
        {
            return BrowserPage.Current.GetScriptObject(name);
        }
    }

    public class BrowserInformation
    {
        public string Platform { get { return BrowserPage.Current.Platform; } }
        /// <summary>
        /// A fixed name, while Silverlight gives the browser's own application name.
        /// </summary>
        public string Name { get { return "Example host"; } }
    }

    public class HtmlPopupWindowOptions
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public static class HttpUtility
    {
        public static string UrlEncode(string s)
        {
            return System.Web.HttpUtility.UrlEncode(s);
        }

        public static string UrlDecode(string s)
        {
            return System.Web.HttpUtility.UrlDecode(s);
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class ScriptableTypeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public sealed class ScriptableMemberAttribute : Attribute
    {
    }
}

namespace Silverlight.Hosting
{
    using System.Reflection;
    using System.Windows.Browser;

    /// <summary>
    /// The host page around the plug-in: its address, the script objects it hands in
    /// (every function a page script defines answers), and a record of each call into it.
    /// </summary>
    public class BrowserPage
    {
        static BrowserPage current = new BrowserPage();
        readonly Dictionary<string, object> registered = new Dictionary<string, object>();
        readonly List<string> calls = new List<string>();

        public static BrowserPage Current
        {
            get { return current; }
            set { current = value; }
        }

        public BrowserPage()
        {
            DocumentUri = new Uri("http://localhost/player.html");
            IsEnabled = true;
            Platform = "Linux x86_64";
            ScriptObjectNames = new List<string> { "callbackObj" };
            PluginSize = new System.Windows.Size(640, 360);
        }

        public Uri DocumentUri { get; set; }
        /// <summary>The width and height the page gives the plug-in's object tag.</summary>
        public System.Windows.Size PluginSize { get; set; }
        public bool IsEnabled { get; set; }
        public string Platform { get; set; }
        /// <summary>Names of the script objects the page hands to the plug-in.</summary>
        public List<string> ScriptObjectNames { get; private set; }

        /// <summary>Raised for each call into page script (already formatted).</summary>
        public event Action<string> Called;

        public List<string> Calls
        {
            get { lock (calls) return new List<string>(calls); }
        }

        public void Record(string function, params object[] args)
        {
            var parts = new List<string>();
            foreach (var a in args ?? new object[0]) parts.Add(Format(a));
            var line = function + "(" + string.Join(", ", parts) + ")";
            lock (calls) calls.Add(line);
            var handler = Called;
            if (handler != null) handler(line);
        }

        static string Format(object a)
        {
            if (a == null) return "null";
            if (a is string) return "\"" + a + "\"";
            if (a is bool) return (bool)a ? "true" : "false";
            if (a.GetType().IsPrimitive || a is decimal) return Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture);
            var members = new List<string>();
            if (a is EventArgs)
                foreach (var p in a.GetType().GetProperties())
                    if (IsScriptable(p)) members.Add(p.Name + ": " + Format(p.GetValue(a)));
            return members.Count > 0 ? "{" + string.Join(", ", members) + "}" : a.GetType().Name;
        }

        /// <summary>Script sees a public member of a [ScriptableType] type and one marked [ScriptableMember].</summary>
        static bool IsScriptable(MemberInfo member)
        {
            return member.IsDefined(typeof(ScriptableMemberAttribute), true) || member.DeclaringType.IsDefined(typeof(ScriptableTypeAttribute), false);
        }

        /// <summary>The plug-in registers an object; the page attaches a handler to each of its scriptable events, which records the event with its sender and arguments.</summary>
        internal void Register(string key, object instance)
        {
            lock (registered) registered[key] = instance;
            foreach (var e in instance.GetType().GetEvents())
                if (IsScriptable(e))
                    e.AddEventHandler(instance, Delegate.CreateDelegate(e.EventHandlerType, new ScriptEventHandler(this, key + "." + e.Name), typeof(ScriptEventHandler).GetMethod("Raised")));
        }

        class ScriptEventHandler
        {
            readonly BrowserPage page;
            readonly string name;

            public ScriptEventHandler(BrowserPage page, string name)
            {
                this.page = page;
                this.name = name;
            }

            public void Raised(object sender, EventArgs e)
            {
                page.Record(name, sender, e);
            }
        }

        /// <summary>An object the plug-in registered with RegisterScriptableObject.</summary>
        public object GetRegistered(string key)
        {
            lock (registered)
            {
                object o;
                return registered.TryGetValue(key, out o) ? o : null;
            }
        }

        internal ScriptObject GetScriptObject(string name)
        {
            return ScriptObjectNames.Contains(name) ? new PageScriptObject(name) : null;
        }

        /// <summary>A page script object: its functions record their calls on the page the plug-in is in.</summary>
        class PageScriptObject : ScriptObject
        {
            readonly string name;

            public PageScriptObject(string name)
            {
                this.name = name;
            }

            public override object GetProperty(string property)
            {
                return new PageScriptObject(name + "." + property);
            }

            public override object Invoke(string method, params object[] args)
            {
                Current.Record(name + "." + method, args);
                return null;
            }
        }
    }
}
