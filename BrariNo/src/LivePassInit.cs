using System;
using System.Collections.Generic;

namespace BrariNo
{
	public class LivePassInit {
		const string LAST_USED_MODULES = "lastSwfUrls";

		static string _customerId;
		static ClassLoader _moduleLoader = null;
		static LivePassConfigLoader _configLoader = null;
		static string _serviceUrl = null;
		static Action<FennoniaNotification> _initDoneCbk = null;
		static string _currentConfig = null;
		static string _lastModuleURL = null;
		
		// We're ready to listen to requests to createSessionWithURL, or start(), etc
		static List<Action> _livePassReadyActions;
		
		static Dictionary<string, string> _debugStats;
		
		static object _moduleInstance; // LivePassModuleMain
		
		// Our global API-Client-IP session
		static FennoniaMetricsSession _globalMetricsSession;
		
		public LivePassInit () {
			Utils.ReportError ("LivePassInit: is a static class");
		}
		
		/**
		 * init: initializes Fennonia LivePass client
		 * @param serviceUrl: a url that points to entry point of backend service
		 * @param customerId: a string that identifies customer uniquely
		 * @param initDoneCbk: optional, a Function object, to which are passed a FennoniaNotification for each event. For instance, when LivePass is done with initialization an event is genereated, with message field set to "ready" and type FennoniaNotification.OBJECT_READY 
		*/
		public static void Init (string serviceUrl, string customerId, Action<FennoniaNotification> initDoneCbk) {
			_serviceUrl = serviceUrl;
			_customerId = customerId;
			_initDoneCbk = initDoneCbk;
			_moduleInstance = null;
			_globalMetricsSession = null;
			_currentConfig = null;
			_lastModuleURL = null;
			Uuid.Init ();

			var qopts = new Dictionary<string, string>() { { "cust", customerId } };
			Ping.Init (serviceUrl, Uuid.uuid [0], qopts);

			_livePassReadyActions = new List<Action> ();
			
			Trace.Info ("LivePassInit", "serviceUrl=" + serviceUrl);
			
			_configLoader = LivePassConfigLoader.CreateOneTimeLoader (serviceUrl, customerId,
			    delegate {
				LivePassConfigLoaded ();
			}, e => {
				if (_initDoneCbk != null) {
					_initDoneCbk(new FennoniaNotification(FennoniaNotification.ERROR_LOAD_CONFIGURATION, "Error loading module: " + e.ToString (), null));
				}
			});
			_debugStats = new Dictionary<string, string>();
			_configLoader.GatherStats (_debugStats);
			
			Dictionary<string, string> lastModuleUrls = null;
			try {
				lastModuleUrls = PersistentConfig.SafeGetPropElse (LAST_USED_MODULES, null) as Dictionary<string, string>;
			} catch (Exception e) {
				e.NullOp ();
			}
			if (lastModuleUrls != null && lastModuleUrls.ContainsKey (serviceUrl)) {
				var alreadyLoadedModuleUrl = lastModuleUrls [serviceUrl];
				StartLoadingModule (alreadyLoadedModuleUrl);
				
				// NOTE: this is not good if the config loading fails – Module would be unproperly initialized ...
				_lastModuleURL = alreadyLoadedModuleUrl;
				
			}
		}
		
		public static void Cleanup() {
			Ping.Cleanup ();
			if (_globalMetricsSession != null) {
				_globalMetricsSession.cleanup();
				_globalMetricsSession = null;
			}
			if(_moduleInstance != null) {
				Reflection.InvokeMethod("cleanup", _moduleInstance);
				_moduleInstance = null; // so we don't get double notifies
			}
			if(_moduleLoader != null) {
				_moduleLoader.Cleanup();
				_moduleLoader = null;
			}
			if(_configLoader != null) {
				_configLoader.Cleanup();
				_configLoader = null;
			}
			_initDoneCbk = null;
			_serviceUrl = null;
			_currentConfig = null;
			_moduleInstance = null;

			_livePassReadyActions = null;
			_lastModuleURL = null;
		}
		
