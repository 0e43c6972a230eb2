// The stand-in server as a program: dotnet run --project stubs/Server -- [http://127.0.0.1:8080]
// A line "end session" typed at its console ends the signed-in user's session as a login elsewhere would.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace StandIn.Server
{
    /// <summary>
    /// Runs the server until Ctrl+C or SIGTERM sets the event, each cancelling the default exit so
    /// Stop still runs; a background thread ends the session on "end session".
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            StandInServer.Verbose = true;
            var server = StandInServer.Start(args.Length > 0 ? args[0] : "http://127.0.0.1:8080");
            Console.WriteLine("Stand-in server on " + server.Address + " (use it as the HTTP proxy); Ctrl+C or SIGTERM stops it,");
            Console.WriteLine("a line \"end session\" ends the signed-in user's session as a login elsewhere would.");
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                done.Set();
            };
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim() != "end session") continue;
                    var user = server.State.SignedIn;
                    server.State.EndSessionElsewhere();
                    Console.WriteLine(user == null ? "Nobody is signed in." : "The session of " + user.Username + " has ended elsewhere.");
                }
            }) { IsBackground = true }.Start();
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                done.Set();
            }))
                done.Wait();
            server.Stop();
        }
    }
}
