/*
 * Reports playback telemetry from a Silverlight media player to two HTTP endpoints. Player events
 * (play state, download bitrate, full screen) and a 60-second loop call RegisterEvent, which
 * copies the shared string fields into a PostInformation and passes it to a RegistrationTask. That
 * task adds processor load and media source on its own thread and queues the object. A
 * long-running info thread waits on the AutoResetEvent, posts each queued object in order to both
 * endpoints and shows the first reply in the debug text block. Background threads read UI-bound
 * values by dispatching a read to the UI thread and polling a local every 5 ms until it is set.
 */
using System;
using System.Windows.Controls;
using Microsoft.Web.Media.SmoothStreaming;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Windows;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.SilverlightMediaFramework.Core;

namespace ReportingSilverlightApp
{
    public partial class MainPage : UserControl
    {
        // Strings containing relevant information
        private bool _initDone = false;
        /// <summary>
        /// Written only inside RegisterEvent and copied into each PostInformation it builds.
        /// </summary>
        private string _eventCause = "";
        private string _eventMessage = "";
        private string _avaliableVideoBitrates = "";
        private string _myIp = "";
        private string _ispAS = "";
        private string _videoBitrate = "";
        /// <summary>
        /// Holds an integer as text so RegisterEvent can parse it and decide UP or DOWN. It starts
        /// at "0".
        /// </summary>
        private string _previousVideoBitrate = "0";
        private string _latestPlayState = "";
        /// <summary>
        /// Holds "True" or "False", the text form of the player's bool.
        /// </summary>
        private string _fullScreen = "False";
        /// <summary>
        /// Set by the completion handlers. Callers poll until it is non-empty, then reset it to ""
        /// so the next request's wait starts fresh.
        /// </summary>
        private string _httpDownResult = "";
        private string _httpUpResult = "";

        private Guid _guid;
        /// <summary>
        /// Static so the getters and background threads reach the same analytics, player and client
        /// as the UI.
        /// </summary>
        private static Analytics _analytics;
        private static TextBlock _infoBlock;
        private static SMFPlayer _myPlayer;
        private DateTime _clientStartUpTime;
        /// <summary>
        /// A single client serves both GET and POST; SendHttpMessage attaches the matching handler
        /// on each call.
        /// </summary>
        private static WebClient _myClient;

        /// <summary>
        /// Signalled after each enqueue to wake DoInfoThread.
        /// </summary>
        private static AutoResetEvent autoEvent;

        /// <summary>
        /// FIFO of pending reports. Every Add, head read and RemoveAt locks on the list itself.
        /// </summary>
        private List<PostInformation> eventQ;

        /// <summary>
        /// Helper class wrapping the information to be sent.
        /// </summary>
        public class PostInformation
        {
            public string eventName { get; set; }
            public string eventMessage { get; set; }
            public string playState { get; set; }
            public string fullScreen { get; set; }
            public string clientId { get; set; }
            public string avgProcessorLoad { get; set; }
            public string avgProcessLoad { get; set; }
            public string videoDownloadBitrate { get; set; }
            public string avaliableVideoBitrates { get; set; }
            public string myIp { get; set; }
            public string isp { get; set; }
            public string sourceIpAndPort { get; set; }
            public string timeIncrement { get; set; }

            /// <summary>
            /// Copies the arguments only. RegisterEvent passes the two load fields and the source
            /// field empty, and RegistrationTask fills them in later.
            /// </summary>
            public PostInformation(string eventName, string eventMessage,
                string playState, string fullScreen, string clientId,
                string avgProcessorLoad, string avgProcessLoad,
                string videoDownloadBitrate, string avaliableVideoBitrates,
                string myIp, string isp, string sourceIpAndPort, string timeIncrement)
            {
                this.eventName = eventName;
                this.eventMessage = eventMessage;
                this.playState = playState;
                this.fullScreen = fullScreen;
                this.clientId = clientId;
                this.avgProcessorLoad = avgProcessorLoad;
                this.avgProcessLoad = avgProcessLoad;
                this.videoDownloadBitrate = videoDownloadBitrate;
                this.avaliableVideoBitrates = avaliableVideoBitrates;
                this.myIp = myIp;
                this.isp = isp;
                this.sourceIpAndPort = sourceIpAndPort;
                this.timeIncrement = timeIncrement;
            }
        }

        /// <summary>
        /// Finishes one PostInformation on a worker thread and appends it to the shared queue.
        /// </summary>
        public class RegistrationTask
        {
            private List<PostInformation> eventQ;
            private MainPage mainPage;
            private PostInformation informationObject;

