/*
 * Reports what a Smooth Streaming player does to two HTTP endpoints. The constructor starts three
 * background threads. The init thread gathers the client's IP and AS and the available bitrates,
 * then sends InitialInformation. Player, full-screen and one-minute timer events call
 * RegisterEvent, which snapshots the fields into a PostInformation. A RegistrationTask thread
 * completes it, queues it in eventQ and signals autoEvent, and the info thread then posts each
 * queued item to both URLs in order. Values owned by the UI thread are read by dispatching a
 * delegate and polling until it has run. A posted closed or stopped state clears alive and ends
 * the loops until the next state change restarts them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Microsoft.Web.Media.SmoothStreaming;
using System.Net;
using System.Windows.Browser;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ReportingSilverlightApp2
{
    public class StatisticsProcess
    {

#region Constructor with important variables 
		/// <summary>
		/// Sent with every post as clientId and shown in the debug text, so one player's records
		/// can be grouped.
		/// </summary>
		private Guid _guid;
        /// <summary>
        /// Read by the info and periodic loops. The info thread clears it, and the player state
        /// handler sets it again and restarts both loops.
        /// </summary>
        private bool alive = true;
        /// <summary>
        /// Set only after the init thread has queued InitialInformation. Until then the event
        /// handlers and the periodic loop update their fields but queue nothing.
        /// </summary>
        private bool _initDone = false;
        /// <summary>
        /// The static fields are shared by every instance and replaced by each constructor.
        /// </summary>
        private static Analytics _analytics;
        private static WebClient _myClient;
        /// <summary>
        /// AutoResetEvent releases one wait per Set, and several Sets before a wait count as one.
        /// The info thread therefore drains the whole queue on each wake-up.
        /// </summary>
        private static AutoResetEvent autoEvent;
        /// <summary>
        /// FIFO of posts not yet sent. Additions and removals lock the list itself.
        /// </summary>
        private List<PostInformation> eventQ;
        private string _eventCause = "";
        private string _eventMessage = "";
        private TextBlock _infoBlock;
        private SmoothStreamingMediaElement _smoothPlayer;
        private UIElement _uiView;
        private string _avaliableVideoBitrates = "";
        private string _myIp = "";
        private string _ispAS = "";
        private string _videoBitrate = "";
        /// <summary>
        /// Kept as text and parsed with Int32.Parse in RegisterEvent to decide UP or DOWN.
        /// </summary>
        private string _previousVideoBitrate = "0";
        private string _latestPlayState = "";
        /// <summary>
        /// Holds bool.ToString text, "True" or "False", and is compared through Boolean.Parse.
        /// </summary>
        private string _fullScreen = "False";
        /// <summary>
        /// Both result fields use an empty string to mean no answer yet. The completion handlers
        /// fill them, and the sending methods poll until they are non-empty, then reset them.
        /// </summary>
        private string _httpDownResult = "";
        private string _httpUpResult = "";
        /// <summary>
        /// GetTimeSinceStart measures every event's timeIncrement from this moment.
        /// </summary>
        private DateTime _clientStartUpTime;


        /// <summary>
        /// eventQ and autoEvent are created before the threads start, because the info thread waits
        /// on autoEvent at once. The handlers are attached last.
        /// </summary>
        public StatisticsProcess(UIElement uiView, SmoothStreamingMediaElement smoothPlayer, TextBlock infoBlock)
        {
            this._uiView = uiView;
            this._infoBlock = infoBlock;
            this._smoothPlayer = smoothPlayer;
            _guid = Guid.NewGuid();
            this._infoBlock = infoBlock;
            StatisticsProcess._myClient = new WebClient();

            this._clientStartUpTime = DateTime.UtcNow;

            StatisticsProcess._analytics = new Analytics();

            this._smoothPlayer.IsMuted = true;
            this.SetDebugTextBlock("Debug text should appear here if you're behind the click test bed. If not, you have to check the logs for clientId: " + this._guid);
            this.eventQ = new List<PostInformation>();
            StatisticsProcess.autoEvent = new AutoResetEvent(false);
            this.StartInitThread();
            this.StartInfoThread();
            this.StartPeriodicMeasurmentThread();

            this._smoothPlayer.DownloadTrackChanged += new EventHandler<TrackChangedEventArgs>(_smoothPlayer_DownloadTrackChanged);
            this._smoothPlayer.CurrentStateChanged += new RoutedEventHandler(_smoothPlayer_CurrentStateChanged);
            Application.Current.Host.Content.FullScreenChanged += new EventHandler(Content_FullScreenChanged);

        }

        void Content_FullScreenChanged(object sender, EventArgs e)
        {
            string fullScreenCandidate = Application.Current.Host.Content.IsFullScreen.ToString();
            // Only an actual change is stored and reported. A repeated event with the same value
            // returns here.
            if (Boolean.Parse(this._fullScreen).Equals(Boolean.Parse(fullScreenCandidate)))
            {
                //Ignore, if there is no change!
                return;
            }
            else
            {
                this._fullScreen = fullScreenCandidate;
                if (!_initDone)
                {
                    return;
                }
                // The play-state flag is passed too, but the full-screen branch runs last in
                // RegisterEvent, so the event goes out as FullScreenChanged with the new True or
                // False text.
                RegisterEvent(true, false, false, false, true);
            }
        }

        private void _smoothPlayer_CurrentStateChanged(object sender, RoutedEventArgs e)
        {


            //If it enters Play after a stop or close, the threads must be restartet!
            if (!alive)
            {
                alive = true;
                this.StartInfoThread();
                this.StartPeriodicMeasurmentThread();
            }

            // Stored before the init check, so the init post and the periodic pause test see the
            // latest state.
            this._latestPlayState = this._smoothPlayer.CurrentState.ToString();
            if (!_initDone)
            {
                return;
            }
            RegisterEvent(true, false, false, false, false);
        }

        private void _smoothPlayer_DownloadTrackChanged(object sender, TrackChangedEventArgs e)
        {
            // Recorded even before init, because DoInitThread seeds _previousVideoBitrate from it.
            this._videoBitrate = e.NewTrack.Bitrate.ToString();
            if (!_initDone)
            {
                return;
            }
            RegisterEvent(false, true, false, false, false);
        }
        #endregion

        #region Init thread
        private void StartInitThread()
        {
            Thread initThread = new Thread(new ThreadStart(this.DoInitThread));
            initThread.Start();
        }

        /// <summary>
        /// Retries each missing piece every 100 ms until the IP text contains ';' and the bitrate
        /// list is non-empty. A "0" bitrate result, meaning no video track yet, counts as missing.
        /// </summary>
        public void DoInitThread()
        {
            string myIpAndAS = "";
            string avaliableBitrates = "";

            Thread.Sleep(1000);

            while (!myIpAndAS.Contains(";") || string.IsNullOrWhiteSpace(avaliableBitrates))
            {
                if (!myIpAndAS.Contains(";"))
                {
                    myIpAndAS = GetMyIpAndAS();
                }
                if (string.IsNullOrWhiteSpace(avaliableBitrates))
                {
                    avaliableBitrates = GetAvaliableVideoBitrates();
                }
                if (avaliableBitrates.Equals("0")) {
                    avaliableBitrates = "";
                }
                Thread.Sleep(100);
            }
            // The text before the first ';' becomes the IP and the next segment the AS, each
            // trimmed. Any further segments are ignored.
            string[] toSplit = myIpAndAS.Split(';');
            this._myIp = toSplit[0].Trim();
            this._ispAS = toSplit[1].Trim();
            this._avaliableVideoBitrates = avaliableBitrates;
            // Seeding with the current bitrate makes the first DownloadBitrateChanged compare
            // against what was playing at init.
            this._previousVideoBitrate = string.IsNullOrEmpty(this._videoBitrate) ? "0" : this._videoBitrate;
            this._latestPlayState = this.GetPlayState();
            // RegisterEvent does not check _initDone, so InitialInformation is queued before the
            // flag opens the way for the other events.
            RegisterEvent(false, false, true, false, false);
            _initDone = true;
        }

        #endregion

        #region Info thread
        private Thread infoThread;
        private void StartInfoThread()
        {
            // the last info thread may still drain the queue: the new one waits for it to end, so that one posts at a time on the one web client
            this.infoThread = StartAfter(this.infoThread, this.DoInfoThread);
        }

        // starts the work on a new thread that first waits for the last one to end
        private static Thread StartAfter(Thread lastThread, ThreadStart work)
        {
            // Join blocks only this new thread, not the caller. On the first start lastThread is
            // null and the work runs at once.
            Thread thread = new Thread(new ThreadStart(delegate
            {
                if (lastThread != null)
                {
                    lastThread.Join();
                }
                work();
            }));
            thread.Start();
            return thread;
        }

        public void DoInfoThread()
        {
            #region main loop
            while (this.alive)
            {
                #region waitForAutoSignal
                // Blocks until a RegistrationTask queues an item and signals.
                StatisticsProcess.autoEvent.WaitOne();
                #endregion


                #region waitForClickSignal
                while (this.eventQ.Count > 0)
                {
                    PostInformation toPost;
                    // The item is only read here. It stays at the head of the queue while both
                    // posts run and is removed afterwards.
                    lock (this.eventQ) toPost = this.eventQ.FirstOrDefault();
                    string resultClick = PostMyInformation("http://collector.example:23500/receiveParams2.php", toPost);
                    // A failed post returns the exception's ToString text, which begins with its
                    // System namespace type name. The shared client is then replaced, but the item
                    // is still removed below and not sent again.
                    if (resultClick.StartsWith("System"))
                    {
                        //Lost connection! Try to establish connection again!
                        this.SetDebugTextBlock("Error occured, restarting webclient");
                        _myClient = new WebClient();
                    }
                    else
                    {
                        this.SetDebugTextBlock(resultClick);
                    }

                    // The same item goes to the second endpoint. A failure here also replaces the
                    // shared client, and no debug text is shown.
                    string resultLocal = PostMyInformation("http://reports.example/logger/logScript.php", toPost);
                    if (resultLocal.StartsWith("System"))
                    {
                        _myClient = new WebClient();
                    }

                    lock (this.eventQ) this.eventQ.RemoveAt(0);

                    string playstate = toPost.playState.ToLower();
                    if (toPost.eventName.Equals("PlayStateChanged") && playstate.Equals(this._latestPlayState.ToLower()) && (playstate.Equals("closed") || playstate.Equals("stopped") || toPost.sourceIpAndPort.Equals("127.0.0.1:80")))
                    {
                        this.alive = false;
                    }
                }

                #endregion
            }
            #endregion
        }
        #endregion

        #region Periodic  measurement thread
        private Thread periodicThread;
        private void StartPeriodicMeasurmentThread()
        {
            // the last periodic thread may still sleep out its minute: the new one waits for it to end, so that one sends each ALIVE
            this.periodicThread = StartAfter(this.periodicThread, this.DoPeriodicMeasurement);
        }

        private void DoPeriodicMeasurement()
        {
            // alive is tested only after each 60-second sleep, so a stopped loop can last up to a
            // minute longer.
            while (this.alive)
            {
                // Queues ALIVE once a minute after init, except while the state text is exactly
                // Paused or Stopped.
                bool isNotPlaying = this._latestPlayState.Equals("Paused") || this._latestPlayState.Equals("Stopped");
                if (this._initDone && !isNotPlaying)
                {
                    this.RegisterEvent(false, false, false, true, false);
                }
                Thread.Sleep(60000);
            }
        }

        #endregion


        #region RegisterEvent and RegistrationTask
        /// <summary>
        /// Completes a PostInformation on its own thread, because each getter blocks until the UI
        /// thread answers. Items enter the queue in the order their tasks finish, which need not be
        /// the order RegisterEvent was called.
        /// </summary>
        public class RegistrationTask
        {

            List<PostInformation> eventQ;
            private StatisticsProcess statisticsProcess;
            PostInformation informationObject;

            public RegistrationTask(StatisticsProcess statisticsProcess, List<PostInformation> eventQ, PostInformation informationObject) {
                this.statisticsProcess = statisticsProcess;
                this.eventQ = eventQ;
                this.informationObject = informationObject;
            }

            public void DoWork() {
                Thread newThread = new Thread(new ThreadStart(DoWorkCore));
                newThread.Start();
            }

            private void DoWorkCore() {
                string avgProcessorLoad = statisticsProcess.GetAverageProcessorLoad();
                string avgProcessLoad = statisticsProcess.GetAverageProcessLoad();
                string sourceIpAndPort = statisticsProcess.GetSourceIpAndPort();
                // The "NOT:FOUND" answer from GetSourceIpAndPort becomes this placeholder, which
                // the info thread treats as a stop condition.
                if (sourceIpAndPort.Equals("NOT:FOUND"))
                {
                    sourceIpAndPort = "127.0.0.1:80";
                }
                this.informationObject.avgProcessorLoad = avgProcessorLoad;
                this.informationObject.avgProcessLoad = avgProcessLoad;
                this.informationObject.sourceIpAndPort = sourceIpAndPort;
                // Items are added while the queue holds at most 1000, so it can reach 1001. Beyond
                // that new events are dropped and no signal is sent.
                if (this.eventQ.Count <= 1000)
                {
                    lock (this.eventQ) this.eventQ.Add(this.informationObject);
                    StatisticsProcess.autoEvent.Set();
                }
            }
        }

        /// <summary>
        /// Synchronized locks the instance, so concurrent calls from handlers and threads cannot
        /// interleave their writes to the cause and message fields. The flags are tested in order
        /// and a later one overwrites an earlier one.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void RegisterEvent(bool playStateEvent, bool bitrateEvent, bool initialInfo, bool periodic, bool fullScreen)
        {
            if (playStateEvent)
            {
                this._eventCause = "PlayStateChanged";
                this._eventMessage = this._latestPlayState;
            }
            if (bitrateEvent)
            {
                this._eventCause = "DownloadBitrateChanged";
                int bitratePrevious = Int32.Parse(this._previousVideoBitrate);
                int bitrateNow = Int32.Parse(this._videoBitrate);
                // Equal bitrates count as DOWN. From 600 to 1800 gives UP, and 600 becomes the new
                // previous value of 1800 for the next change.
                if (bitrateNow > bitratePrevious)
                {
                    this._eventMessage = "UP";
                }
                else
                {
                    this._eventMessage = "DOWN";
                }
                this._previousVideoBitrate = bitrateNow.ToString();
            }
            if (initialInfo)
            {
                this._eventCause = "InitialInformation";
                this._eventMessage = "DONE";
            }
            if (periodic) 
            {
                this._eventCause = "PeriodicNotification";
                this._eventMessage = "ALIVE";
            }
            if (fullScreen) 
            {
                this._eventCause = "FullScreenChanged";
                this._eventMessage = this._fullScreen;
            }

            // Seconds since the constructor, rounded to two decimals, for example 75.456 becomes
            // "75.46".
            string timeIncrement = GetTimeSinceStart();

            string guidString = this._guid.ToString();
            // The load and source fields start empty and are filled by RegistrationTask off this
            // thread.
            string averageProcessorLoad = "";
            string averageProcessLoad = "";
            string sourceIpAndPort = "";


            PostInformation informationObject = new PostInformation(this._eventCause, this._eventMessage, this._latestPlayState, this._fullScreen, guidString, averageProcessorLoad, averageProcessLoad, this._videoBitrate, this._avaliableVideoBitrates, this._myIp, this._ispAS, sourceIpAndPort, timeIncrement);
            RegistrationTask registrationTask = new RegistrationTask(this, this.eventQ, informationObject);
            registrationTask.DoWork();
        }

    /// <summary>
    /// Property values become form fields in PostMyInformation. eventName is sent as event and isp
    /// as ispAS.
    /// </summary>
    public class PostInformation {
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
        public PostInformation(string eventName, string eventMessage, string playState, string fullScreen, string clientId, string avgProcessorLoad, string avgProcessLoad, string videoDownloadBitrate, string avaliableVideoBitrates, string myIp, string isp, string sourceIpAndPort, string timeIncrement)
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


    #endregion


        #region Thread-safe functions

        /// <summary>
        /// Dispatches the read to the UI thread and polls every 5 ms until the delegate has written
        /// the result. Called on the UI thread it would wait forever, since the dispatched delegate
        /// could not run.
        /// </summary>
        public string GetAverageProcessorLoad()
        {
            string result = "";
            this._uiView.Dispatcher.BeginInvoke(delegate { result = _analytics.AverageProcessorLoad.ToString(); });
            while (string.IsNullOrWhiteSpace(result))
            {
                Thread.Sleep(5);
            }

            // The text is parsed and rounded to one decimal, so 12.345 is returned as "12.3".
            // Parse and ToString both use the current culture.
            float resultFloat = float.Parse(result);
            double roundedResult = Math.Round(resultFloat, 1);
            result = roundedResult.ToString();

            return result;
        }

        public string GetAverageProcessLoad()
        {
            string result = "";
            this._uiView.Dispatcher.BeginInvoke(delegate { result = _analytics.AverageProcessLoad.ToString(); });
            while (string.IsNullOrWhiteSpace(result))
            {
                Thread.Sleep(5);
            }
            float resultFloat = float.Parse(result);
            double roundedResult = Math.Round(resultFloat, 1);
            result = roundedResult.ToString();

            return result;
        }

        /// <summary>
        /// NOT and FOUND stand in when the player has no source, so the poll loop still ends and
        /// the caller can detect the case.
        /// </summary>
        public string GetSourceIpAndPort() {
            string ip = "";
            string port = "";
            this._smoothPlayer.Dispatcher.BeginInvoke(delegate {
                if (this._smoothPlayer.SmoothStreamingSource == null)
                {
                    ip = "NOT";
                    port = "FOUND";
                }
                else
                {
                    ip = this._smoothPlayer.SmoothStreamingSource.DnsSafeHost;
                    port = this._smoothPlayer.SmoothStreamingSource.Port.ToString();
                }
            
            });
            while (string.IsNullOrWhiteSpace(ip) || string.IsNullOrWhiteSpace(port))
            {
                Thread.Sleep(5);
            }
            return ip + ":"+port;
        }

        /// <summary>
        /// Gives "0" when there is no video track. Otherwise it joins the track bitrates with " -
        /// ", so tracks 300, 600 and 1800 give "300 - 600 - 1800".
        /// </summary>
        public string GetAvaliableVideoBitrates() {
            string result = "";
            TrackInfo[] trackInfoArray = new TrackInfo[0];
            this._smoothPlayer.Dispatcher.BeginInvoke(delegate {
                if (this._smoothPlayer.VideoPlaybackTrack == null)
                {
                    result = "0";
                    return;
                }
                trackInfoArray = this._smoothPlayer.VideoPlaybackTrack.Stream.AvailableTracks.ToArray();
            });
            while(string.IsNullOrWhiteSpace(result))
            {
                // The array stays empty until the dispatched delegate replaces it, so the string
                // is built only once the tracks have arrived.
                if (trackInfoArray.Count() != 0)
                {
                    for (int i = 0; i < trackInfoArray.Count() - 1; i++)
                    {
                        result = result + trackInfoArray[i].Bitrate.ToString() + " - ";
                    }
                    result = result + trackInfoArray[trackInfoArray.Count() - 1].Bitrate.ToString();
                }
                Thread.Sleep(5);
            }
            return result;
        }

        #region HttpClient
        /// <summary>
        /// Sends a GET on the shared client and waits for the download handler's text. It resets
        /// the field for the next call and strips html and body tags. The whole answer is stored in
        /// _myIp, and DoInitThread later replaces it with the part before ';'.
        /// </summary>
        public string GetMyIpAndAS()
        {
            SendHttpMessage("http://reports.example/getIpAndAS.php", "get", "dummy");
            while (this._httpDownResult.Equals(""))
            {
                Thread.Sleep(5);
            }
            string result = this._httpDownResult;
            this._httpDownResult = "";

            result = result.Replace("<html>", "");
            result = result.Replace("</html>", "");
            result = result.Replace("<body>", "");
            result = result.Replace("</body>", "");
            result = result.Trim();

            if (!string.IsNullOrWhiteSpace(result))
            {
                if (!result.Equals(this._myIp))
                {
                    this._myIp = result;
                }
            }
            
            return result;
        }

        public string PostMyInformation(string serverUrl, PostInformation postInformation) {
            // Cleared before sending so the poll below waits for this request's answer rather than
            // an earlier one.
            this._httpUpResult = "";
            _myClient.Headers["Content-Type"] = "application/x-www-form-urlencoded";
            SendHttpMessage(serverUrl, "post", "event=" + postInformation.eventName + "&eventMessage=" + postInformation.eventMessage + "&playState=" + postInformation.playState + "&fullScreen=" + postInformation.fullScreen + "&clientId=" + postInformation.clientId + "&avgProcessorLoad=" + postInformation.avgProcessorLoad + "&avgProcessLoad=" + postInformation.avgProcessLoad + "&videoDownloadBitrate=" + postInformation.videoDownloadBitrate + "&avaliableVideoBitrates=" + postInformation.avaliableVideoBitrates + "&myIp=" + postInformation.myIp + "&ispAS=" + postInformation.isp + "&sourceIpAndPort=" + postInformation.sourceIpAndPort + "&timeIncrement=" + postInformation.timeIncrement);
            while (this._httpUpResult.Equals(""))
            {
                Thread.Sleep(5);
            }
            string result = this._httpUpResult;
            this._httpUpResult = "";

            result = result.Replace("<html>", "");
            result = result.Replace("</html>", "");
            result = result.Replace("<body>", "");
            result = result.Replace("</body>", "");
            result = result.Trim();

            return result;
        }

        private string GetTimeSinceStart() {
            TimeSpan difference = DateTime.UtcNow - _clientStartUpTime;
            double differenceDouble = difference.TotalSeconds;
            string timeSinceStart = Math.Round(differenceDouble, 2).ToString();
            return timeSinceStart;
        }

        /// <summary>
        /// Removing before adding leaves exactly one subscription on the shared client however
        /// often this is called, because equal delegates for the same method are removed. Only
        /// "get" and "post" do anything.
        /// </summary>
        private void SendHttpMessage(string url, string type, string postMessage)
        {
            if (type.Equals("get")) {
                _myClient.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(svcDownloadCompleted);
                _myClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(svcDownloadCompleted);
                _myClient.DownloadStringAsync(new Uri(url));
            }
            if (type.Equals("post")) {
                _myClient.UploadStringCompleted -= new UploadStringCompletedEventHandler(svcUploadCompleted);
                _myClient.UploadStringCompleted += new UploadStringCompletedEventHandler(svcUploadCompleted);
                _myClient.UploadStringAsync(new Uri(url), "POST", postMessage);
            }
        }

        /// <summary>
        /// Error text is stored as well, so the waiting poll always ends, and callers get that text
        /// in place of the server's answer.
        /// </summary>
        void svcDownloadCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                this._httpDownResult = e.Result;
            }
            else
            {
                this._httpDownResult = e.Error.ToString();
            }
        }

        void svcUploadCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                this._httpUpResult = e.Result.ToString();
            }
            else
            {
                this._httpUpResult = e.Error.ToString();
            }
        }

        #endregion


        /// <summary>
        /// Runs the update through the text block's dispatcher, so any thread can call it.
        /// </summary>
        public void SetDebugTextBlock(string toSet)
        {
            this._infoBlock.Dispatcher.BeginInvoke(delegate {
                this._infoBlock.Text = toSet;
            }
            );
        }

        /// <summary>
        /// Same dispatch-and-poll pattern as the load getters, returning the player's current state
        /// as text.
        /// </summary>
        public string GetPlayState()
        {
            string result = "";
            this._smoothPlayer.Dispatcher.BeginInvoke(delegate { result = this._smoothPlayer.CurrentState.ToString(); });
            while (string.IsNullOrWhiteSpace(result))
            {
                Thread.Sleep(5);
            }
            return result;
        }
#endregion

    }
}