		private static void StartLoadingModule(string moduleUrl) {
			_debugStats["LivePass.moduleUrl"] = moduleUrl;
			Trace.Info ("LivePassInit", "loading module " + moduleUrl);
			_moduleLoader = new ClassLoader(moduleUrl, ModuleLoadFinished, 0);
		}
		
		private static void ModuleLoadFinished(Exception err, object loader) {
			if(err == null) {
				// its loaded, all we need to do is check the init state of LP config:

				// Save this state (in external container)
				var lastModuleUrls  = PersistentConfig.SafeGetPropElse (LAST_USED_MODULES, null) as Dictionary<string, string>;
				if (lastModuleUrls == null) {
					lastModuleUrls = new Dictionary<string, string>();
				} 
				lastModuleUrls [_serviceUrl] = _moduleLoader.ModuleUrl;

				PersistentConfig.SetProperty (LAST_USED_MODULES, lastModuleUrls);

				CheckInitDone();
			} else {
				if(_currentConfig == null) { // this wasn't the last one: drop it and ignore its error, the config's module is loaded when the config comes
					_moduleLoader.Cleanup();
					_moduleLoader = null;
					return;
				}
				_debugStats["LivePass.moduleLoadError"] = err.ToString();
				Utils.ReportErrorContinue("Error: failed to load the module " + _moduleLoader.ModuleUrl, true);
				if(_initDoneCbk != null) {
					_initDoneCbk (new FennoniaNotification (FennoniaNotification.ERROR_LOAD_MODULE, err.ToString(), null));
				}
				Cleanup();
			}
			
		}
		
		private static void LivePassConfigLoaded() {
			
			_currentConfig = _configLoader.CurrentConfig;
			
			if(_moduleLoader != null) {
				if(CheckModuleUrl(_moduleLoader.ModuleUrl)) {
					CheckInitDone();
				} else {
					_moduleLoader.Cleanup ();
					_moduleLoader = null;
					StartLoadingModule(PickModuleUrl());
				}
			} else {
				StartLoadingModule(PickModuleUrl());
			}
		}
		
		private static string PickModuleUrl() {
			var moduleUrls = _configLoader.AllModuleUrls();
			Utils.Assert(moduleUrls.Count > 0, "have module url");
			return moduleUrls[0];
		}
		
		private static bool CheckModuleUrl(string moduleUrl) {
			var moduleUrls = _configLoader.AllModuleUrls();
			Utils.Assert(moduleUrls.Count > 0, "have module url");
			return moduleUrls.IndexOf(moduleUrl) >= 0;
		}
		
		private static void CheckInitDone() {
			if(_currentConfig == null) {
				return;
			}
			
			if(_moduleLoader == null || ! _moduleLoader.Loaded) {
				return; // wait until module is loaded and inited
			}

			_moduleInstance = Reflection.CreateInstance(TESTAPI_GetModuleClass("LivePassModuleMain", "BrariNo", ""));
			
			var loadOptions = new Dictionary<string, object>();
			loadOptions ["loaderVersionMajor"] = LivePassVersion.VERSION_MAJOR;
			loadOptions ["loaderVersionMinor"] = LivePassVersion.VERSION_MINOR;
			loadOptions ["loaderVersionRelease"] = LivePassVersion.VERSION_RELEASE;
			loadOptions ["loaderVersionSvn"] = LivePassVersion.VERSION_SVN;
			loadOptions ["traceSenderId"] = Trace.senderId;
			loadOptions ["loaderNotificationCallback"] = (Action<object>) ReportNotificationApi;

			Reflection.InvokeMethod ("setModuleOptions", _moduleInstance, Lang.StringDictionaryToRepr (loadOptions));
			Reflection.InvokeMethod ("init", _moduleInstance, _serviceUrl, _customerId, _currentConfig);
			Trace.Info ("LivePassInit", "complete");
			GetGlobalMetrics ();
			NotifyLivePassReady();
		}
		
