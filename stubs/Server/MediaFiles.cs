// Stand-in server part: media. A Smooth Streaming client manifest for any path ending in
// "<name>.ism/Manifest" (data/media/<name>.xml); other paths under /media/ give the plain
// file of that name from data/media (its first line tells the media element its bitrate and duration).
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class MediaFiles
    {
        public static void Map(WebApplication app, ServerState state)
        {
            app.MapGet("/{**path}", (HttpContext context, string path) =>
            {
                var segments = path.Split('/');
                string file = null;
                if (segments.Length >= 2 && segments.Last().Equals("Manifest", StringComparison.OrdinalIgnoreCase))
                    file = state.Data("media/" + Path.GetFileNameWithoutExtension(segments[segments.Length - 2]) + ".xml");
                else if (segments[0] == "media")
                    file = state.Data("media/" + string.Join("/", segments.Skip(1)));
                if (file == null || !File.Exists(file)) return Results.NotFound();
                return Results.File(File.ReadAllBytes(file), file.EndsWith(".xml") ? "text/xml" : "application/octet-stream");
            });
        }
    }
}