            public RegistrationTask(MainPage mainPage, List<PostInformation> eventQ, PostInformation informationObject)
            {
                this.mainPage = mainPage;
                this.eventQ = eventQ;
                this.informationObject = informationObject;
            }


            public void DoWork()
            {
                // Runs on a new thread because the getters block until a delegate dispatched to
                // the UI thread has run. Calling them on the UI thread itself, where the player
                // handlers fire, would never return.
                Thread thread = new Thread(DoWorkCore);
                thread.Start();
            }

            private void DoWorkCore()
            {
                string averageProcessorLoad = mainPage.GetAverageProcessorLoad();
                string averageProcessLoad = mainPage.GetAverageProcessLoad();
                string sourceIpAndPort = mainPage.GetSourceIpAndPort();

                informationObject.avgProcessorLoad = averageProcessorLoad;
                informationObject.avgProcessLoad = averageProcessLoad;
                informationObject.sourceIpAndPort = sourceIpAndPort;
                // With more than 1000 objects waiting, the new object is dropped and the info
                // thread is not signalled.
                if (eventQ.Count > 1000)
                {
                    // we loose the information...
                }
                else
                {
                    lock (eventQ) eventQ.Add(informationObject);
                    // An AutoResetEvent holds only one signal, so several quick Sets can wake the
                    // info thread once. This is why DoInfoThread drains the whole queue on each
                    // wake.
                    autoEvent.Set();
                }
            }
        }

        public MainPage()
        {
            InitializeComponent();
            // One id per page instance, sent as clientId with every report.
            _guid = Guid.NewGuid();

            SmoothStreamingMediaElement myPlaybackElement = new SmoothStreamingMediaElement();

            // Copied into static fields so the worker threads and getters can reach the player and
            // the text block.
            _myPlayer = mediaPlayer;
            _infoBlock = infoBlock;
            _myClient = new WebClient();
            _clientStartUpTime = DateTime.UtcNow;

            // Perpetual analytics allowing us to monitor performance
            _analytics = new Analytics();
            _myPlayer.IsMuted = true;


            SetDebugTextBlock("Debug text should appear here if you're behind the click test bed. If not, you have to check the logs for clientId: " + _guid);
            eventQ = new List<PostInformation>();
            autoEvent = new AutoResetEvent(false);

            // The init thread sets _initDone. The info thread blocks on autoEvent until the first
            // enqueue. The periodic thread does nothing until _initDone is true.
            StartInitThread();
            StartInfoThread();
            StartPeriodicMeasurmentThread();
        }

        private void mediaPlayer_DownloadBitrateChanged(object sender, Microsoft.SilverlightMediaFramework.Core.CustomEventArgs<long> e)
        {
            // Stored even before init, so DoInitThread can use the current bitrate as the baseline
            // for _previousVideoBitrate.
            _videoBitrate = e.Value + "";
            if (_initDone)
            {
                RegisterEvent(false, true, false, false, false);
            }
        }

        private void mediaPlayer_PlayStateChanged(object sender, Microsoft.SilverlightMediaFramework.Core.CustomEventArgs<Microsoft.SilverlightMediaFramework.Plugins.Primitives.MediaPluginState> e)
        {
            // The state's text form, such as "Paused" or "Stopped", is what DoPeriodicMeasurement
            // compares against.
            _latestPlayState = e.Value + "";
            if (_initDone)
            {
                RegisterEvent(true, false, false, false, false);
            }
        }

        private void mediaPlayer_FullScreenChanged(object sender, EventArgs e)
        {
            _fullScreen = _myPlayer.IsFullScreen + "";
            if (_initDone)
            {
                // Both the play-state and full-screen flags are set. The full-screen block runs
                // last in RegisterEvent, so the cause sent is FullScreenChanged.
                RegisterEvent(true, false, false, false, true);
            }
        }

        private void StartInitThread()
        {
            Thread thread = new Thread(DoInitThread);
            thread.Start();
        }

