using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Browser; // this assembly maps to Javascript's window.HTMLDocument and (soon) LSO
using System.Windows.Controls;
using System.Windows.Threading; // -- for Dispatcher, which we use to ensure that protectedTimer handling (and eg pingSending)
								// aren't starved out by UI events

namespace BrariNo
{
	/*
	 * All utilities that have to be present before we can use the Trace.* or PersistentConfig.* APIs
	 * You can't do much here, because the platform isn't up yet; keep them few and simple
	 */
	public class Utils
	{
        public const string ERROR_CONNECTION_FAILURE = "ERROR_CONNECTION_FAILURE";
        public const string ERROR_STREAMING_FAILURE = "ERROR_STREAMING_FAILURE";

        public static bool TESTAPI__interceptUncaughtExceptions = true;
		public static Func<string, Exception, bool> TESTAPI_reportError = null;  // Return false to allow normal Ping.Send of the error to proceed

		public const string GLOBAL_SESSION_OBJECT_ID = "c3.global" ;
		
		public static void RunProtected(Action f, string msg)
		{
			if (_uiDispatcher != null)
			{
				if (_uiDispatcher.CheckAccess())
				{
					RunCatchExceptions(f, "RunProtected " + msg) ;
				}
				else // not sure we even use this..
				{ 
					_uiDispatcher.BeginInvoke( delegate() {
						RunCatchExceptions(f, "RunProtected " + msg);
					});
				}
			}
			else // the UI object notification that we can fihally get the dispatcher hasn't been received yet
			     // I've seen this when a protectedTimer is invoked before we've ever run under the UI dispatcher...
			{
				RunCatchExceptions(f, "RunProtected " + msg);
			}
		}

		//
		// Some of the statics (such as Cookie.cs) call functions like this, that
		// call back to javascript.
		//   In this case, it's no good just having a Action, since it doesn't return a value
		//   to the calling method.
		//
		public static T RunProtectedResult<T>(Func<T> f, string msg, T defaultValue)
		{
			return RunCatchExceptionsResult<T>(f, msg, defaultValue);
		}

		private static T RunCatchExceptionsResult<T>(Func<T> f, string msg, T defaultResult)
		{
			int savedBreadCrumbsLength = _breadCrumbs.Count;
			try {
				if (TESTAPI__interceptUncaughtExceptions) {
					try {
                        return f();
					}
					catch (Exception e) {
						UncaughtException(msg, e);
					}
					return defaultResult;
				} else {
					return f();
				}
			}
			// Finally handles cleaning up nested calls to RunProtected -- consume all breadcrumbs occurring during our callback.
			finally {
				if (_breadCrumbs.Count > savedBreadCrumbsLength) {
					_breadCrumbs.RemoveRange(savedBreadCrumbsLength, _breadCrumbs.Count - savedBreadCrumbsLength);
				}
			}
		}
		
		// consumes any and all nested breadcrumbs (see finally, above)
		private static void RunCatchExceptions(Action f, string msg)
		{
			RunCatchExceptionsResult(()=> { f(); return default(object); }, msg, default(object));
		}
		
//-------------------------------------------------------------------------------------------------		
		public static string UrlEncodeQuery(Dictionary<string,string> keyValues)
		{
			StringBuilder sb = new StringBuilder();

			foreach (KeyValuePair<string,string>  pair in keyValues)
			{
				if (sb.Length > 0)
				{
					sb.Append("&");
				}
				sb.Append(HttpUtility.UrlEncode(pair.Key) + "=" + HttpUtility.UrlEncode(pair.Value));
			}
			return sb.ToString();
		}
		
		public static string UrlEncodeString(string s)
		{
			return HttpUtility.UrlEncode(s);
		}
		
		public static Dictionary<string,string> UrlDecodeQuery(string query)
		{
			string[] args = query.Split(new char[] {'&'});

			Dictionary<string,string> keyValues = new Dictionary<string,string>() ;
            		
			foreach (string arg in args)
			{
				string[] keyValue = arg.Split(new char[] {'='});
				string key = HttpUtility.UrlDecode(keyValue[0]);
				if (keyValue.Length == 1)
				{
					keyValues[key] = "";
				}
				else
				{
					keyValues[key] = HttpUtility.UrlDecode(keyValue[1]);
				}
			}
			return keyValues;
		}
		
		static DateTime _dtEpochStartTime = DateTime.MinValue;
		static double _tickCountOffsetMs = 0;
		
		public static double GetEpochMilliseconds()
		{
			if (_dtEpochStartTime == DateTime.MinValue)
			{
               _dtEpochStartTime = new DateTime (1970, 1, 1);
			}
			return DateTime.UtcNow.Subtract(_dtEpochStartTime).TotalMilliseconds ;
		}
		
