/*
 * Lazily starts one server for the whole test run, and on first use points the plugin host and
 * storage at it.
 */
using System;
using System.IO;
using Silverlight.Hosting;
using StandIn.Server;

namespace TestSupport
{
    /// <summary>The stand-in server on a free port, reached as the programs' proxy (PLAN.md, "Reaching the server").</summary>
    public static class Backend
    {
        static readonly object gate = new object();
        static StandInServer server;

        public static StandInServer Server
        {
            get
            {
                // The lock makes the first access start exactly one server even when tests race,
                // and later reads return the same instance.
                lock (gate)
                {
                    if (server == null)
                    {
                        server = StandInServer.Start();
                        PluginHost.UseServer(server.Address);
                        // Each run stores under a fresh temp folder named by a Guid in N format,
                        // 32 hex digits with no hyphens.
                        Storage.Folder = Path.Combine(Path.GetTempPath(), "silverlight-tests-" + Guid.NewGuid().ToString("N"));
                    }
                    return server;
                }
            }
        }
    }
}
