/*
 * Formats trace lines and sends them to registered extra tracers and, on Windows, to a trace
 * viewer listening on a Silverlight local messaging channel. Each line gets a module and priority
 * prefix; the viewer's copy also gets a timestamp and the sender id.
 */
using System;
using System.Windows;
using System.Windows.Messaging;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Browser;


namespace BrariNo {
	public class Trace {
		static List<Action<string>> _extraTracers = new List<Action<string>>();
		public static bool humanReadableTime = false;
		public static bool traceToConsole = true;
		public static bool traceToTraceViewer = true;
		static string _senderId = "";
		/// <summary>
		/// Named on first read: with a random draw of 0.5 the senderName setter yields
		/// "LivePass@1073741824", since 1 + (int)(0.5 × 2147483646) = 1073741824.
		/// </summary>
		static public string senderId { get { 
				if(_senderId == "") { // not able to init on start for this
					senderName = "LivePass";
				}
				return _senderId; 
			}
			set {
				_senderId = value;
			}
		}
		static public string senderName { set {
				_senderId = value + "@" + (1 + (int)(Utils.NextRandom() * (Int32.MaxValue - 1)));
			}
		}

		static LocalMessageSender traceSender = null;
		static bool tracerEnabled = true;
		static double lastCheckedForConnection = 0;
		
		public static void AddTracer(Action<string> f) {
			_extraTracers.Add(f);
		}
		public static void RemoveTracer(Action<string> f) {
			_extraTracers.Remove(f);
		}
		public static void ClearTracers() {
			_extraTracers.Clear();
		}

		// we need to call this so LocalMsg can dispatch handle events for us
		public static Dispatcher UIDispatcher = null;
		
		public static void Info(string module, params object[] args) {
			AddToTrace(module, "", args);
		}
		
		public static void Error(string module, params object[] args) {
			AddToTrace(module, "ERROR", args);
		}

		/// <summary>
		/// Extra tracers receive the line without the timestamp, and their exceptions are
		/// swallowed. The timestamp is epoch milliseconds divided by 1000, formatted with three
		/// decimals.
		/// </summary>
		private static void AddToTrace(string module, string priority, object[] args) {
			string line = "";
			if(module != null && module.Length > 0) {
				line = line + module + ": ";
			}
			if(priority != null && priority.Length > 0) {
				line = line + priority + ": ";
			}
			foreach(object arg in args) {
				line += arg;
			}

			var finalLine = "[" + (humanReadableTime ? Utils.GetHumanReadableTime() : (Utils.GetEpochMilliseconds()/1000).ToString("F3")) + "] " + line;

			if(_extraTracers.Count > 0) {
				foreach(var tracer in _extraTracers) {
					try {
						tracer(line);
					} catch (Exception e) {} // we are tracing!
				}
			}

			if(traceToTraceViewer) {
				SendToTracer(finalLine);
			}

		}

		
		/// <summary>
		/// Sends one "key = value" line per entry, prefixed by "tracerStats:", and only when the
		/// viewer is enabled.
		/// </summary>
		public static void Stats(Dictionary<string, string> stats) {
			string statsSt = "";
			if(traceToTraceViewer) {
				string val;
				foreach(var key in stats.Keys) {
					val = stats[key];
					statsSt += key + " = " + val + "\n";
				}
				SendToTracer("tracerStats:" + statsSt);
			}
		}

		private static void SendToTracer(string msg) {
			// only on Windows:
			if(Utils.OsType != "WIN") {
				return;
			}
			if(traceSender == null) {
				// Created once and reused, addressed to receiver "_fennonia_trace_viewer" in any
				// domain ("*").
				traceSender = new LocalMessageSender("_fennonia_trace_viewer", "*");
			}
			// While disabled, sending resumes once more than 2000 ms have passed since the last
			// check.
			if(! tracerEnabled) {
				var now = Utils.GetEpochMilliseconds ();
				if(now > lastCheckedForConnection + 2000) {
					tracerEnabled = true;
					lastCheckedForConnection = now;
				}					
			}
			if(tracerEnabled) {
				Utils.RunProtected(delegate {
					try {
					ActualSend(msg);
					} catch (Exception e) {}
				}, "Trace.SendToTracer");
			}
		}

		private static void ActualSend(string msg) {
			try {
				// Messages are framed as !senderId!msg. Access errors are dropped here, and other
				// errors are caught in SendToTracer.
				traceSender.SendAsync("!" + senderId + "!" + msg);
			} catch (UnauthorizedAccessException e) {
				e.Message.NullOp ();
			}

		}
	}
}
