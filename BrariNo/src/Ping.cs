using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Browser;

/* The ping module:
 * 
 *  To report errors, you can either
 *   1) Trace.Error für internal errors, or 
 *   2) Utils.ReportError, for errors that should be reported to Fennonia (this pings).
 *   3) If you have a global catch block (see Utils.RunProtected), then that's the same as Utils.ReportError
 */


namespace BrariNo
{
	public class Ping
	{
		public Ping()
		{
			Utils.ReportError("Ping: is an all-static class");
		}

		//
		// PING_MAX_OUTSTANDING is the max number of pending Pings supported
		// Inspection of the mostly empty works directory showed there are a 
		// large number (~500) of leftbehind .pending files. This suggests
		// that the flow of pings is lost for whatever reason. This number was 
		// selected to provide sufficient forensic data but not to cause
		// runaway exhaustion of persistent storage.
		// 
		// Additionally, at first, pings simply failed using PersistentStorage.Wait()..
		// It was determined that even a 100 ms spinning deterministically waiting.. 
		// was too long as this blocks the internal processing. Hence, using
		// Timer instead. Subsequently, while file based might be slightly
		// more robust, turned it off.
		//
		
		public const string	PING = "pingPing" ;
		
		private const int PING_MIN_INTERVAL_MS   = 1000 ;
		private const int PING_WINDOW_SIZE_MS    =   60 * 1000 ;
		private const int PING_MAX_IN_WINDOW     = 3 ;
		private const int PING_MAX_OUTSTANDING = 10 ;

		public const string _PING_ID = "pingid" ;
		private static string	_pingUrl		= null ;
		private static uint		_pingId			= 0 ;
		private static bool		_whileSendingPing = false ;
			
		static Dictionary<string, string> _extraFields ;
		
		
		static List<string>  _outstanding ;     // Queued up Ping strings (what's sent to STS)
		
		//
		// The list of times when we sent a ping request.
		// If we've sent more than WINDOW_MAX pings in a WINDOW_SIZE time window, we
		// delay sending the pings with a timeout so we don't overwhelm the service.
		//
		static List<double> _pingHistory ;
		static int pingMinIntervalMs = PING_MIN_INTERVAL_MS;
		static int pingWindowSizeMs = PING_WINDOW_SIZE_MS;
		static int pingMaxInWindow = PING_MAX_IN_WINDOW;	
		
		static object _pingWaiter ;

		//
		// Pass 0 for pingId to reuse the stored id or create a new one.
		// If you set extraFields, every time you send a ping, 
		// we'll throw them in there.
		//
		public static void Init(string pingUrl, uint pingId, Dictionary<string, string> extraFields)
		{
			_pingId = pingId;
			_pingUrl = pingUrl;
			_extraFields = extraFields;
			_whileSendingPing = false ;
			
			_outstanding = new List<string>();
			_pingHistory = new List<double>();
			_pingWaiter = null;
		
			{
				//
				// Strip off whatever the pingUrl has in it's query args, then add the folowing
				//
				int idx = _pingUrl.IndexOf('?');
				if (idx < 0)
				{
					_pingUrl += "/ping.ping?";
				}
				else
				{
					_pingUrl = _pingUrl.Substring(0,idx) + "/ping.ping?" + _pingUrl.Substring(idx+1) + "&";
				}
			}
			
			if (_pingId == 0)
			{	
				try
				{
					object idObj = PersistentConfig.SafeGetPropElse(_PING_ID, _pingId);
					string pingIdString = idObj as string;
					_pingId = uint.Parse(pingIdString);
				}
				catch(Exception )
				{}
			}
			
			if (_pingId == 0)
			{
				_pingId = Utils.NextRandom32();
				if (_pingId == 0)
				{
					++_pingId;
				}
			}
			
			PersistentConfig.SetProperty(_PING_ID, _pingId.ToString());

			_pingUrl += "uuid=" + _pingId.ToString();
			
			_pingUrl += "&ver=" + LivePassVersion.versionStr;
			
			if (_extraFields != null)
			{
				foreach (string k in _extraFields.Keys)
				{
					_pingUrl += "&" + Utils.UrlEncodeString(k) + "=" + Utils.UrlEncodeString(_extraFields[k]) ;
				}
			}
		}
		
		public static void Cleanup()
		{
			if (_pingWaiter != null)
			{
				ProtectedTimer.CancelDelayedAction(_pingWaiter);
				_pingWaiter = null;
			}
			
			_pingUrl = null ;
			_outstanding	= null ;
			_pingHistory	= null ;
		}
			

