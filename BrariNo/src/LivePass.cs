using System;
using System.Collections;
using System.Collections.Generic;

namespace BrariNo
{
	public class LivePass
	{
		//
		// User-visible elements:
		//
		// - init(): must be called before classes in this library can be used. It allows the backend to be
		//   specified (as serviceUrl). The outcome of the initialization is reported to the callback.
		//
		// - ready: read-only attribute reports whether the init() operation has completed successfully.
		//
		// - cleanup(): cleans up all monitoring sessions, stops the stats timer and shuts down the library.
		//   It should be called last.
		//
		// - createMonitoringSession(): Returns a FennoniaLightSession instance that monitors the given streamer.
		//
		// - getMonitoringSession(): Looks up the FennoniaLightSession instance created earlier in createMonitoringSession.
		//
		// - cleanupMonitoringSession(): Stops and cleans up the monitoring session of the given streamer.
		//

		private const int STATE_READY            =  0;
		private const int STATE_NOT_INITIALIZED  = -1;
		private const int STATE_INIT_PENDING     = -2;
		private const int STATE_ERROR            = -3;

		private static int _currentState = LivePass.STATE_NOT_INITIALIZED;

        private static ProtectedTimer _statsTimer = null;

		private static Action<FennoniaNotification> _initHandler;

		//
		// Global public library API methods
		//
		public static void init(string serviceUrl, string customerId, Action<FennoniaNotification> callback)
		{
			Utils.RunProtected(delegate {
				if (LivePass._currentState == LivePass.STATE_READY || LivePass._currentState == LivePass.STATE_INIT_PENDING)
					return;

				// Cause LivePass name to appear near start of Error()s and Trace()s emitted by us, which should
				// now be (pretty much) all of them.
				Trace.senderName = "LivePass";

                LivePass._initHandler = callback;
				LivePass._currentState = LivePass.STATE_INIT_PENDING;
                LivePass._statsTimer = null;
				LivePassInit.Init(serviceUrl, customerId, ourInitHandler);
			}, "LivePass.init");
		}

		public static void cleanup()
		{
			Utils.RunProtected(delegate {
				foreach (object key in new ArrayList(LivePass._sess.Keys))
					LivePass.cleanupMonitoringSession(key);
				LivePass._sess.Clear();

				if (LivePass._statsTimer != null) {
					LivePass._statsTimer.Cleanup();
					LivePass._statsTimer = null;
				}

				// Ensure no callbacks made after it's time to clean up.
				LivePass._initHandler = null;

				LivePassInit.Cleanup();

				LivePass._currentState = LivePass.STATE_NOT_INITIALIZED;
			}, "LivePass.cleanup");
		}

		public static FennoniaLightSession createMonitoringSession(object streamer, string contentName,
			Dictionary<string, string> tags, Dictionary<string, string> options)
		{
			return Utils.RunProtectedResult(delegate {
				if (streamer != null && LivePass.getMonitoringSession(streamer) != null) {
					Trace.Error("LivePass", "createMonitoringSession called twice for the same streamer");
					return (null);
				}

				options = FennoniaLightSession.SetJoinStartTime(options);

				List<string> candidateResources = new List<string>();

				string svrName = null;
				if (tags != null) {
					Dictionary<string, string> tagsDict = Lang.DictionaryFromRepr<string, string>(tags);
					if (tagsDict.ContainsKey("serverName")) {
						svrName = tagsDict["serverName"];
					}
				}

				if (svrName == null) {
					svrName = "unknown";
				}
				else {
					candidateResources.Add(svrName);
				}

				FennoniaLightSession session = new FennoniaLightSession(
					new FennoniaContentInfo(contentName, candidateResources, tags) { monitoringOptions = options } );

				if (streamer != null) {
					LivePass.addStreamer(streamer, session);
				}

				session.startMonitor(streamer, svrName);

				return (session);
			}, "LivePass.createMonitoringSession", null);
		}