		// For Api-Client-IP purposes, we need a session, but we don't know if the end-user session a.k.a C3 session will have a different uuid
		// So in the default/global case, we will create it and use it, regardless
		internal static ICustomMetrics GetGlobalMetrics() {
			if(LivePassInit._globalMetricsSession != null) {
				return LivePassInit._globalMetricsSession.metrics;
			}
			LivePassInit._globalMetricsSession = new FennoniaMetricsSession("c3.global");
			return LivePassInit._globalMetricsSession.metrics;
		}
		
		internal static void ReportNotificationApi(object note) {
			if (_initDoneCbk == null || note == null) {
				return;
			}
			
			var clonedNote = Reflection.Clone (note) as FennoniaNotification;
			if (clonedNote == null) {
				return;
			}
			
			if(_initDoneCbk != null) {
				_initDoneCbk (clonedNote);
			}
		}
		
		/**
		 * Invoke func () when LivePass is ready.
		 * Uses to make sure that calls are deffered until LP is ready.
		 */
		public static void InvokeWhenReady(string what, Action func) {
			if(LivePass.ready) {
				Utils.RunProtected(func, "InvokeWhenReady." + what);
			} else {
				if(_livePassReadyActions != null) { // we possibly didnt clean up
					_livePassReadyActions.Add (func);
				}
			}
		}

		/**
		 * Invoke callback provided () 
		 * If timeout is positive, wait that long for the LP to become ready before invoking the callback.
		 */
		public static void InvokeWhenReadyTimeout(string what, Action callback, int timeoutMs) {
			if(! LivePass.pending) {
				callback ();
				return;
			}
			_livePassReadyActions.Add(callback);
			if(timeoutMs > 0) {
				Action checker = () => { CheckNotifierTimeout(callback); };
				ProtectedTimer.DelayAction(checker, timeoutMs, "LPInit.invokeWhenReady");
			}

		}

		private static void CheckNotifierTimeout(Action callback) {
			if(_livePassReadyActions == null) {
				return;
			}
		    var idx = _livePassReadyActions.IndexOf(callback);
		    if(idx >= 0) {
				_livePassReadyActions.RemoveAt(idx);
				callback();
			}
		}

		/**
		 * Called when LivePass is ready
		 */
		internal static void NotifyLivePassReady()
		{
			LivePass.setReady();
			if(_livePassReadyActions != null && _livePassReadyActions.Count > 0) {
				var actions = _livePassReadyActions;
				_livePassReadyActions = new List<Action>();
				foreach(var action in actions) {
					Utils.RunProtected(action, "LivePassInit.NotifyLivePassReady");
				}
			}
			if(_initDoneCbk != null) {
				_initDoneCbk(new FennoniaNotification(FennoniaNotification.SUCCESS_LIVEPASS_READY, "Fennonia LivePass is ready", null));
			}
		}
		
		public static Object Module {
			get {
				return _moduleInstance;
			}
		}

		/**
		 * Some of module classes we use are under the BrariNo namespace – for these,
		 * pass in "BrariNo" for slNamespace.
		 */
		public static Type TESTAPI_GetModuleClass(string className, string slNamespace, string as3Package) {
			if(_moduleLoader == null || ! _moduleLoader.Loaded || _currentConfig == null) {
				return null;
			}
			if(slNamespace != "") {
				className = slNamespace + "." + className;
			}
			return _moduleLoader.GetType(className);
		}

		public static string TESTAPI_GetLastModuleURL() {
			return _lastModuleURL;
		}

		internal static void GatherStats(Dictionary<string, string> stats) {
			if(_configLoader != null) {
				_configLoader.GatherStats(stats);
			}
			if(_moduleInstance != null) {
				Reflection.InvokeMethod("gatherStats", _moduleInstance, stats);
			}
		}
	}
}
