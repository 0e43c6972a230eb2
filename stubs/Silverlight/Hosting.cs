// The browser's part around the Silverlight stand-in, for the example host and the tests:
// starts an application with its init params and page, runs work on the UI thread, prints
// the element tree as text and delivers the user's input (clicks, typing, keys, the mouse,
// calls from page script into the plug-in's scriptable objects).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Silverlight.Hosting
{
    public sealed class PluginHost
    {
        PluginHost()
        {
        }

        public Application Application { get; private set; }
        public BrowserPage Page { get; private set; }

        /// <summary>Sends every request the programs make through the server at that address (it answers every host by path).</summary>
        public static void UseServer(Uri server)
        {
            var proxy = new WebProxy(server);
            WebRequest.DefaultWebProxy = proxy;
            HttpClient.DefaultProxy = proxy;
        }

        /// <summary>Creates the application on the UI thread, then raises Startup with the init params.</summary>
        public static PluginHost Start(Type appType, IDictionary<string, string> initParams, BrowserPage page = null, string storageFolder = null)
        {
            var host = new PluginHost();
            host.Page = page ?? new BrowserPage();
            BrowserPage.Current = host.Page;
            if (storageFolder != null) Storage.Folder = storageFolder;
            Keyboard.Modifiers = ModifierKeys.None;
            Input.Reset();
            Dispatcher.UnhandledException -= current;
            current = host.OnUnhandled;
            Dispatcher.UnhandledException += current;
            host.Ui(() =>
            {
                Application.Reset();
                host.Application = (Application)Activator.CreateInstance(appType);
                host.Application.RaiseStartup(new Dictionary<string, string>(initParams ?? new Dictionary<string, string>()));
            });
            return host;
        }

        static Action<Exception> current;

        void OnUnhandled(Exception e)
        {
            bool handled = false;
            try
            {
                handled = Application != null && Application.RaiseUnhandledException(e);
            }
            catch (Exception inner)
            {
                e = inner;
            }
            if (handled) return;
            Console.Error.WriteLine("Unhandled: " + e);
        }

        public T Ui<T>(Func<T> f)
        {
            try
            {
                return Dispatcher.UI.Invoke(f);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public void Ui(Action a)
        {
            Ui<object>(() =>
            {
                a();
                return null;
            });
        }

        /// <summary>Waits until the condition (checked on the UI thread) holds; false on timeout.</summary>
        public bool WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < until)
            {
                if (Ui(condition)) return true;
                Thread.Sleep(20);
            }
            return Ui(condition);
        }

        /// <summary>Lets the UI thread run queued work for that long.</summary>
        public void Wait(int ms)
        {
            Thread.Sleep(ms);
            Ui(() => { });
        }

        public UIElement Root
        {
            get { return Ui(() => Application.RootVisual); }
        }

        /// <summary>The screen as text: one line per element shown, indented by depth.</summary>
        public string Screen()
        {
            return Ui(() => Hosting.Screen.Describe(Application.RootVisual));
        }

        /// <summary>The first shown element with that name, else the first whose text is that text.</summary>
        public FrameworkElement Find(string nameOrText)
        {
            return Ui(() => Hosting.Screen.Find(Application.RootVisual as FrameworkElement, nameOrText));
        }

        public T Find<T>(string name) where T : FrameworkElement
        {
            return Ui(() => Hosting.Screen.Descendants(Application.RootVisual as FrameworkElement).OfType<T>().FirstOrDefault(e => e.Name == name));
        }

        FrameworkElement Require(string target)
        {
            var e = Hosting.Screen.Find(Application.RootVisual as FrameworkElement, target);
            if (e == null) throw new InvalidOperationException("Nothing on screen is named or reads \"" + target + "\"");
            return e;
        }

        /// <summary>Clicks a button (or the element: the mouse button released on it).</summary>
        public void Click(string target)
        {
            Ui(() =>
            {
                var e = Require(target);
                var button = e as ButtonBase ?? Hosting.Screen.Ancestors(e).OfType<ButtonBase>().FirstOrDefault();
                Input.SetFocus(e);
                // Only MouseLeftButtonUp is raised, with no MouseLeftButtonDown before it, whereas
                // a real click in the Silverlight plug-in raises the down event first; the
                // button's Click comes from PerformClick, not from these mouse events.
                e.RaiseMouseLeftButtonUp(new MouseButtonEventArgs());
                if (button != null) button.PerformClick();
            });
        }

        /// <summary>Types text into a text or password box (replacing what it held), or into the box the element passes its focus to.</summary>
        public void Type(string target, string text)
        {
            Ui(() =>
            {
                Input.SetFocus(Require(target));
                var e = Input.Focused;
                // The text is set in one assignment, so no KeyDown or KeyUp is raised for its
                // characters, unlike typing in the Silverlight plug-in, which raises key events
                // for each key pressed.
                if (e is TextBox) ((TextBox)e).Text = text;
                else if (e is PasswordBox) ((PasswordBox)e).Password = text;
                else throw new InvalidOperationException(target + " takes no text");
            });
        }

        /// <summary>Chooses an item of a list or combo box by its index or its text.</summary>
        public void Select(string target, string item)
        {
            Ui(() =>
            {
                var selector = Require(target) as Selector;
                if (selector == null) throw new InvalidOperationException(target + " is not a list");
                int index;
                var items = selector.ShownItems;
                if (!int.TryParse(item, out index)) index = items.ToList().FindIndex(i => Convert.ToString(i, CultureInfo.CurrentCulture) == item);
                selector.SelectedIndex = index;
            });
        }

        /// <summary>Presses a key such as "ctrl+alt+I" on the focused element (or the root).</summary>
        public void Key(string spec)
        {
            Ui(() =>
            {
                var parts = spec.Split('+');
                var modifiers = ModifierKeys.None;
                foreach (var m in parts.Take(parts.Length - 1))
                {
                    var name = m.Trim().ToLowerInvariant();
                    if (name == "ctrl" || name == "control") modifiers |= ModifierKeys.Control;
                    else if (name == "alt") modifiers |= ModifierKeys.Alt;
                    else if (name == "shift") modifiers |= ModifierKeys.Shift;
                }
                var key = (Key)Enum.Parse(typeof(Key), parts.Last().Trim(), true);
                var target = Input.Focused ?? Application.RootVisual;
                Keyboard.Modifiers = modifiers;
                try
                {
                    // Only KeyUp reaches the target; in Silverlight a key press raises KeyDown
                    // before KeyUp, so handlers that listen to KeyDown never run here.
                    target.RaiseKeyUp(new KeyEventArgs(key));
                }
                finally
                {
                    Keyboard.Modifiers = ModifierKeys.None;
                }
            });
        }

        /// <summary>The mouse moves over the element: it enters the element and what the element shows.</summary>
        public void MouseEnter(string target)
        {
            MouseOver(target, true);
        }

        public void MouseLeave(string target)
        {
            MouseOver(target, false);
        }

        void MouseOver(string target, bool enter)
        {
            Ui(() =>
            {
                var e = Require(target);
                // MouseEnter or MouseLeave goes to the element and every descendant in one pass,
                // whether or not the pointer would cross them, where Silverlight raises it on each
                // element only as the pointer enters or leaves that element's own bounds.
                foreach (var x in new[] { e }.Concat(Hosting.Screen.Descendants(e)).ToList()) x.RaiseMouseEnter(enter);
            });
        }

        /// <summary>Page script calls a method of an object the plug-in registered (e.g. "Player").</summary>
        public object Call(string objectName, string method, params object[] args)
        {
            return Ui(() =>
            {
                var target = Page.GetRegistered(objectName);
                if (target == null) throw new InvalidOperationException("No scriptable object " + objectName);
                // Any public method with that name and argument count is a candidate, and those
                // whose parameter types match the arguments exactly most often come first;
                // Silverlight's HTML bridge lets script call only members marked ScriptableMember
                // or belonging to a type marked ScriptableType.
                var candidates = target.GetType().GetMethods().Where(m => m.Name == method && m.GetParameters().Length == args.Length)
                    .OrderByDescending(m => m.GetParameters().Select((p, i) => args[i] != null && p.ParameterType == args[i].GetType()).Count(exact => exact)).ToList();
                foreach (var m in candidates)
                {
                    object[] converted;
                    if (!TryConvert(args, m.GetParameters(), out converted)) continue;
                    try
                    {
                        return m.Invoke(target, converted);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw e.InnerException;
                    }
                }
                throw new InvalidOperationException("No method " + method + " taking " + args.Length + " arguments on " + objectName);
            });
        }

        static bool TryConvert(object[] args, ParameterInfo[] parameters, out object[] converted)
        {
            converted = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                var t = parameters[i].ParameterType;
                var s = args[i] as string;
                try
                {
                    if (args[i] == null || t == typeof(object) || t.IsInstanceOfType(args[i])) converted[i] = args[i];
                    else if (t == typeof(bool) && s != null) converted[i] = bool.Parse(s);
                    else if (s == null && t == typeof(string)) return false;
                    else if (t == typeof(int) && (s ?? Convert.ToString(args[i], CultureInfo.InvariantCulture)).Contains(".")) return false;
                    else converted[i] = Convert.ChangeType(args[i], t, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    return false;
                }
                catch (OverflowException)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Ends the application (Exit, then isolated storage is saved).</summary>
        public void Exit()
        {
            Ui(() =>
            {
                Application.RaiseExit();
                System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Save();
                System.IO.IsolatedStorage.IsolatedStorageSettings.SiteSettings.Save();
            });
        }
    }

    /// <summary>Focus, as the host moves it.</summary>
    public static class Input
    {
        public static UIElement Focused { get; private set; }

        internal static void Reset()
        {
            Focused = null;
        }

        internal static void SetFocus(UIElement element)
        {
            if (Focused == element) return;
            var old = Focused;
            Focused = element;
            if (old != null) old.RaiseFocus(false);
            if (element != null) element.RaiseFocus(true);
        }
    }

    /// <summary>Walks and prints the element tree.</summary>
    public static class Screen
    {
        public static IEnumerable<FrameworkElement> Descendants(FrameworkElement root)
        {
            if (root == null) yield break;
            foreach (var child in root.VisualChildren.OfType<FrameworkElement>())
            {
                yield return child;
                foreach (var d in Descendants(child)) yield return d;
            }
        }

        public static IEnumerable<FrameworkElement> Ancestors(FrameworkElement e)
        {
            for (var p = e.Parent as FrameworkElement; p != null; p = p.Parent as FrameworkElement) yield return p;
        }

        public static FrameworkElement RootOf(FrameworkElement e)
        {
            var top = e;
            foreach (var a in Ancestors(e)) top = a;
            return top;
        }

        /// <summary>Shown: not collapsed and not fully transparent.</summary>
        public static bool IsShown(FrameworkElement e)
        {
            for (var x = e; x != null; x = x.Parent as FrameworkElement)
            {
                if (x.Visibility == Visibility.Collapsed || x.Opacity == 0) return false;
            }
            return true;
        }

        public static FrameworkElement Find(FrameworkElement root, string nameOrText)
        {
            var all = new[] { root }.Concat(Descendants(root)).Where(e => e != null).ToList();
            return all.FirstOrDefault(e => e.Name == nameOrText && IsShown(e))
                ?? all.FirstOrDefault(e => e.Name == nameOrText)
                ?? all.FirstOrDefault(e => IsShown(e) && TextOf(e) == nameOrText && !(e is TextBox));
        }

        public static string TextOf(FrameworkElement e)
        {
            if (e is TextBlock) return ((TextBlock)e).Text;
            if (e is TextBox) return ((TextBox)e).Text;
            if (e is PasswordBox) return new string('*', ((PasswordBox)e).Password.Length);
            var content = e as ContentControl;
            if (content != null && content.Content is string) return (string)content.Content;
            return null;
        }

        public static string Describe(UIElement root)
        {
            var sb = new StringBuilder();
            var fe = root as FrameworkElement;
            if (fe != null) Describe(fe, 0, sb);
            return sb.ToString();
        }

        static void Describe(FrameworkElement e, int depth, StringBuilder sb)
        {
            if (e.Visibility == Visibility.Collapsed || e.Opacity == 0) return;
            bool show = !string.IsNullOrEmpty(e.Name) || e is Control && !(e is UserControl) || e is TextBlock || e is System.Windows.Controls.Image;
            var text = TextOf(e);
            if (e is TextBlock && string.IsNullOrEmpty(text) && string.IsNullOrEmpty(e.Name)) show = false;
            if (show)
            {
                sb.Append(new string(' ', depth * 2)).Append(e.GetType().Name);
                if (!string.IsNullOrEmpty(e.Name)) sb.Append('#').Append(e.Name);
                if (text != null) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
                var toggle = e as ToggleButton;
                if (toggle != null) sb.Append(toggle.IsChecked == true ? " [x]" : " [ ]");
                var control = e as Control;
                if (control != null && !control.IsEnabled) sb.Append(" (disabled)");
                var image = e as System.Windows.Controls.Image;
                var bitmap = image == null ? null : image.Source as System.Windows.Media.Imaging.BitmapImage;
                if (bitmap != null && bitmap.UriSource != null) sb.Append(" <").Append(bitmap.UriSource.OriginalString).Append('>');
                var selector = e as Selector;
                if (selector != null && selector.SelectedItem != null) sb.Append(" selected=").Append(selector.SelectedItem);
                var states = VisualStateManager.CurrentStates(e).ToList();
                if (states.Count > 0) sb.Append(" {").Append(string.Join(",", states)).Append('}');
                var extra = e as IDescribed;
                if (extra != null) sb.Append(' ').Append(extra.Describe());
                sb.Append('\n');
                depth++;
            }
            if (e is ContentControl && ((ContentControl)e).Content is string) return;
            foreach (var child in e.VisualChildren.OfType<FrameworkElement>()) Describe(child, depth, sb);
        }
    }

    /// <summary>Elements with more to show on screen than their text (a media element's state and position).</summary>
    public interface IDescribed
    {
        string Describe();
    }
}
