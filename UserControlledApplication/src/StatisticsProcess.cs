/*
 * Collects playback telemetry from a Smooth Streaming player, posts it to a rate-control server
 * and a logging server, and applies the bitrate cap that the rate-control server sends back. The
 * constructor starts three background threads. The first waits until the client's IP/AS and the
 * available video bitrates are known. The second drains a shared queue whenever it is signalled.
 * The third emits a keep-alive each minute during playback. Player callbacks and the periodic
 * thread go through RegisterEvent, which builds a PostInformation and hands it to a
 * RegistrationTask that fills in load and source data on its own thread, enqueues it and signals
 * the sender. HTTP calls are made blocking by polling result fields set from WebClient completion
 * handlers, and player and UI values are read through dispatcher callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Web.Media.SmoothStreaming;

namespace UserControlledApplication
{
    public class StatisticsProcess
    {
        /// <summary>
        /// Set only at the end of DoInitThread. Until then the change callbacks just record their
        /// values without queueing events, and the periodic thread skips its keep-alive.
        /// </summary>
        private bool _initDone = false;
        private Guid _guid;
        /// <summary>
        /// Overwritten by each RegisterEvent call and copied into the PostInformation it builds.
        /// </summary>
        private string _eventCause = "";
        private string _eventMessage = "";
        private static Analytics _analytics;

        private string _avaliableVideoBitrates = "";
        private string _myIp = "";
        private string _ispAS = "";
        private string _videoBitrate = "";
        /// <summary>
        /// Parsed with int.Parse in RegisterEvent, so it must always hold integer text.
        /// DoInitThread seeds it from the bitrate already reported, or "0".
        /// </summary>
        private string _previousVideoBitrate = "0";
        private string _latestPlayState = "";
        /// <summary>
        /// Kept as text because it is posted as-is. fullScreenChanged parses it with bool.Parse, so
        /// it must stay "True"/"False"-style text.
        /// </summary>
        private string _fullScreen = "False";
        private TextBlock _infoBlock;

        private SmoothStreamingMediaElement _smoothPlayer;
        private UIElement _uiView;
        private DateTime _clientStartUpTime;
        
        /// <summary>
        /// One client shared by every GET and POST. Its completion handlers write into the two
        /// result fields below.
        /// </summary>
        private static WebClient _myClient;
        /// <summary>
        /// An empty string means no response has arrived yet. The blocking getters poll these
        /// fields and reset them to empty after reading.
        /// </summary>
        private string _httpDownResult = "";
        private string _httpUpResult = "";

        /// <summary>
        /// RegistrationTask sets it after each enqueue and DoInfoThread waits on it. Several sets
        /// before a wait collapse into one wake-up, which is why the sender drains the whole queue
        /// each time it wakes.
        /// </summary>
        private static AutoResetEvent autoEvent;
        /// <summary>
        /// FIFO of pending posts. Items are appended under a lock by RegistrationTask, and the head
        /// is read and removed under a lock by DoInfoThread.
        /// </summary>
        private List<PostInformation> eventQ;

        public StatisticsProcess(UIElement uiView, SmoothStreamingMediaElement smoothPlayer, TextBlock infoBlock) {
            _uiView = uiView;
            _infoBlock = infoBlock;
            _smoothPlayer = smoothPlayer;
            
            _guid = Guid.NewGuid();

            _infoBlock = infoBlock;
            _myClient = new WebClient();
            _clientStartUpTime = DateTime.UtcNow;
            _analytics = new Analytics();

            _smoothPlayer.IsMuted = true;
            // Shows the per-instance GUID so this client can be matched in the server logs.
            this.SetDebugTextBlock("Debug text should appear here if you're behind the click test bed. If not, you have to check the logs for clientId: " + _guid);

            //Create threads
            eventQ = new List<PostInformation>();

            // Created before the threads start, because the sender thread waits on it immediately.
            autoEvent = new AutoResetEvent(false);
            this.StartInitThread();
            this.StartInfoThread();
            this.StartPeriodicMeasurmentThread();
            
        }

        /// <summary>
        /// bitRate must be integer text because RegisterEvent runs int.Parse on it. It is stored
        /// before the init check so that DoInitThread can seed the previous bitrate from it.
        /// </summary>
        public void downloadBitrateChanged(string bitRate) {
            _videoBitrate = bitRate;

            if(!_initDone)
                return;

            RegisterEvent(false, true, false, false, false);
        }

        /// <summary>
        /// The stored state is also read by DoPeriodicMeasurement, which suppresses keep-alives
        /// while it is "Paused" or "Stopped".
        /// </summary>
        public void playStateChanged(String playState) {
            _latestPlayState = playState;

            if (!_initDone)
                return;

            RegisterEvent(true, false, false, false, false);
            
        }

        /// <summary>
        /// Restricts every video stream in each manifest segment to tracks whose bitrate is at most
        /// rate. The strict comparison against rate + 1 lets a track exactly equal to rate pass.
        /// Example: rate 1500000 with tracks 800000, 1500000 and 2500000 selects the first two.
        /// Touches player objects, so DoInfoThread runs it through the UI dispatcher.
        /// </summary>
        private void setAllowedTrackFromBitrate(ulong rate) {
            
            ulong highRate = rate + 1;

            foreach (SegmentInfo seginfo in _smoothPlayer.ManifestInfo.Segments)
            {
                IList<StreamInfo> allStreams = seginfo.AvailableStreams;

                foreach (StreamInfo stream in allStreams)
                {
                    if (stream.Type == MediaStreamType.Video)
                    {
                        //From all avalable tracks make a list
                        List<TrackInfo> available = new List<TrackInfo>();
                        available = stream.AvailableTracks.ToList();

                        //Keep only the tracks up to the allowed rate
                        IList<TrackInfo> tracksToSelect = available.Where(ti => ti.Bitrate < highRate).ToList();

                        //Restrict playback to the filtered tracks
                        stream.SelectTracks( tracksToSelect , false );
                    }
                }
            }
            
        }

        public void fullScreenChanged(String isFullScreen) {
            // Both sides are parsed, so "true" and "True" compare equal and a repeat of the
            // current state is ignored before anything is stored.
            if (bool.Parse(_fullScreen).Equals(bool.Parse(isFullScreen))) {
                return;
            }
            _fullScreen = isFullScreen;

            if (!_initDone)
                return;

            // The play-state flag is also passed, but the full-screen branch runs last in
            // RegisterEvent, so the event goes out as FullScreenChanged with the new state as its
            // message.
            RegisterEvent(true, false, false, false, true);
        }

        private void StartInitThread()
        {
            
                Thread invoker = new Thread(DoInitThread);
                invoker.Start();
            
        }

        /// <summary>
        /// After a one-second start delay, retries every 100 ms until the IP lookup reply contains
        /// ';' and a non-empty, non-"0" bitrate list is obtained. Each value is fetched again only
        /// while it is still unsatisfied. It then stores the results, queues the InitialInformation
        /// event, and only afterwards sets _initDone to let other events through.
        /// </summary>
        public void DoInitThread() {
            String tempMyIpAndAS = "";
            String tempBitRate = "";

            Thread.Sleep(1000);
            while (!tempMyIpAndAS.Contains(";") || String.IsNullOrWhiteSpace(tempBitRate)) {
                
                if (!tempMyIpAndAS.Contains(";")) {
                    tempMyIpAndAS = GetMyIpAndAS();
                }
                
                if (String.IsNullOrWhiteSpace(tempBitRate)) {
                    tempBitRate = GetAvaliableVideoBitrates();
                }
                // "0" is what GetAvaliableVideoBitrates returns when the player has no video track
                // yet, so it is cleared to force another try.
                if (tempBitRate.Equals("0")) {
                    tempBitRate = "";
                }
                
                Thread.Sleep(100);
            }

            // The lookup reply is expected as "ip;AS". Text after a second ';' is dropped.
            string[] split = tempMyIpAndAS.Split(';');
            _myIp = split[0].Trim();
            _ispAS = split[1].Trim();
            _avaliableVideoBitrates = tempBitRate;


            // Seeds the UP/DOWN comparison with any bitrate reported during start-up, so the first
            // change compares against it instead of zero.
            _previousVideoBitrate = String.IsNullOrEmpty(_videoBitrate) ? "0" : _videoBitrate;
            

            RegisterEvent(false, false, true, false, false);

            _initDone = true;
        }

        private void StartInfoThread() {
            Thread invoker = new Thread(DoInfoThread);
            invoker.Start();
        }
        
        /// <summary>
        /// Each wake-up posts every queued item in order. The rate-control reply is shown in the
        /// debug block, and the text after its last '=' is parsed as a bitrate. For example,
        /// "rate=1500000" yields 1500000, which is applied as a track cap on the UI thread. A reply
        /// without '=' is parsed whole (LastIndexOf gives -1), and a failed parse leaves 0, which
        /// changes nothing. The same item is then posted to the logger.
        /// </summary>
        public void DoInfoThread() {

            while (true) {

                autoEvent.WaitOne();

                    while (eventQ.Count > 0) {

                        PostInformation info;
                        // The head is only read here, not removed, so it stays queued while both
                        // posts run.
                        lock (eventQ) info = eventQ.FirstOrDefault();

                        string postReturned = PostMyInformation(PostCore + "receiveParams2.php", info);
                        SetDebugTextBlock(postReturned);

                        string parseReturned = postReturned.Substring(postReturned.LastIndexOf('=') + 1);
                        ulong userPreferredRateLong;
                        ulong.TryParse(parseReturned, out userPreferredRateLong);
                        if (userPreferredRateLong != 0) {
                            _uiView.Dispatcher.BeginInvoke(() => setAllowedTrackFromBitrate(userPreferredRateLong));
                        }

                        SetDebugTextBlock(parseReturned);
                        PostMyInformation(LogPath, info);
                        // Removal happens after both posts. Index 0 is the item just sent, since
                        // only this thread removes items.
                        lock (eventQ) eventQ.RemoveAt(0);

                    }
                }
        }
        
        private void StartPeriodicMeasurmentThread() {
            Thread invoker = new Thread(DoPeriodicMeasurement);
            invoker.Start();
        }

        /// <summary>
        /// Checks once every 60 seconds. The initial empty play state counts as playing, so
        /// keep-alives start as soon as init finishes.
        /// </summary>
        private void DoPeriodicMeasurement() {
            while (true) {
                bool isNotPlaying = _latestPlayState.Equals("Paused") || _latestPlayState.Equals("Stopped");
                if (_initDone && !isNotPlaying) {
                    RegisterEvent(false, false, false, true, false);
                }
                
                Thread.Sleep(60000);
            }
        }

        /// <summary>
        /// Lets only one RegisterEvent run at a time per instance. This keeps the shared cause,
        /// message and previous-bitrate fields consistent between callers on different threads.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void RegisterEvent(bool playStateEvent, bool bitrateEvent, bool initialInfo, bool periodic, bool fullScreen)
        {
            // The flags are checked in this order, and each true flag overwrites cause and
            // message, so the last true flag decides the event.
            if (playStateEvent )
            {
                _eventCause = "PlayStateChanged";
                _eventMessage = _latestPlayState;
                
            }

            if(bitrateEvent)
            {

                _eventCause = "DownloadBitrateChanged";

                // Equal bitrates report DOWN. Example: previous 800000 and present 1500000 gives
                // UP, and 1500000 becomes the new previous value.
                int previous = int.Parse(_previousVideoBitrate);
                int present = int.Parse(_videoBitrate);

                if (present > previous)
                {
                    _eventMessage = "UP";
                }
                else
                {
                    _eventMessage = "DOWN";
                }

                _previousVideoBitrate = present.ToString();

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

            if (fullScreen) {
                _eventCause = "FullScreenChanged";
                _eventMessage = _fullScreen;
            }

            string timeIncrement = GetTimeSinceStart();
            string clientId = _guid.ToString();

            // Left empty here. RegistrationTask fills them on its own thread because reading them
            // waits on the UI dispatcher.
            string avgProcessLoad = "" ;
            string avgProcessorLoad = "" ;
            string sourceIpAndPort = "" ;
            
            PostInformation informationObject = new PostInformation(_eventCause, _eventMessage, _latestPlayState, _fullScreen, clientId, 
                avgProcessorLoad, avgProcessLoad,
                _videoBitrate, _avaliableVideoBitrates, _myIp, _ispAS, 
                sourceIpAndPort, timeIncrement);

            // Returns at once because DoWork starts a new thread. The synchronized RegisterEvent
            // therefore never waits on the dispatcher-bound reads.
            RegistrationTask registrationTask = new RegistrationTask( this, eventQ, informationObject) ;
            registrationTask.DoWork();
        }

        /// <summary>
        /// Reads the load on the UI thread through the dispatcher, polls every 5 ms until the text
        /// is set, then rounds it to one decimal, e.g. 12.345 gives "12.3". Callers must be worker
        /// threads, because the dispatcher callback has to run while this method polls.
        /// </summary>
        public String GetAverageProcessorLoad()
        {
            string resultAsString = "";

            _uiView.Dispatcher.BeginInvoke(() => { resultAsString = _analytics.AverageProcessorLoad.ToString(); });

            while (String.IsNullOrWhiteSpace(resultAsString)) {
                Thread.Sleep(5);
            }

            float resultAsFloat = float.Parse(resultAsString);
            double roundedDouble = Math.Round(resultAsFloat, 1);
            resultAsString = roundedDouble.ToString();

            return resultAsString;
        }

        /// <summary>
        /// Same dispatcher-and-poll pattern as GetAverageProcessorLoad, for the process load, also
        /// rounded to one decimal.
        /// </summary>
        public String GetAverageProcessLoad() {

            string resultAsString = "" ;

            _uiView.Dispatcher.BeginInvoke(() => { resultAsString = _analytics.AverageProcessLoad.ToString(); });

            while (String.IsNullOrWhiteSpace(resultAsString)) {
                Thread.Sleep(5);
            }

            float resultAsFloat = float.Parse(resultAsString);
            double roundedDouble = Math.Round(resultAsFloat, 1);
            resultAsString = roundedDouble.ToString();

            return resultAsString;
        }
        
        /// <summary>
        /// Reads the host and port of the player's source URI on the player's dispatcher and waits
        /// until both are set. Example result: "media.host:80".
        /// </summary>
        public String GetSourceIpAndPort() {
            String ip = "";
            String port = "";

            _smoothPlayer.Dispatcher.BeginInvoke(() => {
                ip = _smoothPlayer.SmoothStreamingSource.DnsSafeHost;
                port = _smoothPlayer.SmoothStreamingSource.Port.ToString();
            });

            while (String.IsNullOrWhiteSpace(ip) || String.IsNullOrWhiteSpace(port)) {
                Thread.Sleep(5);
            }

            return ip + ":" + port;
        }

        /// <summary>
        /// The dispatcher callback either sets "0" when there is no video track or copies the track
        /// list. The polling loop then joins the bitrates with " - ", e.g. "300000 - 800000 -
        /// 1500000", or returns the single bitrate alone.
        /// </summary>
        public String GetAvaliableVideoBitrates() {
            String result = "";
            TrackInfo[] infos = new TrackInfo[0];
            
            _smoothPlayer.Dispatcher.BeginInvoke(() => {
                if (_smoothPlayer.VideoPlaybackTrack == null) {
                    result = "0";
                    return;
                }
                infos =_smoothPlayer.VideoPlaybackTrack.Stream.AvailableTracks.ToArray();
            });

            while (String.IsNullOrWhiteSpace(result)) {
                if (infos.Count() != 0) {
                    if (infos.Count() != 1) {
                        for (int i = 0; i < infos.Count() - 1; i++) {
                            result = result + infos[i].Bitrate + " - ";
                        }

                        result = result + infos[infos.Count() - 1].Bitrate;
                    }
                    else { //If only one result is returned, there are no alternatives. Start downloading that.
                        result = infos[0].Bitrate.ToString();
                    }
                }
                Thread.Sleep(5);
            }

            return result;
        }

        /// <summary>
        /// LogPath and the IP lookup path are built on this base. PostCore is the base of the
        /// rate-control endpoint.
        /// </summary>
        private const string CapURL = "http://stats-logging.example";
        private const string PostCore = "http://rate-control.example:23500/";
        private const string LogPath = CapURL + "/logger/logScript.php";
        private const string GetMyIpAndASPath = CapURL + "/getIpAndAS.php";

        /**
         * Blockingly returns a string with my ip and the AS of my ISP.
         **/
        public String GetMyIpAndAS() {
            // Sends a GET and polls until the completion handler stores a reply, then clears the
            // field for the next call. On failure the stored error text is returned instead, and
            // DoInitThread keeps retrying while the result lacks ';'.
            SendHttpMessage(GetMyIpAndASPath, "get", "dummy");

            while (_httpDownResult.Equals("")) {
                Thread.Sleep(5);
            }

            String result = _httpDownResult;
            _httpDownResult = "";

            // Strips the wrapper tags so only the body text remains before it is trimmed.
            result = result.Replace("<html>", "");
            result = result.Replace("</html>", "");
            result = result.Replace("<body>", "");
            result = result.Replace("</body>", "");

            result = result.Trim();

            // _myIp takes the whole trimmed reply here, including any ";AS" part, until
            // DoInitThread stores the split value.
            if (!String.IsNullOrWhiteSpace(result) && !result.Equals(_myIp)) {
                _myIp = result;
            }

            return result;
        }

        public String PostMyInformation(String serverUrl, PostInformation postInformation) {
            // Cleared before sending so that a reply left over from an earlier call is not taken
            // as this one's.
            _httpUpResult = "";

            // Set on the shared client before each upload. The body is the item's fields joined as
            // name=value pairs with '&', with the values concatenated as they are.
            _myClient.Headers["Content-Type"] = "application/x-www-form-urlencoded";
            SendHttpMessage(serverUrl, "post",
                "event=" + postInformation.eventName +
                "&eventMessage=" + postInformation.eventMessage +
                "&playState=" + postInformation.playState +
                "&fullScreen=" + postInformation.fullScreen +
                "&clientId=" + postInformation.clientId +
                "&avgProcessorLoad=" + postInformation.avgProcessorLoad +
                "&avgProcessLoad=" + postInformation.avgProcessLoad +
                "&videoDownloadBitrate=" + postInformation.videoDownloadBitrate +
                "&avaliableVideoBitrates=" + postInformation.avaliableVideoBitrates +
                "&myIp=" + postInformation.myIp +
                "&ispAS=" + postInformation.isp +
                "&sourceIpAndPort=" + postInformation.sourceIpAndPort +
                "&timeIncrement=" + postInformation.timeIncrement);

            // On an upload error the handler stores the error text, so this wait ends and the
            // error text is returned and parsed like a normal reply.
            while (_httpUpResult.Equals("")) {
                Thread.Sleep(5);
            }
            String result = _httpUpResult;
            _httpUpResult = "";

            //Strip away checkstandard html bits
            result = result.Replace("<html>", "");
            result = result.Replace("</html>", "");
            result = result.Replace("<body>", "");
            result = result.Replace("</body>", "");

            result = result.Trim();

            return result;
        }

        /// <summary>
        /// Seconds since construction, rounded to two decimals, e.g. 75.4567 s gives "75.46".
        /// </summary>
        private String GetTimeSinceStart() {
            TimeSpan durationSinceStart = DateTime.UtcNow - _clientStartUpTime;
            double secondsSinceStart = durationSinceStart.TotalSeconds;
            string result = Math.Round(secondsSinceStart, 2).ToString();

            return result;
        }

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription across repeated
        /// calls, because removing an absent delegate does nothing. A type other than "get" or
        /// "post" sends nothing.
        /// </summary>
        private void SendHttpMessage(String url, String type, String postMessage) {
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
        /// Either the body or the error text is stored. Both are normally non-empty, which releases
        /// GetMyIpAndAS from its wait.
        /// </summary>
        void svcDownloadCompleted(object sender, DownloadStringCompletedEventArgs e) {
            if (e.Error == null) {
                _httpDownResult = e.Result;
            } else {
                _httpDownResult = e.Error.ToString();
            }
        }

        void svcUploadCompleted(object sender, UploadStringCompletedEventArgs e) {
            if (e.Error == null) {
                _httpUpResult = e.Result.ToString();
            } else {
                _httpUpResult = e.Error.ToString();
            }
        }

        /// <summary>
        /// Marshals the update onto the text block's dispatcher, so worker threads can call it.
        /// </summary>
        public void SetDebugTextBlock(String toSet) {
            _infoBlock.Dispatcher.BeginInvoke(() => _infoBlock.Text = toSet);
        }

        /// <summary>
        /// One instance per registered event. It moves the blocking reads and the enqueue off the
        /// caller's thread.
        /// </summary>
        public class RegistrationTask {
            private List<PostInformation> eventQ;
            private StatisticsProcess statisticsProcess;
            private PostInformation informationObject;

            public RegistrationTask(StatisticsProcess statisticsProcess, List<PostInformation> eventQ, PostInformation informationObject ) {
                this.statisticsProcess = statisticsProcess;
                this.eventQ = eventQ;
                this.informationObject = informationObject;
            }

            /**
             * Creates a thread, and executes async to the parent ThreadPool and its threads.
             **/
            public void DoWork() {
                Thread worker = new Thread(DoWorkCore);
                worker.Start();
            }

            /**
             * Collects information, and queues it for sending to the server. 
             **/
            private void DoWorkCore() {
                // Each of these three getters blocks until a dispatcher callback has run.
                string avgProcessorLoad = statisticsProcess.GetAverageProcessorLoad();
                string avgProcessLoad = statisticsProcess.GetAverageProcessLoad();
                string sourceIpAndPort = statisticsProcess.GetSourceIpAndPort();
                this.informationObject.avgProcessorLoad = avgProcessorLoad;
                this.informationObject.avgProcessLoad = avgProcessLoad;
                this.informationObject.sourceIpAndPort = sourceIpAndPort;
                // Once more than 1000 items are waiting, the new item is dropped and the sender is
                // not signalled.
                if (eventQ.Count > 1000) { //Implements a watchdog timer that stops "screams" of messages. 
                }
                else {

                    lock (eventQ) eventQ.Add(this.informationObject);
                    // Signalled after the add, so the sender finds the item when it wakes.
                    StatisticsProcess.autoEvent.Set();
                }
            }
        }

        /**
         * This class consists of all the information to be sent to the server at any given time.
         * 
         **/
        public class PostInformation {

            /// <summary>
            /// Every value is carried as text. The properties are settable because RegistrationTask
            /// fills the load and source fields after construction.
            /// </summary>
            public PostInformation(String eventName, String eventMessage, String playState, String fullScreen, String clientId, String avgProcessorLoad, String avgProcessLoad, String videoDownloadBitrate, String avaliableVideoBitrates, String myIp, String isp, String sourceIpAndPort, String timeIncrement) {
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

            private String _eventName;
            public String eventName
            {
                get { return _eventName; }
                set { _eventName = value; }
            }

            private String _eventMessage;
            public String eventMessage
            {
                get { return _eventMessage; }
                set { _eventMessage = value; }
            }

            private String _playState;
            public String playState
            {
                get { return _playState; }
                set { _playState = value; }
            }

            private String _fullScreen;
            public String fullScreen
            {
                get { return _fullScreen; }
                set { _fullScreen = value; }
            }

            private String _clientId;
            public String clientId
            {
                get { return _clientId; }
                set { _clientId = value; }
            }

            private String _avgProcessorLoad;
            public String avgProcessorLoad
            {
                get { return _avgProcessorLoad; }
                set { _avgProcessorLoad = value; }
            }

            private String _avgProcessLoad;
            public String avgProcessLoad
            {
                get { return _avgProcessLoad; }
                set { _avgProcessLoad = value; }
            }


            private String _videoDownloadBitrate;
            public String videoDownloadBitrate
            {
                get { return _videoDownloadBitrate; }
                set { _videoDownloadBitrate = value; }
            }
            private String _avaliableVideoBitrates;
            public String avaliableVideoBitrates
            {
                get { return _avaliableVideoBitrates; }
                set { _avaliableVideoBitrates = value; }
            }
            private String _myIp;
            public String myIp
            {
                get { return _myIp; }
                set { _myIp = value; }
            }
            private String _isp;
            public String isp
            {
                get { return _isp; }
                set { _isp = value; }
            }
            private String _sourceIpAndPort;
            public String sourceIpAndPort
            {
                get { return _sourceIpAndPort; }
                set { _sourceIpAndPort = value; }
            }

            private String _timeIncrement;
            /// <summary>
            /// Seconds since the client started, as produced by GetTimeSinceStart.
            /// </summary>
            public String timeIncrement
            {
                get { return _timeIncrement; }
                set { _timeIncrement = value; }
            }
        }
    }
}
