/*
 * Each session takes the next number from a static counter as its id and gets a metrics proxy
 * bound to that id; cleanup drops the proxy and, once LivePass is ready, asks the loaded module to
 * clean up that id.
 */
using System;

namespace BrariNo {
	public class FennoniaGenericSession {
		protected int _apiId;
		protected static int _nextSessionId;
		
		internal MetricsProxy _metrics;
		
		public FennoniaGenericSession() {
			_apiId = _nextSessionId++;
			_metrics = new MetricsProxy(_apiId);
		}

		public int id { get { return _apiId; } }
		public ICustomMetrics metrics { get { return _metrics; } }

		public void cleanup() {
			_metrics = null;
			Utils.RunProtected(delegate {
				LivePassInit.InvokeWhenReady("Cleanup", delegate {
					Object module = LivePassInit.Module;
					if(module == null) {
						return; // we are cleaning up
					}
					Reflection.InvokeMethod("cleanupSession", module, _apiId);
				});
			}, "FennoniaGenericSession.cleanup." + _apiId);
		}
	}
}
