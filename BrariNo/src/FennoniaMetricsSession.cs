/*
 * Creates a metrics session for an object id by deferring a reflective call to newMetricsSession
 * on the LivePass module until that module is ready, passing this session's _apiId and the id.
 */
using System.Windows.Browser;

namespace BrariNo
{
	[ScriptableType]
	public class FennoniaMetricsSession : FennoniaGenericSession
	{
		public FennoniaMetricsSession(string objectId) { // need to replicate C3 behavior here					
			Utils.RunProtected(
				delegate() {
					LivePassInit.InvokeWhenReady( "FennoniaMetricsSession", delegate() {
						object livepass = LivePassInit.Module;
						
						Utils.Assert(livepass != null, "new FennoniaMetricsSession and LivePass not ready");
						
						Reflection.InvokeMethod("newMetricsSession", livepass, new object[] { _apiId, objectId } ) ;
					});
				}, 
				"FennoniaMetricsSession.ctor." + _apiId);
		}
	}
}