        /// <summary>
        /// WebClient.Downloadstring, etc. must run on differenyt thread than caller,
        /// because otherwise it get starvation... inexplicable?
        /// </summary>
        public void DoInitThread()
        {
            string myIpAndAS = "";
            string avaliableVideoBitrates = "";

            // Retries every 100 ms until the lookup reply contains ';' and the bitrate text is
            // non-blank. Each part is re-fetched only while it is still missing.
            while (!myIpAndAS.Contains(";") || string.IsNullOrWhiteSpace(avaliableVideoBitrates))
            {
                if (!myIpAndAS.Contains(";"))
                {
                    myIpAndAS = GetMyIpAndAS();
                }

                if (string.IsNullOrWhiteSpace(avaliableVideoBitrates))
                {
                    avaliableVideoBitrates = GetAvaliableVideoBitrates();
                }

                // in fullscreen for example, this parameter is unavaliable - use other value
                if (avaliableVideoBitrates.Equals("0"))
                {
                    avaliableVideoBitrates = "";
                }

                Thread.Sleep(100);
            }

            // A reply of "x ; y" sets _myIp to "x" and _ispAS to "y" after trimming.
            string[] split = myIpAndAS.Split(';');
            _myIp = split[0].Trim();
            _ispAS = split[1].Trim();
            _avaliableVideoBitrates = avaliableVideoBitrates;
            // Sets the baseline so the first bitrate event compares against the bitrate already
            // seen, or 0 if none was reported yet.
            _previousVideoBitrate = string.IsNullOrEmpty(_videoBitrate) ? "0" : _videoBitrate;

            // InitialInformation is registered before _initDone becomes true, so it is queued
            // ahead of any event-driven report. Player events that arrive during init are only
            // stored, not reported.
            RegisterEvent(false, false, true, false, false);
            _initDone = true;
        }

        private void StartInfoThread()
        {
            Thread thread = new Thread(DoInfoThread);
            thread.Start();
        }

        public void DoInfoThread()
        {
            while (true)
            {
                autoEvent.WaitOne();
                // The head is read under the lock but stays in the list while it is posted, and is
                // removed only after both posts return. Appends by RegistrationTask therefore
                // never move it.
                while (eventQ.Count > 0)
                {
                    PostInformation postObject;
                    lock (eventQ) postObject = eventQ.FirstOrDefault();
                    // The posts run one after another because both share _myClient and
                    // _httpUpResult. Only the first endpoint's stripped reply is shown.
                    SetDebugTextBlock(PostMyInformation("http://click.telemetry.example/receiveParams2.php", postObject));
                    PostMyInformation("http://cap.telemetry.example/logger/logScript.php", postObject);
                    lock (eventQ) eventQ.RemoveAt(0);
                }
            }
        }

        private void StartPeriodicMeasurmentThread()
        {
            Thread thread = new Thread(DoPeriodicMeasurement);
            thread.Start();
        }

        private void DoPeriodicMeasurement()
        {
            while (true)
            {
                // Sends ALIVE at most once per minute, and only while not paused or stopped. Since
                // init is not done on the first pass, the first ALIVE comes about 60 s after start
                // at the earliest.
                bool idleState = _latestPlayState.Equals("Paused") || _latestPlayState.Equals("Stopped");
                if (_initDone && !idleState)
                {
                    RegisterEvent(false, false, false, true, false);
                }
                Thread.Sleep(60000);
            }
        }

        /// <summary>
        /// Locks on the instance so the UI handlers, the init thread and the periodic thread cannot
        /// interleave their writes to _eventCause, _eventMessage and _previousVideoBitrate.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void RegisterEvent(bool playStateEvent, bool bitrateEvent, bool initialInfo, bool periodic, bool fullScreen)
        {
            // The flags are checked in this order. When several are true, the last matching block
            // decides the cause and message.
            if (playStateEvent)
            {
                _eventCause = "PlayStateChanged";
                _eventMessage = _latestPlayState;
            }

            if (bitrateEvent)
            {
                _eventCause = "DownloadBitrateChanged";
                // For example, previous "1500000" and latest "3000000" give UP, and "3000000"
                // becomes the new previous. Equal values give DOWN. Both values must fit in an
                // int, or int.Parse throws.
                int parsedBitratePrevious = int.Parse(_previousVideoBitrate);
                int parsedBitrateLatest = int.Parse(_videoBitrate);
                if (parsedBitrateLatest > parsedBitratePrevious)
                {
                    _eventMessage = "UP";
                }
                else
                {
                    _eventMessage = "DOWN";
                }
                _previousVideoBitrate = parsedBitrateLatest + "";
            }

            if (initialInfo)
            {
                _eventCause = "InitialInformation";
                _eventMessage = "DONE";
            }

            if (periodic)
            {
                _eventCause = "PeriodicNotification";
                _eventMessage = "ALIVE";
            }

            if (fullScreen)
            {
                _eventCause = "FullScreenChanged";
                _eventMessage = _myPlayer.IsFullScreen + "";
            }

            // Seconds since the page was built, rounded by GetTimeSinceStart.
            string timeIncrement = GetTimeSinceStart();
            string clientId = _guid + "";

            // Left empty here. RegistrationTask fills them on its own thread, because the getters
            // cannot run on the UI thread.
            string processorLoad = "";
            string processLoad = "";
            string sourceIpAndPort = "";

            PostInformation informationObject = new PostInformation(
                _eventCause, _eventMessage, _latestPlayState,
                _fullScreen, clientId, processorLoad, processLoad,
                _videoBitrate, _avaliableVideoBitrates, _myIp,
                _ispAS, sourceIpAndPort, timeIncrement);

            RegistrationTask task = new RegistrationTask(this, eventQ, informationObject);
            task.DoWork();
        }

