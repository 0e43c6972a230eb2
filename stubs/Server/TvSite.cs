// Stand-in server part: the TV site (settings, playback details, items, metadata, session control, playback log, channel menu).
using Microsoft.AspNetCore.Builder;

namespace StandIn.Server
{
    public static class TvSite
    {
        public static void Map(WebApplication app, ServerState state)
        {
        }
    }
}
