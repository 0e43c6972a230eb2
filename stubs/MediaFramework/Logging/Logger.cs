// Stand-in for the Silverlight Media Framework's logging (Microsoft.SilverlightMediaFramework.Logging):
// one static logger that hands every log to its listeners, with the log's sender as the event's sender.
using System;

namespace Microsoft.SilverlightMediaFramework.Logging
{
    /// <summary>A log message and what sent it.</summary>
    public class Log
    {
        public string Message { get; set; }
        public object Sender { get; set; }

        public override string ToString()
        {
            return Message;
        }
    }

    /// <summary>A debugging message.</summary>
    public class DebugLog : Log
    {
    }

    public static class Logger
    {
        public static event EventHandler<SimpleEventArgs<Log>> LogReceived;

        public static void Log(Log log)
        {
            var handler = LogReceived;
            if (handler != null) handler(log.Sender, new SimpleEventArgs<Log>(log));
        }
    }
}
