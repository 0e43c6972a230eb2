/*
 * Fetches a URL asynchronously and reports the result to one callback. When toSend is null it does
 * a GET through WebClient; otherwise it POSTs toSend's bytes through WebRequest. Both paths read
 * the body in readResponse, and every success, failure or timeout ends in doneHandler. doneHandler
 * fills Response and Error, cancels the timer and any pending request, then calls the callback
 * with this loader. A completion that arrives after doneHandler or Cleanup finds _wc or _req
 * cleared and returns without effect.
 */
using System;
using System.Net;
using System.IO;
using System.Windows.Browser;
using System.Collections.Generic;

namespace BrariNo
{
	public class DataLoader
	{
		/// <summary>
		/// Size of the buffer each BeginRead fills; the body may be larger, since readResponse
		/// keeps reading until a read returns zero.
		/// </summary>
		private const int MAX_MESSAGE_LENGTH = 65536;

		private Action<Exception, DataLoader> _callback;
		private DataLoadable _response;
		private Exception _error;
		private WebRequest _req;
		private WebClient _wc;
		private Object _timeoutDelay;

		static int nextId;
		int id = nextId++;

		public DataLoader (string url, Action<Exception, DataLoader> callback, DataLoadable toSend, Dictionary<string, string> options)
		{
			_callback = callback;
			_response = null;
			_error = null;
			_timeoutDelay = null;
			_req = null;
			_wc = null;

			if (options == null) {
				options = new Dictionary<string, string> ();
			}

			// timeoutMs must parse as an int or the constructor throws; when the delay fires,
			// doneHandler reports a timeout exception.
			if (options.ContainsKey ("timeoutMs")) {
				var timeout = int.Parse (options ["timeoutMs"]);
				_timeoutDelay = ProtectedTimer.DelayAction (() => doneHandler (new Exception ("DataLoader timeout"), null), timeout, "DataLoader.timeout");
			}

			bool doGet = true;
			byte[] data = null;
			if (toSend != null) {
				doGet = false;
				data = toSend.ToByteArray ();
			}

			if (! url.StartsWith ("http")) {
				var pageUri = System.Windows.Browser.HtmlPage.Document.DocumentUri;
				var relative = url;
				url = pageUri.Scheme + "://" + pageUri.DnsSafeHost + ":" + pageUri.Port;
				if (! relative.StartsWith ("/")) {
					url = url + "/" + relative;
				} else {
					url += relative;
				}
			}

			if (doGet) {
				if (_wc != null) {
					_wc.CancelAsync ();
				}
				_wc = new WebClient ();
				_wc.OpenReadCompleted += delegate(object sender, OpenReadCompletedEventArgs evt) {
					Utils.RunProtected(delegate {
						// doneHandler or Cleanup has already cleared _wc, so this late completion
						// is ignored.
						if (_wc == null) {
							return;
						}
						if (evt.Error != null) {
							doneHandler (evt.Error, null);
							return;
						}
						Stream stream = evt.Result; // open until readResponse has read it to its end
						{
							try {
								readResponse (stream);
							} catch (System.Exception e) {
								stream.Dispose ();
								doneHandler (e, null);
							}
						}
					}, "DataLoader.GET");
				};
				try {
					_wc.OpenReadAsync (new Uri (url));
				} catch (Exception e) {
					doneHandler (e, null);
				}

			} else {
				Uri addr;
				try {
					addr = new Uri (url);
					_req = WebRequest.Create (addr);
				} catch (Exception e) {
					Trace.Error ("DataLoader", e.ToString () );
					doneHandler (e, null);
					return;
				}

				_req.Method = "POST";
				// The POST chain gets the request stream, writes all bytes, closes the stream,
				// then requests the response and reads it; each step catches its own exceptions
				// into doneHandler.
				_req.BeginGetRequestStream((reqStreamResult) => {
					try {
						Stream outStream = _req.EndGetRequestStream(reqStreamResult); // closed once the write has ended
						{
							outStream.BeginWrite (data, 0, data.Length, delegate(IAsyncResult writeResult) {
								Utils.RunProtected(delegate {
									try {
										if(_req == null) {
											return;
										}
										outStream.EndWrite (writeResult);
										outStream.Close ();
										_req.BeginGetResponse ((rspStreamResult) => {
											Utils.RunProtected(delegate {
												try {
													if(_req == null) {
														return;
													}
													var rspResult = _req.EndGetResponse(rspStreamResult);
													readResponse(rspResult.GetResponseStream());
												} catch (Exception e) {
													doneHandler (e, null);
												}
											}, "DataLoader.POST GetResponse");
										}, null);
									} catch (Exception e) {
										doneHandler (e, null);
									}
								}, "DataLoader.POST.BeginWrite");
							}, null);
						}
					} catch(Exception e) {
						doneHandler (e, null);
					}
				}, null);
			}
		}

	
		
		// Reads inStream to its end, a chunk at a time, then disposes it.
		void readResponse(Stream inStream) {
			byte[] responseBuffer = new byte[MAX_MESSAGE_LENGTH];
			MemoryStream response = new MemoryStream();
			AsyncCallback readDone = null;

			// Each completion appends what was read and starts the next read into the same buffer.
			// A 100000-byte body therefore arrives as reads of up to 65536 bytes until one returns
			// 0, which disposes the stream and delivers the gathered bytes.
			readDone = delegate(IAsyncResult readResult)
			{
				Utils.RunProtected(delegate() {
					try {
						int numRead = inStream.EndRead(readResult);
						if (numRead > 0) {
							response.Write(responseBuffer, 0, numRead);
							inStream.BeginRead(responseBuffer, 0, responseBuffer.Length, readDone, null);
							return;
						}
						inStream.Dispose();
						doneHandler(null, response.ToArray());
					} catch (System.Exception e) {
						inStream.Dispose();
						doneHandler (e, null);
					}
				}, "DataLoader.readResponse");
			};
			inStream.BeginRead(responseBuffer, 0, responseBuffer.Length, readDone, null);
			
		}

		/// <summary>
		/// The callback is taken and cleared first, so it runs at most once even if a timeout and a
		/// completion both reach here. Response and Error are set before it runs, so the callback
		/// can read them.
		/// </summary>
		void doneHandler(Exception err, byte[] response) {
			Action<Exception, DataLoader> callback;
			callback = _callback;
			_callback = null;

			Utils.RunProtected (delegate() {
				_response = DataLoadable.FromByteArray(response);
				_error = err;
				if (_timeoutDelay != null) {
					ProtectedTimer.CancelDelayedAction (_timeoutDelay);
					_timeoutDelay = null;
				}
				if (_req != null) {
					_req.Abort ();
					_req = null;
				}
				if (_wc != null) {
					_wc.CancelAsync();
					_wc = null;
				}
				if (callback != null) {
					callback(err, this);
				}
			},
			"DataLoader.done");
		}

		public DataLoadable Response {
			get {
				return this._response;
			}
		}

		public Exception Error {
			get {
				return this._error;
			}
		}

		public static void StaticCleanup() {
		}

		/// <summary>
		/// Stops any pending request and the timer and drops the callback, so nothing is reported
		/// to the caller afterwards.
		/// </summary>
		public void Cleanup() {
			if (_req != null) {
				_req.Abort();
				_req = null;
			}
			if (_wc != null) {
				_wc.CancelAsync();
				_wc = null;
			}
			if (_timeoutDelay != null) {
				ProtectedTimer.CancelDelayedAction(_timeoutDelay);
				_timeoutDelay = null;
			}
			_callback = null;
		}
	}
}
