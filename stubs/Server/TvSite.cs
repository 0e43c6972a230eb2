// Stand-in server part: the TV site, from data/tv:
//   GET /webtv/obnoria/sl/settings.do      the player settings (settings.xml), for any host and referrer
//                                          (503 while a run has taken the settings down)
//   GET /webtv/obnoria/sl/playback.do      progId, itemId, bw, referrer: the playback details of that
//                                          programme (assets.xml), its status following the programme and
//                                          the signed-in user; streams only with OK
//   GET /webtv/obnoria/sl/items.do         progId: its timeline items (items/<progId>.xml)
//   GET /webtv/obnoria/sl/metadata.do      progId, itemId, suggestions: programme, item and suggestions
//   GET /webtv/obnoria/sl/sessionControl.do  "sessionLoggedOut" once the session was ended elsewhere
//   GET /webtv/obnoria/sl/log.do           progId: a playback view (recorded), answered "OK"
//   GET /webtv/obnoria/sl/channels.do      the channel menu (channels.xml)
//   GET /webtv/obnoria/sl/bwtest/<n>.wmv   the bandwidth test file: a plain media file of n bytes
// Times go out as dd.MM.yyyy HH:mm:ss in UTC.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class TvSite
    {
        const string TimeFormat = "dd.MM.yyyy HH:mm:ss";

        public static void Map(WebApplication app, ServerState state)
        {
            app.MapGet("/webtv/obnoria/sl/settings.do", () => state.SettingsDown ? Results.StatusCode(503) : Results.Text(File.ReadAllText(state.Data("tv/settings.xml")), "text/xml; charset=utf-8"));

            app.MapGet("/webtv/obnoria/sl/playback.do", (HttpContext context, int progId, string itemId) =>
                Answer.Xml(Playback(state, context, progId, Number(itemId))));

            app.MapGet("/webtv/obnoria/sl/items.do", (int progId) =>
            {
                var file = state.Data("tv/items/" + progId + ".xml");
                return File.Exists(file) ? Results.Text(File.ReadAllText(file), "text/xml; charset=utf-8") : Answer.Xml(new XElement("ProgramItems"));
            });

            app.MapGet("/webtv/obnoria/sl/metadata.do", (int progId, string itemId, string suggestions) =>
            {
                var asset = state.Asset(progId);
                if (asset == null) return Results.NotFound("No programme " + progId);
                return Answer.Xml(Metadata(state, asset, Item(state, progId, Number(itemId)), Number(suggestions)));
            });

            app.MapGet("/webtv/obnoria/sl/sessionControl.do", () => state.SessionEndedElsewhere ? "sessionLoggedOut" : "sessionActive");

            app.MapGet("/webtv/obnoria/sl/log.do", () => "OK");

            app.MapGet("/webtv/obnoria/sl/channels.do", () => Results.Text(File.ReadAllText(state.Data("tv/channels.xml")), "text/xml; charset=utf-8"));

            app.MapGet("/webtv/obnoria/sl/bwtest/{bytes:int}.wmv", (int bytes) =>
            {
                var file = Encoding.ASCII.GetBytes("bitrate=" + bytes * 8 + ";duration=1\n").ToList();
                while (file.Count < bytes) file.Add((byte)'.');
                return Results.File(file.Take(bytes).ToArray(), "video/x-ms-wmv");
            });
        }

        /// <summary>A number the player sent, 0 when empty or not a number (e.g. suggestions=False).</summary>
        static int Number(string text)
        {
            int number;
            return int.TryParse(text, out number) ? number : 0;
        }

        /// <summary>
        /// The status: NO_PROGRAM for an unknown programme; the programme's own fixed status if it has one;
        /// GEO_BLOCKED outside its countries; NOT_STARTED before its start; NOT_LOGGED_IN (access "login")
        /// without a signed-in user; NO_SUBSCRIPTION (access "subscription") unless the user is set to paid.
        /// </summary>
        internal static string Status(ServerState state, XElement asset, DateTime now)
        {
            if (asset == null) return "NO_PROGRAM";
            if (asset.Attribute("status") != null) return (string)asset.Attribute("status");
            var countries = (string)asset.Attribute("countries");
            if (countries != null && !countries.Split(',').Contains(state.CallerCountryCode)) return "GEO_BLOCKED";
            if (state.StartOf(asset) > now) return "NOT_STARTED";
            var user = state.SignedIn;
            switch ((string)asset.Attribute("access"))
            {
                case "login":
                    return user == null ? "NOT_LOGGED_IN" : "OK";
                case "subscription":
                    return user != null && state.IsPaid(user.Username) ? "OK" : "NO_SUBSCRIPTION";
                default:
                    return "OK";
            }
        }

        static XElement Playback(ServerState state, HttpContext context, int progId, int itemId)
        {
            var now = DateTime.UtcNow;
            now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
            var asset = state.Asset(progId);
            var status = Status(state, asset, now);
            var answer = new XElement("Playback", new XElement("Status", status), new XElement("ProgId", progId));
            if (asset == null) return answer;
            var item = Item(state, progId, itemId);
            answer.Add(
                new XElement("Title", (string)asset.Attribute("title")),
                new XElement("Description", (string)asset.Attribute("description")),
                new XElement("Live", (bool?)asset.Attribute("live") ?? false),
                new XElement("TxTime", state.StartOf(asset).ToString(TimeFormat, CultureInfo.InvariantCulture)),
                new XElement("ServerTime", now.ToString(TimeFormat, CultureInfo.InvariantCulture)),
                new XElement("ProgramTypeTreeId", (string)asset.Attribute("category")),
                new XElement("ProgramTypeTreeName", (string)asset.Attribute("categoryName")),
                new XElement("ProgramTypeName", (string)asset.Attribute("type")),
                new XElement("ChannelId", (string)asset.Attribute("channel")),
                new XElement("ImageUrl", (string)asset.Attribute("image")),
                new XElement("AdCategory", (string)asset.Attribute("adCategory")),
                new XElement("Free", (string)asset.Attribute("access") == "free"));
            if (item != null)
                answer.Add(new XElement("StartPos", (string)item.Element("TimeBegin")), new XElement("TimeBegin", (string)item.Element("TimeBegin")), new XElement("TimeEnd", (string)item.Element("TimeEnd")));
            if (status == "GEO_BLOCKED")
                answer.Add(new XElement("GeoCountry", state.CallerCountry), new XElement("GeoCountryCode", state.CallerCountryCode), new XElement("GeoIpAddress", context.Connection.RemoteIpAddress.MapToIPv4().ToString()));
            if (status == "OK")
            {
                var licensing = (string)asset.Attribute("licensingServer");
                answer.Add(new XElement("DRM", licensing != null), new XElement("LicensingServer", licensing),
                    new XElement("URLS", asset.Elements("Url").Select(u => new XElement("URL", new XAttribute("Bitrate", (string)u.Attribute("bitrate")), u.Value))));
            }
            return answer;
        }

        static XElement Item(ServerState state, int progId, int itemId)
        {
            var file = state.Data("tv/items/" + progId + ".xml");
            if (itemId <= 0 || !File.Exists(file)) return null;
            return XDocument.Load(file).Descendants("ProgramItem").FirstOrDefault(i => (int)i.Element("Id") == itemId);
        }

        /// <summary>The programme, the item asked for, and up to that many other programmes (its own category first).</summary>
        static XElement Metadata(ServerState state, XElement asset, XElement item, int suggestions)
        {
            Func<XElement, string> start = a => state.StartOf(a).ToString(TimeFormat, CultureInfo.InvariantCulture);
            var answer = new XElement("Category", new XAttribute("id", (string)asset.Attribute("category")),
                new XElement("Program", new XAttribute("id", (string)asset.Attribute("id")),
                    new XElement("Title", (string)asset.Attribute("title")),
                    new XElement("Text", (string)asset.Attribute("description")),
                    new XElement("TxTime", start(asset))));
            if (item != null)
                answer.Add(new XElement("ProgramItem", new XAttribute("id", (string)item.Element("Id")),
                    item.Element("Picture"), item.Element("Title"), item.Element("Text"), item.Element("TimeBegin"), item.Element("TimeEnd")));
            if (suggestions > 0)
                answer.Add(new XElement("ProgramSuggestions", state.Assets
                    .Where(a => a != asset)
                    .OrderBy(a => (string)a.Attribute("category") == (string)asset.Attribute("category") ? 0 : 1)
                    .Take(suggestions)
                    .Select(a => new XElement("ProgramSuggestion", new XAttribute("id", (string)a.Attribute("id")),
                        new XElement("Title", (string)a.Attribute("title")),
                        new XElement("Text", (string)a.Attribute("description")),
                        new XElement("TxTime", start(a)),
                        new XElement("CategoryId", (string)a.Attribute("category"))))));
            answer.Add(new XElement("Properties", asset.Elements("Property").Select(p =>
                new XElement("Property", new XElement("Name", (string)p.Attribute("name")), new XElement("Value", (string)p.Attribute("value"))))));
            return answer;
        }
    }

    /// <summary>The TV site's programmes (data/tv/assets.xml) and when each one starts.</summary>
    public sealed partial class ServerState
    {
        readonly Dictionary<int, DateTime> firstAsked = new Dictionary<int, DateTime>();
        XElement assets;

        XElement AssetData
        {
            get
            {
                lock (firstAsked)
                {
                    if (assets == null) assets = XDocument.Load(Data("tv/assets.xml")).Root;
                    return assets;
                }
            }
        }

        internal List<XElement> Assets
        {
            get { return AssetData.Elements("Asset").ToList(); }
        }

        internal XElement Asset(int id)
        {
            return Assets.FirstOrDefault(a => (int)a.Attribute("id") == id);
        }

        /// <summary>The caller's country, as the site's address lookup finds it.</summary>
        internal string CallerCountry
        {
            get { return (string)AssetData.Attribute("callerCountry"); }
        }

        internal string CallerCountryCode
        {
            get { return (string)AssetData.Attribute("callerCountryCode"); }
        }

        /// <summary>
        /// When the transmission starts: its txTime, or, for one with startsAfter, that many seconds
        /// after this server was first asked for it.
        /// </summary>
        internal DateTime StartOf(XElement asset)
        {
            var after = (double?)asset.Attribute("startsAfter");
            if (after == null)
                return DateTime.ParseExact((string)asset.Attribute("txTime"), "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            lock (firstAsked)
            {
                int id = (int)asset.Attribute("id");
                DateTime first;
                if (!firstAsked.TryGetValue(id, out first))
                {
                    var now = DateTime.UtcNow;
                    firstAsked[id] = first = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
                }
                return first.AddSeconds(after.Value);
            }
        }
    }
}
