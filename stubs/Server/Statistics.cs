// Stand-in server part: the statistics collectors. getIpAndAS.php answers the caller's address and
// the AS from data/statistics/as.txt; receiveParams2.php and logger/logScript.php take the posts
// (recorded by the server) and answer one line; the rate-control collector's line ends in
// "=<maxBitrate>" (0: no cap), from data/statistics/maxbitrate.txt unless a run changes it.
// A run can also take the collectors and the address lookup down (they answer 503).
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class Statistics
    {
        public static void Map(WebApplication app, ServerState state)
        {
            var autonomousSystem = File.ReadAllText(state.Data("statistics/as.txt")).Trim();
            state.MaxBitrate = ulong.Parse(File.ReadAllText(state.Data("statistics/maxbitrate.txt")).Trim());

            app.MapGet("/getIpAndAS.php", (HttpContext context) =>
                state.CollectorDown ? Results.StatusCode(503) : Results.Text(context.Connection.RemoteIpAddress.MapToIPv4() + ";" + autonomousSystem));

            app.MapPost("/receiveParams2.php", async (HttpContext context) =>
            {
                if (state.CollectorDown) return Results.StatusCode(503);
                var form = await context.Request.ReadFormAsync();
                var line = "Received " + form["event"] + " " + form["eventMessage"] + " from " + form["clientId"];
                if (context.Request.Host.Host == "rate-control.example") line += " maxBitrate=" + state.MaxBitrate;
                return Results.Text(line);
            });

            app.MapPost("/logger/logScript.php", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                return "Logged " + form["event"];
            });
        }
    }
}
