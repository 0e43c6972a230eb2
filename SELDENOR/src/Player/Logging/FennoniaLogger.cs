using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;
using BrariNo;
using Microsoft.SilverlightMediaFramework.Logging;
using Obnoria.Controls.Toolbox;
using SELDENOR.Player.Model;

namespace SELDENOR.Player.Logging {
    public class FennoniaLogger : IDisposable
    {
        private FennoniaLightSession lightSession;
        private Settings settings;

        public FennoniaLogger(Settings settings)
        {
            LivePass.init(settings.FennoniaServiceUrl, settings.FennoniaCustomerID, null);
            this.settings = settings;
            Logger.LogReceived += this.Logger_LogReceived;
        }

        /// <summary>
        /// Logger_LogReceived
        /// The core logging class of the Silverlight Media Framework raises events when specific media actions happen
        /// We listen to those and send metrics to the logging service based on the events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Logger_LogReceived(object sender, Microsoft.SilverlightMediaFramework.SimpleEventArgs<Microsoft.SilverlightMediaFramework.Logging.Log> e)
        {
            try
            {
                if (e.Result is Obnoria.Model.Logging.StreamLog)
                {
                    Obnoria.Model.Logging.StreamLog streamLog = e.Result as Obnoria.Model.Logging.StreamLog;
                    
                    // switch on PrimaryStreamStarted and FallbackStreamStarted log types - the player logs one of them each time it
                    // starts a stream (the primary one, or a fallback after a media failure)
                    // we use this event to reinitialize the Fennonia monitor
                    if (streamLog.LogType == Obnoria.Model.Logging.PlaybackLogType.PrimaryStreamStarted ||
                        streamLog.LogType == Obnoria.Model.Logging.PlaybackLogType.FallbackStreamStarted)
                    {
                        this.StartFennonia(sender, streamLog);
                    }
                }
            }
            catch
            {
                //do nothing, we just want to stop the logs crashing the player for Fennonia errors
            }
        }

        /// <summary>
        /// StopFennonia
        /// Tears down an existing Fennonia session - destroys it
        /// </summary>
        private void StopFennonia()
        {
            if (this.lightSession != null)
            {
                // this properly kills the Fennonia session and tears down the monitoring => sends a final Session End event
                this.lightSession.cleanup();
                this.lightSession = null;
            }
        }

        private void StartFennonia(object sender, Obnoria.Model.Logging.StreamLog log)
        {
            //get our Obnoria media element that currently has the Media Stream Source attached
            Obnoria.Controls.Toolbox.CoreSmoothStreamingMediaElement element = null;
            if (sender is CoreSmoothStreamingMediaElement)
            {
                element = sender as Obnoria.Controls.Toolbox.CoreSmoothStreamingMediaElement;
            }
            
            if (element != null)
            {
                //always call this - because that way we ensure that Fennonia is reset for every new stream, fallback stream or live stream
                this.StopFennonia();

                string programName = log.PlaybackDetails.Asset.Title;

                //we pass meta-data with the request to Fennonia
                Dictionary<string, string> paramList = new Dictionary<string, string>();
                paramList.Add("ProgId", log.PlaybackDetails.AssetId.ToString());
                paramList.Add("TreeId", log.PlaybackDetails.Asset.CategoryId.ToString());
                paramList.Add("IsFallback", log.Video.IsFallbackStream.ToString());
                paramList.Add("Scheme", log.Video.VideoUri.Scheme);
                paramList.Add("Format", (log.Video.SmoothVideoUri != null) ? "ISM" : "WMV");
                paramList.Add("AppName", this.settings.AppName);
                paramList.Add("AppVersion", this.settings.AppVersion);
                paramList.Add("StreamType", (log.Video.IsLive) ? "Live" : "VOD");
                paramList.Add("ISP", this.settings.IspName);
                paramList.Add("ServerName", log.Video.ServerName);
                paramList.Add("SLVersion", System.Environment.Version.ToString());

                if (Application.Current.IsRunningOutOfBrowser)
                {
                    paramList.Add("EmbedHost", "Out of browser");
                }
                else
                {
                    if (HtmlPage.IsEnabled)
                    {
                        paramList.Add("EmbedHost", HtmlPage.Document.DocumentUri.Host);
                    }
                    else
                    {
                        paramList.Add("EmbedHost", "Html bridge disabled");
                    }
                }

                List<string> deliveryResources = new List<string>() { log.Video.ServerName};

                FennoniaContentInfo fennoniaContentData = new FennoniaContentInfo(programName, deliveryResources, paramList);
                if (!log.Video.IsSmooth)
                {
                    fennoniaContentData.monitoringOptions = new Dictionary<string, string> { { "bitrateKbps", log.Video.Bitrate.ToString() } };
                }

                this.lightSession = new FennoniaLightSession(fennoniaContentData);

                // called on every stream start - we are using a lightweight Fennonia session object
                // we also pass in the server name of the media server being used
                this.lightSession.startMonitor(sender as CoreSmoothStreamingMediaElement, deliveryResources[0]);
            }
        }

        public void Dispose()
        {
            // remove the logger
            Logger.LogReceived -= Logger_LogReceived;

            // if the session has not been cleaned up - do it now
            if (this.lightSession !=null)
            {
                this.lightSession.cleanup();
            }
        }
    }
}
