// Stand-in server part: media: Smooth Streaming manifests and plain media files.
using Microsoft.AspNetCore.Builder;

namespace StandIn.Server
{
    public static class MediaFiles
    {
        public static void Map(WebApplication app, ServerState state)
        {
        }
    }
}
