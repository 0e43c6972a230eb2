/*
 * Listens on the static Logger for playback entries that have started and, for each one, starts a
 * request to a URL built from the source URL with the entry's asset id filled in. The constructor
 * subscribes and Dispose unsubscribes; until Dispose runs, the static event keeps a reference to
 * the instance and it keeps handling logs.
 */
using System;
using Microsoft.SilverlightMediaFramework.Data;
using Microsoft.SilverlightMediaFramework.Logging;
using Obnoria.Model;
using Obnoria.Model.Logging;

namespace Obnoria.Data
{
    internal class PlaybackLogger : IDisposable
    {
        private string logEndPoint;

        public PlaybackLogger(Source source)
        {
            Logger.LogReceived += Logger_LogReceived;
            this.logEndPoint = source.Url.OriginalString;
        }

        private void Logger_LogReceived(object sender, Microsoft.SilverlightMediaFramework.SimpleEventArgs<Microsoft.SilverlightMediaFramework.Logging.Log> e)
        {
            // Any exception, including a malformed URL, is swallowed so the handler never throws
            // back into the Logger that raised the event.
            try
            {
                if (e.Result is PlaybackEntryLog)
                {
                    var entryLog = e.Result as PlaybackEntryLog;
                    switch (entryLog.LogType)
                    {
                        case PlaybackLogType.PlaybackEntryStarted:
                            LogPlayback(sender, entryLog);
                            break;
                    }
                }
            }
            catch
            {
                // Don't worry about it...
            }
        }



        private void LogPlayback(object sender, PlaybackEntryLog log)
        {
            // The source URL is a format string: "log/{0}" with asset id 42 gives "log/42".
            var request = new Request(new Uri(string.Format(logEndPoint, log.PlaybackDetails.AssetId)));
            request.Start();
        }



        public void Dispose()
        {
            Logger.LogReceived -= Logger_LogReceived;
        }
    }
}
