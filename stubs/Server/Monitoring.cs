// Stand-in server part: the monitoring service (configuration, module, pings, reports).
// A service URL such as http://monitor.example/fennonia is answered by its path, whatever its host:
//   GET  <service>/livepass.xml       the configuration, data/monitoring/<service path>/livepass.xml
//                                     ({service} in it becomes the service URL asked for); none: 404;
//                                     a line at a time, 0.1 s apart, while ConfigSlow is set
//   GET  <service>/LivePassModule.dll the module (stubs/LivePassModule), from beside the server
//   GET  <service>/ping.ping          an error ping; POST <service>/livepass.report a module's report
// Every request is recorded by the server; pings and reports are answered "OK".
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class Monitoring
    {
        public static void Map(WebApplication app, ServerState state)
        {
            app.MapWhen(c => Is(c, "/livepass.xml"), a => a.Run(c => Configuration(c, state)));
            app.MapWhen(c => Is(c, "/LivePassModule.dll"), a => a.Run(c =>
            {
                c.Response.ContentType = "application/octet-stream";
                return c.Response.Body.WriteAsync(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "LivePassModule.dll"))).AsTask();
            }));
            app.MapWhen(c => Is(c, "/ping.ping") || Is(c, "/livepass.report"), a => a.Run(c => c.Response.WriteAsync("OK")));
        }

        static bool Is(HttpContext context, string file)
        {
            return context.Request.Path.Value.EndsWith(file, StringComparison.OrdinalIgnoreCase);
        }

        static Task Configuration(HttpContext context, ServerState state)
        {
            var path = context.Request.Path.Value;
            var service = path.Substring(0, path.Length - "/livepass.xml".Length);
            var file = state.Data(Path.Combine("monitoring", service.Trim('/'), "livepass.xml"));
            if (!File.Exists(file))
            {
                context.Response.StatusCode = 404;
                return context.Response.WriteAsync("No monitoring service at " + service);
            }
            context.Response.ContentType = "text/xml; charset=utf-8";
            var text = File.ReadAllText(file).Replace("{service}", "http://" + context.Request.Host + service);
            return state.ConfigSlow ? WriteSlowly(context, text) : context.Response.WriteAsync(text);
        }

        static async Task WriteSlowly(HttpContext context, string text)
        {
            foreach (var line in text.Split('\n'))
            {
                await context.Response.WriteAsync(line + "\n");
                await context.Response.Body.FlushAsync();
                await Task.Delay(100);
            }
        }
    }
}
