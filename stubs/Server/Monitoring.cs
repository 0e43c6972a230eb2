// Stand-in server part: the monitoring service (configuration, module, pings, reports).
using Microsoft.AspNetCore.Builder;

namespace StandIn.Server
{
    public static class Monitoring
    {
        public static void Map(WebApplication app, ServerState state)
        {
        }
    }
}
