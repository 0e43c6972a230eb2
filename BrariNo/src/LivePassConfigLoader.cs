using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace BrariNo
{
	/**
	 * Fetches the LivePass configuration from the monitoring service, once:
	 *   GET <serviceUrl>/livepass.xml?cust=<customerId>&ver=<loader version>
	 * The configuration is an XML document; each <module url="..."/> in it names a module
	 * (an absolute URL), the first being the one to load. The whole document is handed to
	 * the module as its configuration.
	 */
	public class LivePassConfigLoader {
		const string CONFIG_FILE = "livepass.xml";

		string _configUrl;
		DataLoader _loader;
		Action _onLoaded;
		Action<Exception> _onError;
		string _currentConfig = null;
		List<string> _moduleUrls = new List<string> ();
		string _error = null;

		LivePassConfigLoader (string serviceUrl, string customerId, Action onLoaded, Action<Exception> onError) {
			_onLoaded = onLoaded;
			_onError = onError;

			// As for pings: the service URL's own query args go after the file name
			var query = "cust=" + Utils.UrlEncodeString (customerId) + "&ver=" + LivePassVersion.versionStr;
			int idx = serviceUrl.IndexOf ('?');
			if (idx < 0) {
				_configUrl = serviceUrl + "/" + CONFIG_FILE + "?" + query;
			} else {
				_configUrl = serviceUrl.Substring (0, idx) + "/" + CONFIG_FILE + "?" + serviceUrl.Substring (idx + 1) + "&" + query;
			}
			Trace.Info ("LivePassConfigLoader", "loading " + _configUrl);
			_loader = new DataLoader (_configUrl, ConfigLoaded, null, null);
		}

		public static LivePassConfigLoader CreateOneTimeLoader (string serviceUrl, string customerId, Action onLoaded, Action<Exception> onError) {
			return new LivePassConfigLoader (serviceUrl, customerId, onLoaded, onError);
		}

		void ConfigLoaded (Exception err, DataLoader loader) {
			_loader = null;
			if (err == null) {
				try {
					var config = loader.Response.ToStr ();
					var urls = new List<string> ();
					foreach (var module in Lang.StringToXml (config).Descendants ("module")) {
						var url = (string) module.Attribute ("url");
						if (! string.IsNullOrEmpty (url)) {
							urls.Add (url);
						}
					}
					if (urls.Count == 0) {
						throw new Exception ("the configuration names no module");
					}
					_moduleUrls = urls;
					_currentConfig = config;
				} catch (Exception e) {
					err = e;
				}
			}
			if (err != null) {
				_error = err.Message;
				Trace.Error ("LivePassConfigLoader", "failed to load " + _configUrl + ": " + err.Message);
				if (_onError != null) {
					_onError (err);
				}
				return;
			}
			if (_onLoaded != null) {
				_onLoaded ();
			}
		}

		public string CurrentConfig {
			get {
				return _currentConfig;
			}
		}

		public List<string> AllModuleUrls () {
			return _moduleUrls;
		}

		public void GatherStats (Dictionary<string, string> stats) {
			stats ["LivePassConfigLoader.url"] = _configUrl;
			stats ["LivePassConfigLoader.state"] = _currentConfig != null ? "loaded" : (_error != null ? "failed" : "loading");
			stats ["LivePassConfigLoader.moduleUrls"] = string.Join (" ", _moduleUrls);
			if (_error != null) {
				stats ["LivePassConfigLoader.error"] = _error;
			}
		}

		public void Cleanup () {
			if (_loader != null) {
				_loader.Cleanup ();
				_loader = null;
			}
			_onLoaded = null;
			_onError = null;
		}
	}
}
