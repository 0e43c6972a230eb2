/*
 * Downloads an assembly from an absolute URL and loads it, then reports the outcome through a
 * callback that receives either an exception or null, together with this loader. The constructor
 * starts the asynchronous read and an optional timer. Whichever of completion or timeout fires
 * first stops the other. Cleanup detaches both before the loader is dropped.
 */
using System;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BrariNo
{
	public class ClassLoader
	{
		WebClient _client;
		Assembly _assembly;
		Action<Exception, ClassLoader> _callback;
		string _moduleUrl;
		
		object _timeoutTimer ;
		
		public ClassLoader(string moduleUrl, Action<Exception, ClassLoader> callback, int timeoutMs)
		{
			_callback = callback;
			_client = new WebClient();
            _client.OpenReadCompleted += new OpenReadCompletedEventHandler(OpenReadCompletedHandler) ;
			Uri uri = new Uri(moduleUrl, UriKind.Absolute) ;
			_moduleUrl = uri.ToString() ;
			_client.OpenReadAsync(uri);
			_assembly = null;
			
			// Timeout handling
			if (timeoutMs > 0)
				{
					// If this fires first, HandleTimeout cancels the read and unsubscribes, so the
					// completion handler does not report as well.
					_timeoutTimer = ProtectedTimer.DelayAction(HandleTimeout, timeoutMs, "ClassLoader.timeout");
				}
			else
				{
					_timeoutTimer = null ;
				}
		}
		
		public void Cleanup()
		{
			if (_client != null)
			{
				// A new delegate over the same method and target compares equal, so this removes
				// the handler added in the constructor.
				_client.OpenReadCompleted -= new OpenReadCompletedEventHandler(OpenReadCompletedHandler);
			}
			if (_timeoutTimer != null)
			{
				ProtectedTimer.CancelDelayedAction(_timeoutTimer);
				_timeoutTimer = null;
			}
			
			_callback = null;
			_assembly = null;
		}
		
		
	   void HandleTimeout ()
		{
			if (_client != null)
			{
				_client.CancelAsync() ;
			}
			
			// Captured before Cleanup clears the field, so the timeout can still be reported.
			Action<Exception, ClassLoader> cb = _callback ;
			Cleanup();
			
			if (cb != null)
			{
				cb (new Exception("timeout"), this);
			}
		}
		
		
		void OpenReadCompletedHandler(object sender, OpenReadCompletedEventArgs e) {
			Utils.RunProtected(delegate() {
				if (_timeoutTimer != null)
				{
					ProtectedTimer.CancelDelayedAction(_timeoutTimer);
					_timeoutTimer = null ;
				}
			
				if (_client == null)  // We may have been canceled
				{
					return ;
				}
				
				if (e.Error != null)
				{
					if (_callback != null)
						_callback (e.Error, this);
					return ;
				}
				
				AssemblyPart assemblyPart = new AssemblyPart();
				// Loads the downloaded stream as an assembly; Loaded and GetType depend on this
				// field being set.
				_assembly = assemblyPart.Load(e.Result);
			
				if (_callback != null)
				{
					_callback (null, this);
				}
			}, "ClassLoader.OpenReadCompleteHandler");
		}
		
		
		public Assembly LoadedAssembly { 
			get {
				return _assembly ;
			}
		}
		
		public Type  GetType (string className)
		{
			if (_assembly == null)
				return null ;
			
			return _assembly.GetType(className) ;
		}
		
		public bool Loaded { get { return (_assembly != null);}}
		public string ModuleUrl { get {return _moduleUrl ;}}
	}
}
