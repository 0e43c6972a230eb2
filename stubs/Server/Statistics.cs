// Stand-in server part: the statistics collectors.
using Microsoft.AspNetCore.Builder;

namespace StandIn.Server
{
    public static class Statistics
    {
        public static void Map(WebApplication app, ServerState state)
        {
        }
    }
}
