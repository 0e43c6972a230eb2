using System;
using System.Collections;
using System.Collections.Generic;

namespace BrariNo {
	internal class MetricsProxy : ICustomMetrics
	{
		int _apiId;
		
		public MetricsProxy (int apiId)
		{
			_apiId = apiId;
		}
		
		public void sendEvent (string name, IDictionary<string, string> filterAttrs)
		{
			Utils.RunProtected (delegate {
				LivePassInit.InvokeWhenReady ("metricsSendEvent", delegate {
					var module = LivePassInit.Module;
					Reflection.InvokeMethod ("metricsSendEvent", module, _apiId, name, filterAttrs);
				});
			}, "MetricsProxy.sendEvent");
		}
		
		public void sendEvent2 (string name, IDictionary<string, string> states, IDictionary<string, string> attributes, IDictionary<string, int> measurements)
		{
			Utils.RunProtected (delegate {
				LivePassInit.InvokeWhenReady ("metricsSendEvent2", delegate {
					var module = LivePassInit.Module;
					Reflection.InvokeMethod ("metricsSendEvent2", module, _apiId, name, states, attributes, measurements);
				});
			}, "MetricsProxy.sendEvent2");
		}
		
		public void sendMeasurement (string name, IDictionary<string, string> filterAttrs, double value)
		{
			Utils.RunProtected (delegate {
				LivePassInit.InvokeWhenReady ("sendMeasurement", delegate {
					var module = LivePassInit.Module;
					Reflection.InvokeMethod ("metricsSendMeasurement", module, _apiId, name, filterAttrs, value);
				});
			}, "MetricsProxy.sendMeasurement");
		}
		
		//
		// Adds or updates states for the underlying metrics session. States are key-value pairs
		// that are added on to any events sent from this session. See {@link sendEvent}, {@link FennoniaCore.sendApplicationEvent},
		// {@link FennoniaCore.sendSessionEvent}, {@link sendTransportEvent}, {@link FennoniaCore.sendApplicationEvent2},
		// {@link FennoniaCore.sendSessionEvent2}, {@link FennoniaCore.sendApplicationEvent2},
		// and {@link FennoniaCore.sendApplicationEvent2}
		// for how underlying states are propagated to the event.
		//
		// @param changes State changes
		//
		public void setState (IDictionary<string, string> changes)
		{
			Utils.RunProtected (delegate {
						var module = LivePassInit.Module;
						Utils.Assert (module != null, "SetState and LivePass not ready");
						Reflection.InvokeMethod ("metricsSetState", module, _apiId, changes);
			}, "MetricsProxy.setState");
		}

		//
		// @returns The number of pending events that have not been sent out.
		//
		public int numPending ()
		{
			try {
				var module = LivePassInit.Module;
				Utils.Assert (module != null, "NumPending and LivePass not ready");
				return (int) Reflection.InvokeMethod ("metricsNumPending", module, _apiId);
			} catch (Exception e) {
				Utils.UncaughtException ("NumPending", e);
				return 0;
			}
		}
	}
}
