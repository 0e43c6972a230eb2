// The example host: does the browser's part for a Silverlight program. It loads the program's
// assembly and App class, hands it the init params and the page URL, sends its web requests to
// the stand-in server (as proxy), prints the screen as text and every call into page script, and
// reads input lines:
//   show | click <name or text> | type <name> <text> | key [ctrl+][alt+][shift+]<Key>
//   enter <name> | leave <name> | select <name> <index or text> | call <Object>.<Method> [args]
//   wait <seconds> | quit
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace Silverlight.Hosting
{
    public static class Program
    {
        /// <summary>An argument as page script passes it: a number, a boolean or a string.</summary>
        static object ScriptValue(string text)
        {
            int integer;
            double number;
            bool flag;
            // Page script has one number type and passes strings as strings. Here a whole number
            // comes as int, any other number as double, and true or false as bool, so the strings
            // 42 and true can't be passed as strings. Because call splits its line on spaces, a
            // string that holds a space can't be passed either.
            if (int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out integer)) return integer;
            if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number)) return number;
            if (bool.TryParse(text, out flag)) return flag;
            return text;
        }

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Host <program.dll> [--server http://127.0.0.1:8080] [--page URL] [--init key=value,key=value] [--size 640x360] [--storage folder]");
                return 2;
            }
            var path = Path.GetFullPath(args[0]);
            var options = new Dictionary<string, string>();
            for (int i = 1; i + 1 < args.Length; i += 2) options[args[i].TrimStart('-')] = args[i + 1];

            var folder = Path.GetDirectoryName(path);
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                var candidate = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
            };
            var assembly = Assembly.LoadFrom(path);
            var appType = assembly.GetTypes().First(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract);

            string server;
            PluginHost.UseServer(new Uri(options.TryGetValue("server", out server) ? server : "http://127.0.0.1:8080"));
            var initParams = new Dictionary<string, string>();
            string init;
            if (options.TryGetValue("init", out init))
                foreach (var pair in init.Split(',').Where(p => p.Contains("=")))
                    initParams[pair.Substring(0, pair.IndexOf('=')).Trim()] = pair.Substring(pair.IndexOf('=') + 1).Trim();
            string page, storage, size;
            options.TryGetValue("storage", out storage);
            var browserPage = new BrowserPage();
            if (options.TryGetValue("page", out page)) browserPage.DocumentUri = new Uri(page);
            if (options.TryGetValue("size", out size))
                browserPage.PluginSize = new Size(double.Parse(size.Split('x')[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(size.Split('x')[1], System.Globalization.CultureInfo.InvariantCulture));
            browserPage.Called += line => Console.WriteLine("page: " + line);

            var host = PluginHost.Start(appType, initParams, browserPage, storage);
            Console.WriteLine("started " + appType.FullName + " with " + string.Join(",", initParams.Select(p => p.Key + "=" + p.Value)));
            host.Wait(1500);
            Console.Write(host.Screen());

            string input;
            while ((input = Console.ReadLine()) != null)
            {
                var line = input.Trim();
                if (line == "" || line.StartsWith("#")) continue;
                var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                var command = words[0].ToLowerInvariant();
                Console.WriteLine("> " + line);
                try
                {
                    switch (command)
                    {
                        case "quit":
                            host.Exit();
                            Environment.Exit(0);
                            break;
                        case "show":
                            break;
                        case "wait":
                            host.Wait((int)(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture) * 1000));
                            break;
                        case "click":
                            host.Click(line.Substring(6).Trim());
                            break;
                        case "type":
                            host.Type(words[1], words.Length > 2 ? words[2] : "");
                            break;
                        case "key":
                            host.Key(words[1]);
                            break;
                        case "enter":
                            host.MouseEnter(words[1]);
                            break;
                        case "leave":
                            host.MouseLeave(words[1]);
                            break;
                        case "select":
                            host.Select(words[1], words[2]);
                            break;
                        case "call":
                            {
                                var rest = line.Substring(5).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                var target = rest[0].Split('.');
                                var result = host.Call(target[0], target[1], rest.Skip(1).Select(ScriptValue).ToArray());
                                if (result != null) Console.WriteLine("returned " + result);
                                break;
                            }
                        default:
                            Console.WriteLine("unknown command " + command);
                            continue;
                    }
                    host.Wait(300);
                    Console.Write(host.Screen());
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            host.Exit();
            Environment.Exit(0);
            return 0;
        }
    }
}
