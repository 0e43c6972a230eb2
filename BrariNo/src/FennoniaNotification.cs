/*
 * Carries a numbered code with a message and an optional object id, all kept in one string-keyed
 * dictionary that the three read-only properties read from. StoreCloningData wraps that dictionary
 * under the key "data", and ConstructFromCloningData reads such a wrapper back and adopts the
 * dictionary inside it as the new instance's state.
 */
using System.Collections.Generic;
using System.Windows.Browser;

namespace BrariNo
{
	[ScriptableType]
	public class FennoniaNotification
	{
        public const int ERROR_ARGUMENT = 1;
        public const int ERROR_LIVEPASS_NOT_READY = 2;

        public const int ERROR_LOAD_CONFIGURATION = 10;
        public const int ERROR_LOAD_MODULE = 11;

        public const int ERROR_METRICS_QUOTA_EXCEEDED = 30;

        public const int SUCCESS_LIVEPASS_READY = 0;

		public FennoniaNotification(int code, string message, string objectId)
		{
			_data = new Dictionary<string, object>();
			_data["code"] = code ;
			_data["message"] = message;
			_data["objectId"] = objectId ;
		}
		
		/// <summary>
		/// The value is unboxed at read time, so after ConstructFromCloningData the "code" entry
		/// must hold a boxed int or this getter throws.
		/// </summary>
		public int code { get { return (int) _data["code"]; } }
		public string message { get { return _data["message"] as string; } }
		public string objectId { get { return _data["objectId"] as string; } }
		
		public override string ToString()
		{
			string s = "FennoniaNotification (" + code + "): " + message;
			// Only null skips the suffix: code 11, message "x" and objectId "" give
			// "FennoniaNotification (11): x (for objectId )".
			if (objectId != null)
			{
				s += " (for objectId " + objectId + ")";
			}
			return s;
		}
		
		public virtual void StoreCloningData(object dictObj)
		{
			
			Dictionary<string, object> cloningData = new Dictionary<string, object>();
			cloningData["data"] = _data;
			Reflection.StoreCloningData(cloningData, dictObj);
		}

	
		public static FennoniaNotification ConstructFromCloningData(object dictObj)
		{
			Dictionary<string, object> dict = Lang.DictionaryFromRepr<string,object>(dictObj);
			FennoniaNotification ret = new FennoniaNotification(SUCCESS_LIVEPASS_READY, "", "");
			ret._data = Lang.DictionaryFromRepr<string,object>(dict["data"]);
			return ret;

		}
		
		private Dictionary<string, object> _data;
	}
}
