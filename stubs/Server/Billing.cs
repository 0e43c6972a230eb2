// Stand-in server part: billing (products, payments, order status) and the DRM licence server.
using Microsoft.AspNetCore.Builder;

namespace StandIn.Server
{
    public static class Billing
    {
        public static void Map(WebApplication app, ServerState state)
        {
        }
    }
}