        public string GetAverageProcessorLoad()
        {
            string result = "";
            // The analytics value is read on the UI thread. The loop polls every 5 ms until the
            // dispatched delegate has written result.
            this.Dispatcher.BeginInvoke(delegate
            {
                result = _analytics.AverageProcessorLoad + "";
            });
            while (string.IsNullOrWhiteSpace(result))
            {
                Thread.Sleep(5);
            }
            // hardcoded just to make sure (wrong number of decimals)
            double rounded = Math.Round(float.Parse(result), 1);
            result = rounded + "";
            return result;
        }

        public string GetAverageProcessLoad()
        {
            string result = "";
            this.Dispatcher.BeginInvoke(delegate
            {
                result = _analytics.AverageProcessLoad + "";
            });
            while (string.IsNullOrWhiteSpace(result))
            {
                Thread.Sleep(5);
            }
            // hardcoded just to make sure (wrong number of decimals)
            double rounded = Math.Round(float.Parse(result), 1);
            result = rounded + "";
            return result;
        }

        /// <summary>
        /// Reads host and port of the current playlist item's media source on the player's
        /// dispatcher. It returns them as "host:port".
        /// </summary>
        public string GetSourceIpAndPort()
        {
            string ip = "";
            string port = "";
            _myPlayer.Dispatcher.BeginInvoke(delegate
            {
                ip = _myPlayer.CurrentPlaylistItem.MediaSource.DnsSafeHost;
                port = _myPlayer.CurrentPlaylistItem.MediaSource.Port + "";
            });
            while (string.IsNullOrWhiteSpace(ip) || string.IsNullOrWhiteSpace(port))
            {
                Thread.Sleep(5);
            }
            return ip + ":" + port;
        }

        public string GetAvaliableVideoBitrates()
        {
            string result = "";
            // A -1 first element means the dispatched read has not run yet.
            long[] bitrates = new long[1];
            bitrates[0] = -1;
            _myPlayer.Dispatcher.BeginInvoke(delegate
            {
                bitrates = _myPlayer.AvailableVideoBitrates.ToArray();
            });
            while (string.IsNullOrWhiteSpace(result))
            {
                if (bitrates.FirstOrDefault() == -1)
                {
                    // Not yet set...
                }
                else
                {
                    if (bitrates.FirstOrDefault() != 0)
                    {
                        // Joins values with " - ", so {350000, 700000, 1500000} becomes "350000 -
                        // 700000 - 1500000".
                        for (int i = 0; i < bitrates.Count() - 1; i++)
                        {
                            result += (bitrates[i] + " - ");
                        }
                        result += bitrates[bitrates.Count() - 1];
                    }
                    else
                    {
                        // A first value of 0, and also an empty array since FirstOrDefault then
                        // yields 0, returns "0". DoInitThread treats that as unavailable.
                        result = bitrates.FirstOrDefault() + "";
                    }
                }
                Thread.Sleep(5);
            }
            return result;
        }

        /// <summary>
        /// Sends a http GET message to the IP and AS lookup service.
        /// </summary>
        /// <returns>a string containing the result of the query. The result
        /// is stripped from html tags by the string.Replace method.</returns>
        public string GetMyIpAndAS()
        {
            // The third argument is ignored for GET requests.
            SendHttpMessage("http://cap.telemetry.example/getIpAndAS.php", "get", "dummy");
            while (_httpDownResult.Equals(""))
            {
                Thread.Sleep(5);
            }
            string result = _httpDownResult;
            // Reset so the next caller's wait does not see this reply.
            _httpDownResult = "";
            result = result.Replace("<html>", "");
            result = result.Replace("</html>", "");
            result = result.Replace("<body>", "");
            result = result.Replace("</body>", "");
            result = result.Trim();

            // Stores the whole stripped reply, still in "ip;as" form. DoInitThread later replaces
            // _myIp with the part before ';'.
            if (!string.IsNullOrWhiteSpace(result) && !result.Equals(_myIp))
            {
                _myIp = result;
            }

            return result;
        }

