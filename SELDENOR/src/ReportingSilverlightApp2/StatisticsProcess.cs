/*
 * Reports playback statistics for one smooth-streaming element to a collector service over HTTP.
 * Play-state, download-track and full-screen events, along with a once-a-minute timer, go through
 * RegisterEvent, which copies the current fields into a PostInformation. A RegistrationTask thread
 * then adds load and source values, queues the item and signals the info thread, which posts
 * queued items oldest first. Background threads read UI-side values by dispatching the read and
 * sleeping in 5 ms steps until a string field fills, and HTTP replies come back the same way.
 * Events post nothing until the init thread has sent InitialInformation.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.Media.SmoothStreaming;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ReportingSilverlightApp2
{
    public class StatisticsProcess
    {
        /// <summary>
        /// Client id sent with every post and shown in the debug text; new for each instance.
        /// </summary>
        private Guid _guid;
        /// <summary>
        /// Static, so each new instance replaces it; it is only read on the UI thread through the
        /// dispatcher.
        /// </summary>
        private static Analytics _analytics;
        private TextBlock _infoBlock;
        private SmoothStreamingMediaElement _smoothPlayer;
        private UIElement _uiView;

        /// <summary>
        /// Everything copied into a post is kept as text: _fullScreen holds "True" or "False", and
        /// the bitrates hold decimal strings that RegisterEvent parses.
        /// </summary>
        private string _eventCause = "";
        private string _eventMessage = "";
        private string _avaliableVideoBitrates = "";
        private string _myIp = "";
        private string _ispAS = "";
        private string _videoBitrate = "";
        /// <summary>
        /// Starts at "0", so until the init thread sets a baseline, the first track change compares
        /// against zero and reports UP for any positive bitrate.
        /// </summary>
        private string _previousVideoBitrate = "0";
        private string _latestPlayState = "";
        private string _fullScreen = "False";

        /// <summary>
        /// Filled by the WebClient completion handlers with the reply or the error's text. The
        /// waiting thread polls until the field is non-empty, then clears it for the next request.
        /// </summary>
        string _httpDownResult = "";
        string _httpUpResult = "";

        /// <summary>
        /// Gates registration: handlers still record values before it turns true, but they queue
        /// nothing.
        /// </summary>
        private bool _initDone = false;
        private DateTime _clientStartUpTime;
        /// <summary>
        /// Static and shared by all instances; a new client replaces it after a failed post.
        /// </summary>
        private static WebClient _myClient;

        public StatisticsProcess(UIElement uiView, SmoothStreamingMediaElement smoothPlayer, TextBlock infoBlock)
        {
            _uiView = uiView;
            _infoBlock = infoBlock;
            _smoothPlayer = smoothPlayer;

            _guid = Guid.NewGuid();
            _infoBlock = infoBlock;

            // Each new instance replaces the shared client and the shared signal below.
            _myClient = new WebClient();
            _clientStartUpTime = DateTime.UtcNow;
            _analytics = new Analytics();
            SetDebugTextBlock("Debug text should appear here if you're behind the click test bed. If not, you have to check the logs for clientId: " + _guid);

            // The queue and signal must exist before StartInfoThread, because the info thread
            // waits on autoEvent straight away.
            eventQ = new List<PostInformation>();
            autoEvent = new AutoResetEvent(false);

            StartInitThread();
            StartInfoThread();
            StartPeriodicMeasurmentThread();

            // The element's events are hooked only after the three threads have started; events
            // that arrive before init completes only update fields.
            _smoothPlayer.DownloadTrackChanged += new EventHandler<TrackChangedEventArgs>(_smoothPlayer_DownloadTrackChanged);
            _smoothPlayer.CurrentStateChanged += new RoutedEventHandler(_smoothPlayer_CurrentStateChanged);
            Application.Current.Host.Content.FullScreenChanged += new EventHandler(Content_FullScreenChanged);
        }

        void Content_FullScreenChanged(object sender, EventArgs e)
        {
            bool fullScreen = Application.Current.Host.Content.IsFullScreen;
            string stringFullScreen = fullScreen.ToString();
            // Compares the two states as booleans and returns when nothing changed. A real change
            // is stored even before init, but it is only reported afterwards.
            if(bool.Parse(_fullScreen).Equals(bool.Parse(stringFullScreen)))
            {
                return;
            }
            _fullScreen = stringFullScreen;
            if(!_initDone)
            {
                return;
            }
            RegisterEvent(true, false, false, false, true);
        }

        void _smoothPlayer_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            // A state change after the threads have stopped sets alive again and starts fresh info
            // and periodic threads, each of which first waits for its predecessor to end.
            if(!alive)
            {
                alive = true;
                StartInfoThread();
                StartPeriodicMeasurmentThread();
            }
            _latestPlayState = _smoothPlayer.CurrentState.ToString();
            if(!_initDone)
            {
                return;
            }
            RegisterEvent(true, false, false, false, false);
        }

        void _smoothPlayer_DownloadTrackChanged(object sender, TrackChangedEventArgs e)
        {
            // Stores the new track's bitrate; RegisterEvent compares it with the previous one to
            // report UP or DOWN.
            _videoBitrate = e.NewTrack.Bitrate.ToString();
            if(!_initDone)
            {
                return;
            }
            RegisterEvent(false, true, false, false, false);
        }

        private void StartInitThread()
        {
            Thread thread = new Thread(new ThreadStart(DoInitThread));
            thread.Start();
        }
        /// <summary>
        /// Waits one second, then retries every 100 ms until the address lookup returns text
        /// containing ';' and the element lists at least one bitrate. A "0" answer, meaning no
        /// video track yet, counts as no bitrates.
        /// </summary>
        public void DoInitThread()
        {
            string myIpAndAS = "";
            string avaliableBitrates = "";       
            Thread.Sleep(1000);
            while(!myIpAndAS.Contains(";") || 
                  string.IsNullOrWhiteSpace(avaliableBitrates))
            {
                if(!myIpAndAS.Contains(";"))
                {
                    myIpAndAS = GetMyIpAndAS();
                }
                if(string.IsNullOrWhiteSpace(avaliableBitrates))
                {
                    avaliableBitrates = GetAvaliableVideoBitrates();
                }
                if(avaliableBitrates.Equals("0"))
                {
                    avaliableBitrates = "";
                }
                Thread.Sleep(100);
            }
            // The reply is split as address;AS, so "a ; b" gives _myIp "a" and _ispAS "b".
            string[] answerArray = myIpAndAS.Split(';');
            _myIp = answerArray[0].Trim();
            _ispAS = answerArray[1].Trim();
            _avaliableVideoBitrates = avaliableBitrates;
            // The bitrate seen so far becomes the baseline for the first UP or DOWN comparison.
            _previousVideoBitrate = string.IsNullOrEmpty(_videoBitrate) ? "0" : _videoBitrate;
            _latestPlayState = GetPlayState();
            // InitialInformation is registered before _initDone turns true, so it is queued ahead
            // of anything the handlers register.
            RegisterEvent(false, false, true, false, false);
            _initDone = true;
        }

        /// <summary>
        /// Pending posts, oldest first. Adds and removals lock it, and the info thread posts the
        /// head before removing it.
        /// </summary>
        List<PostInformation> eventQ;
        private Thread infoThread;
        private void StartInfoThread()
        {
            // the last info thread may still drain the queue: the new one waits for it to end, so that one posts at a time on the one web client
            infoThread = StartAfter(infoThread, DoInfoThread);
        }

        // starts the work on a new thread that first waits for the last one to end
        private static Thread StartAfter(Thread lastThread, ThreadStart work)
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                // Join blocks the new thread, not the caller, until the earlier thread returns; a
                // null predecessor means this is the first start.
                if(lastThread != null)
                {
                    lastThread.Join();
                }
                work();
            }));
            thread.Start();
            return thread;
        }
        /// <summary>
        /// Each signal wakes the thread to drain the whole queue. Because an AutoResetEvent lets
        /// one wait through per Set, several Set calls before it wakes cause a single drain pass.
        /// </summary>
        public void DoInfoThread()
        {
            while(alive)
            {   
                autoEvent.WaitOne();
                while(eventQ.Count > 0)
                {
                    PostInformation postInformation;
                    lock(eventQ) postInformation = eventQ.FirstOrDefault();
                    // A reply starting with "System" is the text of an exception caught by the
                    // upload handler, and the client is then replaced.
                    string answer = PostMyInformation("http://collector.stats.example:23500/receiveParams2.php", postInformation);
                    if(answer.StartsWith("System"))
                    {
                        SetDebugTextBlock("Error occured, restarting webclient");
                        _myClient = new WebClient();
                    }
                    else
                    {
                        SetDebugTextBlock(answer);
                    }
                    //Text logging possibility
                    PostMyInformation("http://logging.stats.example/logger/logScript.php", postInformation);
                    // This checks the collector's answer again; the logging reply is discarded.
                    if(answer.StartsWith("System"))
                    {
                        _myClient = new WebClient();
                    }
                    // The item is removed only after posting, so anything added during the post
                    // stays queued behind it.
                    lock(eventQ) eventQ.RemoveAt(0);
                    string playState = postInformation.playState.ToLower();
                    // Posting a PlayStateChanged whose state matches the latest one and is closed
                    // or stopped, or whose source is the fallback address, clears alive. The inner
                    // loop still empties the queue, and then the outer loop ends.
                    if(postInformation.eventName.Equals("PlayStateChanged") && playState.Equals(_latestPlayState.ToLower()) && (playState.Equals("closed") || playState.Equals("stopped") || postInformation.sourceIpAndPort.Equals("127.0.0.1:80")))
                    {
                        alive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Static, so it is shared by all instances; a new instance replaces it.
        /// </summary>
        private static AutoResetEvent autoEvent;
        /// <summary>
        /// Stop flag shared by the info and periodic threads. The info thread clears it, and a
        /// play-state change sets it again.
        /// </summary>
        private bool alive = true;
        private Thread periodicThread;
        private void StartPeriodicMeasurmentThread()
        {
            // the last periodic thread may still sleep out its minute: the new one waits for it to end, so that one sends each ALIVE
            periodicThread = StartAfter(periodicThread, DoPeriodicMeasurement);
        }        

        


        /// <summary>
        /// Sends ALIVE once a minute after init, unless the last state was Paused or Stopped.
        /// Because it sleeps a full minute before checking alive again, it can outlive the stop by
        /// up to a minute.
        /// </summary>
        private void DoPeriodicMeasurement()
        {
            while(alive)
            {
                bool playStateIsPausedOrStopped = (_latestPlayState.Equals("Paused") || _latestPlayState.Equals("Stopped"));
                if(_initDone && !playStateIsPausedOrStopped)
                {
                    RegisterEvent(false, false, false, true, false);
                }
                Thread.Sleep(60 * 1000);
            }
        }

        



        /// <summary>
        /// Finishes an event off the caller's thread, because the load and source lookups block
        /// until the UI thread answers.
        /// </summary>
        public class RegistrationTask
        {
            private List<PostInformation> eventQ;
            private StatisticsProcess statisticsProcess;
            private PostInformation informationObject;

            public RegistrationTask(StatisticsProcess statisticsProcess, List<PostInformation> eventQ, PostInformation informationObject)
            {
                this.statisticsProcess = statisticsProcess;
                this.eventQ = eventQ;
                this.informationObject = informationObject;
            }

            public void DoWork()
            {
                Thread newThread = new Thread(new ThreadStart(DoWorkCore));
                newThread.Start();
            }

            private void DoWorkCore()
            {
                string avgProcessorLoad = statisticsProcess.GetAverageProcessorLoad();
                string avgProcessLoad = statisticsProcess.GetAverageProcessLoad();
                string sourceIpAndPort = statisticsProcess.GetSourceIpAndPort();
                // Without a streaming source the lookup yields "NOT:FOUND", which is replaced by
                // the loopback fallback; DoInfoThread treats that same value as a reason to stop.
                if(sourceIpAndPort.Equals("NOT:FOUND"))
                {
                    sourceIpAndPort = "127.0.0.1:80";
                }
                informationObject.avgProcessorLoad = avgProcessorLoad;
                informationObject.avgProcessLoad = avgProcessLoad;
                informationObject.sourceIpAndPort = sourceIpAndPort;

                // Once more than 1000 items are waiting, new events are dropped rather than
                // queued.
                if(eventQ.Count > 1000)
                {
                    return;
                }
                lock(eventQ) eventQ.Add(informationObject);
                autoEvent.Set();
            }
        }
        
        /// <summary>
        /// Synchronized locks on this instance, so registrations from UI handlers, the init thread
        /// and the periodic thread build their posts one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void RegisterEvent(bool playStateEvent, bool bitrateEvent, bool initialInfo, bool periodic, bool fullScreen)
        {
            // Flags are applied in order, and a later true flag overwrites the cause and message.
            // The full-screen handler sets both the play-state and full-screen flags, so it is
            // sent as FullScreenChanged.
            if(playStateEvent)
            {
                _eventCause = "PlayStateChanged";
                _eventMessage = _latestPlayState;
            }
            if(bitrateEvent)
            {
                _eventCause = "DownloadBitrateChanged";
                // Both values are decimal strings: a previous "1500000" and a current "2100000"
                // give UP, and an equal value counts as DOWN.
                int previous = int.Parse(_previousVideoBitrate);
                int now = int.Parse(_videoBitrate);
                if(now > previous)
                {
                    _eventMessage = "UP";
                }
                else
                {
                    _eventMessage = "DOWN";
                }
                _previousVideoBitrate = now.ToString();
            }
            if(initialInfo)
            {
                _eventCause = "InitialInformation";
                _eventMessage = "DONE";
            }
            if(periodic)
            {
                _eventCause = "PeriodicNotification";
                _eventMessage = "ALIVE";
            }
            if(fullScreen)
            {
                _eventCause = "FullScreenChanged";
                _eventMessage = _fullScreen;
            }
            // Load and source start empty here; RegistrationTask fills them in before queueing.
            string timeString = GetTimeSinceStart();
            string clientId = _guid.ToString();
            string avgProcessorLoad = "";
            string avgProcessLoad = "";
            string sourceIpAndPort = "";
            PostInformation postInformation = new PostInformation(_eventCause, _eventMessage, _latestPlayState, _fullScreen, clientId, avgProcessorLoad, avgProcessLoad, _videoBitrate, _avaliableVideoBitrates, _myIp, _ispAS, sourceIpAndPort, timeString);

            RegistrationTask registrationTask = new RegistrationTask(this, eventQ, postInformation);
            registrationTask.DoWork();
        }
        
        /// <summary>
        /// Dispatches the read to the UI thread and sleeps in 5 ms steps until the text arrives, so
        /// it must not be called on the UI thread. The value is rounded to one decimal, so 23.456
        /// becomes 23.5.
        /// </summary>
        public string GetAverageProcessorLoad()
        {
            string result = "";
            _uiView.Dispatcher.BeginInvoke(() =>
            {
                result = _analytics.AverageProcessorLoad.ToString();
            });
            while(string.IsNullOrWhiteSpace(result))
            {
                Thread.Sleep(5);
            }
            float answer = float.Parse(result);
            double roundedOff = Math.Round(answer, 1);
            result = roundedOff.ToString();
            return result;
        }
        /// <summary>
        /// Same dispatch-and-wait pattern, for this process's own load.
        /// </summary>
        public string GetAverageProcessLoad()
        {
            string result = "";
            _uiView.Dispatcher.BeginInvoke(() =>
            {
                result = _analytics.AverageProcessLoad.ToString();
            });
            while(string.IsNullOrWhiteSpace(result))
            {
                Thread.Sleep(5);
            }
            float answer = float.Parse(result);
            double roundedOff = Math.Round(answer, 1);
            result = roundedOff.ToString();
            return result;
        }
        /// <summary>
        /// Returns host:port of the streaming source, read on the element's thread, or "NOT:FOUND"
        /// when there is no source.
        /// </summary>
        public string GetSourceIpAndPort()
        {   
            string ip = "";
            string port = "";
            _smoothPlayer.Dispatcher.BeginInvoke(() =>
            {
                if (_smoothPlayer.SmoothStreamingSource == null)
                {
                    ip = "NOT";
                    port = "FOUND";
                    return;
                }
                ip = _smoothPlayer.SmoothStreamingSource.DnsSafeHost;
                port = _smoothPlayer.SmoothStreamingSource.Port.ToString();
            });
            while (string.IsNullOrWhiteSpace(ip) ||
                   string.IsNullOrWhiteSpace(port))
            {
                Thread.Sleep(5);
            }
            return ip + ":" + port;
        }
        /// <summary>
        /// Returns "0" when there is no video track. Otherwise the waiting thread joins the
        /// dispatched array's bitrates with " - ", so tracks of 300000, 800000 and 1500000 give
        /// "300000 - 800000 - 1500000".
        /// </summary>
        public string GetAvaliableVideoBitrates()
        {
            string answer = "";
            TrackInfo[] avaliableVideoBitrates = new TrackInfo[0];
            _smoothPlayer.Dispatcher.BeginInvoke(() =>
            {
                if (_smoothPlayer.VideoPlaybackTrack == null)
                {
                    answer = "0";
                    return;
                }
                avaliableVideoBitrates = _smoothPlayer.VideoPlaybackTrack.Stream.AvailableTracks.ToArray();
            });
            while(string.IsNullOrWhiteSpace(answer))
            {
                if(avaliableVideoBitrates.Count() != 0)
                {
                    for(int i = 0; i < avaliableVideoBitrates.Count() - 1; i++)
                    {
                        answer += avaliableVideoBitrates[i].Bitrate + " - ";
                    }
                    answer += avaliableVideoBitrates[avaliableVideoBitrates.Count() - 1].Bitrate;
                }
                Thread.Sleep(5);
            }
            return answer;
        }
        /// <summary>
        /// Sends a GET and waits for the download handler to fill _httpDownResult, clears it for
        /// the next call, then strips html and body tags from the reply.
        /// </summary>
        public string GetMyIpAndAS()
        {
            SendHttpMessage("http://logging.stats.example/getIpAndAS.php", "get", "dummy");            
            while (_httpDownResult.Equals(""))
            {
                Thread.Sleep(5);
            }
            string returnString = _httpDownResult;
            _httpDownResult = "";
            returnString = returnString.Replace("<html>", "");
            returnString = returnString.Replace("</html>", "");
            returnString = returnString.Replace("<body>", "");
            returnString = returnString.Replace("</body>", "");
            returnString = returnString.Trim();
            // _myIp holds the whole reply until DoInitThread overwrites it with the part before
            // ';'.
            if (!string.IsNullOrWhiteSpace(returnString) && !returnString.Equals(_myIp))
            {
                _myIp = returnString;
            }
            return returnString;
        }
        /// <summary>
        /// Builds a form body from the fields in a fixed order, with isp sent under the key ispAS,
        /// and blocks until the upload handler replies.
        /// </summary>
        public string PostMyInformation(string serverUrl, PostInformation postInformation)
        {
            // Cleared before sending, so the wait below sees only this request's reply.
            _httpUpResult = "";
            _myClient.Headers["Content-Type"] = "application/x-www-form-urlencoded";

            SendHttpMessage(serverUrl,
                            "post",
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

            while (_httpUpResult.Equals(""))
            {
                Thread.Sleep(5);
            }
            string returnString = _httpUpResult;
            _httpUpResult = "";
            returnString = returnString.Replace("<html>", "");
            returnString = returnString.Replace("</html>", "");
            returnString = returnString.Replace("<body>", "");
            returnString = returnString.Replace("</body>", "");
            returnString = returnString.Trim();
            return returnString;
        }

        /// <summary>
        /// One queued report with every value as a string; RegistrationTask fills the load and
        /// source fields after construction.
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
        /// <summary>
        /// Seconds since this instance was created, rounded to two decimals; 75.4567 s gives
        /// "75.46".
        /// </summary>
        string GetTimeSinceStart()
        {
            TimeSpan delta = DateTime.UtcNow - _clientStartUpTime;
            double deltaTime = delta.TotalSeconds;
            string realtime = Math.Round(deltaTime, 2).ToString();
            return realtime;
        }

        /// <summary>
        /// Removing and then re-adding the handler keeps exactly one subscription on the shared
        /// client, however many requests are sent. Only "get" and "post" do anything.
        /// </summary>
        private void SendHttpMessage(string url, string type, string postMessage)
        {
            if (type.Equals("get"))
            {
                _myClient.DownloadStringCompleted -= svcDownloadCompleted;
                _myClient.DownloadStringCompleted += svcDownloadCompleted;
                _myClient.DownloadStringAsync(new Uri(url));
            }
            if (type.Equals("post"))
            {
                _myClient.UploadStringCompleted -= svcUploadCompleted;
                _myClient.UploadStringCompleted += svcUploadCompleted;
                _myClient.UploadStringAsync(new Uri(url), "POST", postMessage);
            }
        }
        /// <summary>
        /// Stores the reply, or the exception's text on failure, so the poller sees a non-empty
        /// value unless the reply itself is empty.
        /// </summary>
        private void svcDownloadCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                _httpDownResult = e.Result;
                return;
            }
            _httpDownResult = e.Error.ToString();
        }
        /// <summary>
        /// Same rule as the download handler, for posts.
        /// </summary>
        private void svcUploadCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                _httpUpResult = e.Result.ToString();
                return;
            }
            _httpUpResult = e.Error.ToString();
        }


        /// <summary>
        /// Sets the text on the block's own thread, so any thread may call this.
        /// </summary>
        public void SetDebugTextBlock(string toSet)
        {
            _infoBlock.Dispatcher.BeginInvoke(() =>
            {
                _infoBlock.Text = toSet;
            });
        }

        /// <summary>
        /// Same wait pattern, reading the element's current state on its own thread.
        /// </summary>
        public string GetPlayState()
        {
            string result = "";
            _smoothPlayer.Dispatcher.BeginInvoke(() =>
            {
                result = _smoothPlayer.CurrentState.ToString();
            });

            while (string.IsNullOrWhiteSpace(result))
            {
                Thread.Sleep(5);
            }
            return result;
        }
    }

   

}
