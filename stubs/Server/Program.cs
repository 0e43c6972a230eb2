// The stand-in server as a program: dotnet run --project stubs/Server -- [http://127.0.0.1:8080]
using System;
using System.Threading;

namespace StandIn.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            StandInServer.Verbose = true;
            var server = StandInServer.Start(args.Length > 0 ? args[0] : "http://127.0.0.1:8080");
            Console.WriteLine("Stand-in server on " + server.Address + " (use it as the HTTP proxy); Ctrl+C stops it.");
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                done.Set();
            };
            done.Wait();
            server.Stop();
        }
    }
}