        public string PostMyInformation(string serverUrl, PostInformation postInformation)
        {
            // Cleared before sending so the wait below ends only on this request's completion.
            _httpUpResult = "";
            _myClient.Headers["Content-Type"] = "application/x-www-form-urlencoded";
            // Fields are joined as form pairs exactly as held, with no encoding step.
            SendHttpMessage(serverUrl, "post", "event=" + postInformation.eventName
                + "&eventMessage=" + postInformation.eventMessage
                + "&playState=" + postInformation.playState
                + "&fullScreen=" + postInformation.fullScreen
                + "&clientId=" + postInformation.clientId
                + "&avgProcessorLoad=" + postInformation.avgProcessorLoad
                + "&avgProcessLoad=" + postInformation.avgProcessLoad
                + "&videoDownloadBitrate=" + postInformation.videoDownloadBitrate
                + "&avaliableVideoBitrates=" + postInformation.avaliableVideoBitrates
                + "&myIp=" + postInformation.myIp
                + "&ispAS=" + postInformation.isp
                + "&sourceIpAndPort=" + postInformation.sourceIpAndPort
                + "&timeIncrement=" + postInformation.timeIncrement);
            // Blocks this thread until svcUploadCompleted writes a reply or the error text.
            while (_httpUpResult.Equals(""))
            {
                Thread.Sleep(5);
            }
            string result = _httpUpResult;
            _httpUpResult = "";
            result = result.Replace("<html>", "");
            result = result.Replace("</html>", "");
            result = result.Replace("<body>", "");
            result = result.Replace("</body>", "");
            result = result.Trim();

            return result;
        }

        private string GetTimeSinceStart()
        {
            // For example, 75.456 s since startup gives "75.46".
            TimeSpan diffResult = DateTime.UtcNow - _clientStartUpTime;
            double seconds = diffResult.TotalSeconds;
            string rounded = Math.Round(seconds, 2) + "";
            return rounded;
        }

        /// <summary>
        /// Sends a HTTP message and fetches the possible result and sets it to the
        /// local variable _httpDownResult or _httpUpResult.
        /// </summary>
        /// <param name="url">the url to which to send the message.</param>
        private void SendHttpMessage(string url, string type, string postMessage)
        {
            // Only "get" or "post" send anything. Removing the handler before adding it keeps
            // exactly one subscription across repeated calls.
            if (type.Equals("get"))
            {
                _myClient.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(svcDownloadCompleted);
                _myClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(svcDownloadCompleted);
                _myClient.DownloadStringAsync(new Uri(url));
            }

            if (type.Equals("post"))
            {
                _myClient.UploadStringCompleted -= new UploadStringCompletedEventHandler(svcUploadCompleted);
                _myClient.UploadStringCompleted += new UploadStringCompletedEventHandler(svcUploadCompleted);
                _myClient.UploadStringAsync(new Uri(url), "POST", postMessage);
            }
        }

        /// <summary>
        /// Called when the system has finished downloading the result from a GET method.
        /// </summary>
        /// <param name="sender">the state object</param>
        /// <param name="e">arguments from the execution of the operation</param>
        private void svcDownloadCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // On failure the exception's text is stored instead, so waiting callers still wake and
            // receive it as their result.
            if (e.Error == null)
            {
                _httpDownResult = e.Result;
            }
            else
            {
                _httpDownResult = e.Error + "";
            }
        }

        /// <summary>
        /// Called when the system has finished downloading the result from a POST method.
        /// </summary>
        /// <param name="sender">the state object</param>
        /// <param name="e">arguments from the execution of the operation</param>
        private void svcUploadCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // Same pattern as the GET handler. The error text ends the poll in
                // PostMyInformation.
                _httpUpResult = e.Result + "";
            }
            else
            {
                _httpUpResult = e.Error + "";
            }
        }


        /// <summary>
        /// Used to set debugtext. Need to use the dispatcher thread to invoke, otherwise
        /// we get an exception, for some reason.
        /// </summary>
        public void SetDebugTextBlock(string toSet)
        {
            // Marshals the update to the text block's dispatcher, so any thread may call this.
            _infoBlock.Dispatcher.BeginInvoke(delegate
            {
                _infoBlock.Text = toSet;
            });
        }
    }
}