		public static FennoniaLightSession getMonitoringSession(object streamer)
		{
			object key = LivePass.getStreamerKey(streamer);

			if (LivePass._sess.ContainsKey(key)) {
				return (LivePass._sess[key] as FennoniaLightSession);
			}
			else {
				return (null);
			}
		}

		public static void cleanupMonitoringSession(object streamer)
		{
			Utils.RunProtected(delegate {
				if (streamer == null || LivePass._sess == null) {
					Trace.Error("LivePass", "cleanupMonitoringSession called before createMonitoringSession");
					return;
				}

				FennoniaLightSession session = LivePass.getMonitoringSession(streamer);
				if (session != null) {
					session.stopMonitor();
					session.cleanup();
					LivePass.removeStreamer(streamer);
				}
			}, "LivePass.cleanupMonitoringSession");
		}

		//
		// Private methods
		//
		private static void ourInitHandler(FennoniaNotification note)
		{
			if (note.code == FennoniaNotification.SUCCESS_LIVEPASS_READY) {
				LivePass._currentState = LivePass.STATE_READY;

				LivePass._statsTimer = new ProtectedTimer(1000,
					delegate { Trace.Stats(LivePass.stats); }, "LP.Stats");
            }
			else if (note.code == FennoniaNotification.ERROR_LOAD_CONFIGURATION || note.code == FennoniaNotification.ERROR_LOAD_MODULE) {
				LivePass._currentState = LivePass.STATE_ERROR;
			}

			if (LivePass._initHandler != null)
				LivePass._initHandler(note);
		}

		//
		// Public properties, etc.
		//
		public static bool ready
		{
			get {
				return (LivePass._currentState == LivePass.STATE_READY);
			}
		}

		internal static void setReady()
		{
			LivePass._currentState = LivePass.STATE_READY;
		}

		public static bool pending
		{
			get {
				return (LivePass._currentState == LivePass.STATE_INIT_PENDING);
			}
		}

		public static string version
		{
			get {
				return (LivePassVersion.versionStr);
			}
		}

		public static Dictionary<string, string> stats
		{
			get {
				Dictionary<string, string> ret = new Dictionary<string, string>();
				ret["LivePass.version"] = LivePassVersion.versionStr;
				LivePassInit.GatherStats(ret);
                return (Lang.StringDictionaryToRepr(ret));
			}
		}

		public static ICustomMetrics metrics
		{
			get {
				return (LivePassInit.GetGlobalMetrics());
			}
		}

		public static void toggleTraces(bool b)
		{
			Utils.RunProtected(delegate {
				LivePassInit.InvokeWhenReady("toggleTraces", delegate {
					object m = LivePassInit.Module;
					Reflection.InvokeMethod("toggleTraces", m, b);
					Trace.traceToConsole = b;
				});
			}, "LivePass.toggleTraces");
		}

		//
		// More private methods
		//

		// Maps a streamer to the key under which its FennoniaLightSession is stored; the streamer itself is used.
		private static object getStreamerKey(object streamer, bool create = false, int defaultId = 0)
		{
			return (streamer);
		}

		private static void addStreamer(object streamer, FennoniaLightSession ls)
		{
			object key = LivePass.getStreamerKey(streamer, true, ls.id);
			LivePass._sess[key] = ls;
		}

		private static void removeStreamer(object streamer)
		{
			object key = LivePass.getStreamerKey(streamer);
			LivePass._sess.Remove(key);
		}

		private static Dictionary<object, FennoniaLightSession> _sess = 
			new Dictionary<object, FennoniaLightSession>();
	}

	public class Eventer {
		public Eventer() {
			_handlers = new List<Action>();
		}

		public void Cleanup() {
			_handlers = new List<Action>();
		}

		public void AddHandler(Action handler) {
			_handlers.Add(handler);
		}

		public void DeleteHandler(Action handler) {
			_handlers.Remove(handler);
		}

		public void DispatchEvent() {
			foreach (Action handler in _handlers)
				handler();
		}

		private List<Action> _handlers;
	}
}