		//
		// Ping out a string.
		//  We queue them up and don't send duplicate strings if we have an outstanding ping with the same string.
		//  See the comment at the top of this file for more info
		//
		public static void Send(string msg)
		{
			if (_pingUrl == null)
			{
				string serviceUrl = "http://pings.example" ;
				string domain = "" ;
				Uri currentURL = HtmlPage.Document.DocumentUri;
				domain = currentURL.Scheme +"://"+ currentURL.DnsSafeHost+":"+currentURL.Port ;
				if (domain.Contains("localhost:8888"))
					serviceUrl = domain ;
				Init(serviceUrl, 0, null);
			}
			
			Trace.Error("Ping", msg);
			
			msg = "d=" + Utils.UrlEncodeString(msg);

			queuePing(msg);
		}

		//
		//  Queue up the message to be sent
		//  Then either start sending pings, or send them...
		//
		private static void queuePing(string msg)
		{
			//
			// Only one ping in queue per message..
			//
			foreach (string queued in _outstanding)
			{
				if (queued == msg)
				{
					return;
				}
			}
			
			if (_whileSendingPing)
				return ;
			
			if (_outstanding.Count < PING_MAX_OUTSTANDING)
			{
				_outstanding.Add(msg);
			}
			else
			{
				return ;
			}
			
			if (_pingWaiter == null)
			{
				sendPing();
			}
		}

		private static void sendPing()
		{
			if (_outstanding == null || _pingHistory == null)
			{
				// The static data was cleaned up !!
				return ;
			}
		
			if (_outstanding.Count > 0)
			{
				double ts = Utils.GetEpochMilliseconds();
				string msg = _outstanding[0];
				_outstanding.RemoveAt(0);
				
				_whileSendingPing = true ;
			
				//
				// This is transient behavior seen on Android devices, where the pingURL
				// is sometimes just a path like "/<host>/ping.ping". This is
				// a sequence of two javascript async function call into c#. Once LivePass has
				// been get to get the proper URl, The ping is (sometimes ) is built properly..
				// Needs more investigation.. this is a workaround
				//
				
				if (!_pingUrl.StartsWith("http")) {
					// This second part is shenanigans to make the next SubStr stuff happy.. but in a dumb way..
					System.Uri currentURL = HtmlPage.Document.DocumentUri;
					string bogusPart = _pingUrl ;
					_pingUrl = "" + currentURL.Scheme + "://" + currentURL.DnsSafeHost + ":" + currentURL.Port;
					if(!bogusPart.StartsWith ("/")) {
						_pingUrl = _pingUrl + "/" + bogusPart ;
					} else {
						_pingUrl += bogusPart ;
					}
				}
			
				WebClient client = new WebClient();
				client.OpenReadAsync (new Uri(_pingUrl + "&" + msg));
				_pingHistory.Add(ts);
				
				//
				// We don't want to flood the service with pings, so enforce:
				//  if pingMaxInWindow pings are sent in the last TIME_WINDOW_MS, then we back off
				//
				int durationToSendMs = 0 ;
				if (_pingHistory.Count >= pingMaxInWindow)
				{
					_pingHistory.RemoveRange(0, _pingHistory.Count - pingMaxInWindow + 1) ;
					durationToSendMs = (int)(_pingHistory[0] + pingWindowSizeMs - ts) ;
				}
				
				if (durationToSendMs <= pingMinIntervalMs)
					durationToSendMs = pingMinIntervalMs ;
				
				_pingWaiter = ProtectedTimer.DelayAction(sendPing, durationToSendMs, "Ping.wait");
			}
			else 
			{
				_pingWaiter = null ;
			}
			
            _whileSendingPing = false ;
		}
		
		public static uint Id { 
			get { return _pingId; } 
			set { 
				_pingId = value; 
				try { PersistentConfig.SetProperty(_PING_ID, value.ToString()); }
				catch (Exception) {}
			}
		}
		
		

		public static List<string> TESTAPI_outstandingPings { get { return _outstanding; } }

		public static int TESTAPI_MIN_PING_INTERVAL_MS { get {return pingMinIntervalMs;} set {pingMinIntervalMs = value;} }
		public static int TESTAPI_WINDOW_SIZE_MS { get {return pingWindowSizeMs;} set {pingWindowSizeMs = value;} }
		public static int TESTAPI_MAX_IN_WINDOW { get {return pingMaxInWindow;} set {pingMaxInWindow = value;} }
	}
}