		public static double GetTickCountMs()
		{
			return Environment.TickCount + _tickCountOffsetMs;
		}
		
		public static void UpdateTickCountOffsetMs(double offset)
		{
			_tickCountOffsetMs += offset;
		}
		
		public static string GetHumanReadableTime() 
		{
			DateTime dt = DateTime.Now;
			return dt.ToString("HH:mm:ss.FFF");
		}
		
		public static String TimeMsToString(double ticks) 
		{
			return new DateTime((long)(ticks * 10000)).ToString("HH:mm:ss.FFF");
		}

		//////////////////////////////////////////////////
		// Support for protected regions
		//
		
		static List<string> _breadCrumbs = new List<string>();
		
		public static void PushBreadCrumb(string crumb)
		{
			_breadCrumbs.Add(crumb);
		}
		
		// the idea is that as soon as you try to launch a function that could outlive your stack frame,
		// you want to call Utils.ResetBreadCrumbs;
		// otherwise the exception reporting may incorrectly report on breadcrumbs created N runs ago
		public static void ResetBreadCrumbs()
		{
			_breadCrumbs.Clear();
		}
		
		public static void UncaughtException(string msg, Exception e)
		{
			string fullMsg = "Uncaught exception " + msg;
			if (_breadCrumbs.Count > 0)
			{
				fullMsg += " (crumbs: ";
				bool first = true;
				foreach (string crumb in _breadCrumbs)
				{
					if (!first) 
					{
						fullMsg += ",";
					}
					fullMsg += crumb;
					first = false;
				}
				fullMsg += ")";
			}
            if (TESTAPI_reportError != null && TESTAPI_reportError(fullMsg, e))
            {
                return;
            }
			fullMsg += " " + e.ToString();
			
			Ping.Send(fullMsg);
		}
		
		// Special-cased to *not* use exceptions..
		public static void ReportError(string msg)
		{
			ReportErrorContinue(msg, true) ;
		}

		public static bool ReportErrorContinue(string msg, bool sendPing)
		{
            if (TESTAPI_reportError != null && TESTAPI_reportError(msg, null))
            {
                return false;
            }
			
			if (sendPing) {
				Ping.Send("Error:" + msg);
			}
			else {
				Trace.Error ("FennoniaContentInfo", "Error:" + msg);
			}
			return true ;
		}

		public static void Assert(bool val, string msg)
		{
			if (!val)
			{
				ReportError("Assertion: " + msg);
			}
		}
		
		static Random randGenerator = new Random();
		
		// PRNG. From our point of view, returns 32 random bits as an unsigned int
		public static uint NextRandom32()
		{
			return (uint) (randGenerator.NextDouble() * uint.MaxValue) ;
		}
		
		public static double NextRandom() {
			return randGenerator.NextDouble();
		}
		

		public Utils()
		{
		}
		
		//
		// Used by UUID. I don't think Linux(Unix?) will ever use that..
		//		
		static string _osType = null ;
			
		static void _cacheOsType()
		{
			if (_osType == null)
				{
					if (HtmlPage.IsEnabled == false)
					{
						_osType = "UNKNOWN" ;
						return ;
					}
							
					BrowserInformation bi;

					try {
						bi = HtmlPage.BrowserInformation;
					} catch (Exception) {
						_osType = "UNKNOWN";
						return ;
					}
					
					if (bi.Platform == "Win32")
					{
						_osType = "WIN" ;
						return ;
					}
					
					
					if (bi.Platform.StartsWith("Mac"))
					{
						_osType = "MAC" ;
						return ;
					}
					
					if (bi.Platform.StartsWith("Linux"))
					{
						_osType = "UNIX" ;
						return ;
					}
					
					_osType = bi.Platform ;
				}
		}
					
		public static string OsType { get { _cacheOsType(); return _osType ;} }
		
		public static string id(string x) { return x ; }
		
		// Used by RunProtected
		internal static Dispatcher _uiDispatcher = null  ;
		

		/////////////////////////////////////////////////////////////////
		
		/*
		 * should be invoked as a closure via ProtectedTimer; we can try to init the dispatcher
		 * until we are allowed and then turn it off...
		 */
		static ProtectedTimer _initTimer = new ProtectedTimer(1, delegate() {
			_initTimer.Cleanup(); // no longer needed.. even though we're *inside* it
			_uiDispatcher = Application.Current.RootVisual.Dispatcher ;
		}, "Utils_initTimer" );
	}
}
