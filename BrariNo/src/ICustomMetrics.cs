/*
 * Declares the metrics contract that LivePass.metrics exposes, for sending named events and
 * measurements and changing state through string-keyed dictionaries.
 */
using System.Collections.Generic;

namespace BrariNo {
	public interface ICustomMetrics {
		void sendEvent(string name, IDictionary<string, string> filterAttrs);
		/// <summary>
		/// Unlike sendEvent, this takes states, attributes and integer measurements as separate
		/// dictionaries.
		/// </summary>
		void sendEvent2(string name, IDictionary<string, string> states, IDictionary<string, string> attributes, IDictionary<string, int> measurements);
		void sendMeasurement(string name, IDictionary<string, string> filterAttrs, double value);
		void setState(IDictionary<string, string> changes);
	}
}
