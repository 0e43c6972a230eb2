// Stand-in server part: sign-in (login, logout, user object, registration, resend password).
using Microsoft.AspNetCore.Builder;

namespace StandIn.Server
{
    public static class SignIn
    {
        public static void Map(WebApplication app, ServerState state)
        {
        }
    }
}
