// Stand-in for the programs' back-end servers, in one process on 127.0.0.1: the programs reach
// it as their HTTP proxy, so it answers every host the code names by the request's path (and,
// where two hosts share a path, by the host). Each part lives in its own file and reads plain
// data files under data/. Every request is recorded so a run can read what the programs sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace StandIn.Server
{
    /// <summary>One request as the server saw it.</summary>
    public sealed class Record
    {
        public string Method;
        public string Host;
        public string Path;
        public string Query;
        public string Body;
        public Dictionary<string, string> Headers;

        public override string ToString()
        {
            return Method + " http://" + Host + Path + Query + (string.IsNullOrEmpty(Body) ? "" : " " + Body);
        }
    }

    public sealed class StandInServer
    {
        readonly List<Record> records = new List<Record>();
        WebApplication app;

        StandInServer(string dataFolder)
        {
            DataFolder = dataFolder;
        }

        public string DataFolder { get; private set; }
        public ServerState State { get; private set; }
        public Uri Address { get; private set; }

        /// <summary>Everything requested so far.</summary>
        public List<Record> Records
        {
            get { lock (records) return records.ToList(); }
        }

        public List<Record> RecordsFor(string path)
        {
            return Records.Where(r => r.Path.EndsWith(path, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>Starts on that address (port 0: a free one) with the data files beside it.</summary>
        public static StandInServer Start(string url = "http://127.0.0.1:0")
        {
            var server = new StandInServer(Path.Combine(AppContext.BaseDirectory, "data"));
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                await server.RecordAsync(context);
                await next();
            });
            var state = server.State = new ServerState(server);
            Monitoring.Map(app, state);
            Statistics.Map(app, state);
            TvSite.Map(app, state);
            SignIn.Map(app, state);
            Billing.Map(app, state);
            MediaFiles.Map(app, state);
            app.MapFallback(context =>
            {
                context.Response.StatusCode = 404;
                return context.Response.WriteAsync("Not found: " + context.Request.Path);
            });
            app.StartAsync().GetAwaiter().GetResult();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            server.Address = new Uri(address.Replace("[::]", "127.0.0.1"));
            server.app = app;
            return server;
        }

        public void Stop()
        {
            app.StopAsync().GetAwaiter().GetResult();
        }

        async Task RecordAsync(HttpContext context)
        {
            var request = context.Request;
            string body = "";
            if (request.ContentLength > 0 || request.Method == "POST")
            {
                request.EnableBuffering();
                using (var reader = new StreamReader(request.Body, leaveOpen: true))
                    body = await reader.ReadToEndAsync();
                request.Body.Position = 0;
            }
            var record = new Record
            {
                Method = request.Method,
                Host = request.Host.Value,
                Path = request.Path.Value,
                Query = request.QueryString.Value,
                Body = body,
                Headers = request.Headers.ToDictionary(h => h.Key, h => h.Value.ToString(), StringComparer.OrdinalIgnoreCase)
            };
            lock (records) records.Add(record);
            if (Verbose) Console.WriteLine("server: " + record);
        }

        /// <summary>Print each request (the server program does).</summary>
        public static bool Verbose { get; set; }
    }

    /// <summary>What the parts share: the data folder and the records.</summary>
    public sealed partial class ServerState
    {
        readonly StandInServer server;

        internal ServerState(StandInServer server)
        {
            this.server = server;
        }

        public string Data(string relative)
        {
            return Path.Combine(server.DataFolder, relative);
        }

        /// <summary>The bitrate cap the rate-control collector answers (0: none).</summary>
        public ulong MaxBitrate { get; set; }

        /// <summary>While true the statistics collectors and the address lookup answer 503.</summary>
        public bool CollectorDown { get; set; }

        /// <summary>While true the TV site's settings answer 503.</summary>
        public bool SettingsDown { get; set; }

        /// <summary>While true the monitoring service sends its configuration a line at a time, 0.1 s apart (a slow link).</summary>
        public bool ConfigSlow { get; set; }
    }
}
