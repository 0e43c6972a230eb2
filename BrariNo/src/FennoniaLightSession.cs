/*
 * Wraps one content session around a module that is loaded elsewhere. Each public call hands its
 * work to LivePassInit.InvokeWhenReady, so it may run later. When it runs, it reads
 * LivePassInit.Module, asserts that it is present, and calls a named method on it by reflection.
 * Every such call passes the inherited _apiId as the first argument. Most calls are also wrapped
 * in Utils.RunProtected with a label that ends in _apiId, but reportError and attachStreamer are
 * not.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BrariNo
{
    public class FennoniaLightSession : FennoniaGenericSession
    {       
        /// <summary>
        /// Error names that callers can pass to reportError.
        /// </summary>
        public const string ERROR_CONNECTION_FAILURE = "ERROR_CONNECTION_FAILURE";
        public const string ERROR_STREAMING_FAILURE = "ERROR_STREAMING_FAILURE";

        /// <summary>
        /// Set when the constructor's protected action runs and then shared by every later module
        /// call; startMonitor replaces its monitoringOptions.
        /// </summary>
        private FennoniaContentInfo _contentInfo;
        
        /// <summary>
        /// The field is assigned inside the protected action, while newLightSession waits until the
        /// module is ready.
        /// </summary>
        public FennoniaLightSession(FennoniaContentInfo contentInfo)
        {
            Utils.RunProtected(
                () => {
                    _contentInfo = contentInfo;

                    LivePassInit.InvokeWhenReady(
                        "FennoniaLightSession", () => {
                            object livepassObj = LivePassInit.Module;
                            Utils.Assert(livepassObj != null, "new FennoniaLightSession and LivePass not ready");
                            Reflection.InvokeMethod("newLightSession", livepassObj, new object[] { _apiId, _contentInfo });
                        }
                    );
                },
                "FennoniaLightSession.ctor." + _apiId
            );
        }

        /// <summary>
        /// Has no RunProtected wrapper. The name is passed to reportSessionError exactly as given,
        /// so any string is accepted, not only the constants above.
        /// </summary>
        public void reportError(string errorName)
        {
            // Note: we just forward the string.
            LivePassInit.InvokeWhenReady("reportError", () => {
                object liveObject = LivePassInit.Module;
                Utils.Assert(liveObject != null, "LivePass not ready");
                Reflection.InvokeMethod("reportSessionError", liveObject, new object[] { _apiId, errorName });
            });
        }

        /// <summary>
        /// The module receives the callback and the content info. When or whether it calls the
        /// callback is decided there.
        /// </summary>
        public void selectResource(Action<int,int,string> callback)
        {
            Utils.RunProtected(
                () => {
                    LivePassInit.InvokeWhenReady("SelectResource", () => {
                        object livepassObj = LivePassInit.Module;
                        Utils.Assert(livepassObj != null, "selectResource called when LivePass not ready");
                        Reflection.InvokeMethod("selectResource", livepassObj, new object[] { _apiId, _contentInfo, callback });
                    });
                },
                "FennoniaLightSession.selectResource." + _apiId
            );
        }

        public void startMonitor(object streamer, string resource)
        {
            // Stays null, so the module's startMonitor always receives null options from here.
            Dictionary<string, string> optDict = null;
            // Runs at once, not in the deferred action, so the stamped join start time is the
            // moment startMonitor was called, not the moment the module became ready.
            _contentInfo.monitoringOptions = SetJoinStartTime(_contentInfo.monitoringOptions);
            Utils.RunProtected(
                () => {
                    LivePassInit.InvokeWhenReady("startMonitor", () => {
                        object livepassObj = LivePassInit.Module;
                        Utils.Assert(livepassObj != null, "startMonitor called before the LivePass is ready");
                        Reflection.InvokeMethod("startMonitor", livepassObj, new object[] { _apiId, _contentInfo, streamer, resource, optDict });
                    });
                },
                "FennoniaLightSession.startMonitor." + _apiId
            );
        }

        /** Get or set real start time in msecs from epoch.
         **/
        internal static Dictionary<string, string> SetJoinStartTime(Dictionary<string,string> options)
        {
            // A null result, for example from null options, falls back to an empty dictionary.
            var opts = Lang.DictionaryFromRepr<string, string>(options);
            if (opts == null)
                opts = new Dictionary<string, string>();
            // An existing value is kept, so repeated calls keep the first time. For example, null
            // options become a single joinStartTime entry set to the current epoch milliseconds.
            if (!opts.ContainsKey("joinStartTime"))
                opts["joinStartTime"] = Utils.GetEpochMilliseconds().ToString();
            return opts;
        }

        /// <summary>
        /// Calls the module's startMonitor with a null resource and null options. Unlike
        /// startMonitor, it leaves the join start time unset and has no RunProtected wrapper.
        /// </summary>
        public void attachStreamer(object streamer)
        {
            LivePassInit.InvokeWhenReady("attachStreamer", () => {
                object livepassObj = LivePassInit.Module;
                Utils.Assert(livepassObj != null, "attachStreamer called before the LivePass is ready");
                string resource = null;
                Reflection.InvokeMethod("startMonitor", livepassObj, new object[] { _apiId, _contentInfo, streamer, resource, null });
            });
        }

        /// <summary>
        /// Sends only the session id; the content info is not passed.
        /// </summary>
        public void pauseMonitor()
        {
            Utils.RunProtected(
                () => {
                    LivePassInit.InvokeWhenReady("pauseMonitor", () => {
                        object livepassObj = LivePassInit.Module;
                        Utils.Assert(livepassObj != null, "pauseMonitor called when LivePass not ready");
                        Reflection.InvokeMethod("pauseMonitor", livepassObj, new object[] { _apiId });
                    });
                },
                "FennoniaLightSession.pauseMonitor." + _apiId
            );
        }

        /// <summary>
        /// Mirrors pauseMonitor, but calls the module's stopMonitor.
        /// </summary>
        public void stopMonitor()
        {
            Utils.RunProtected(
                () => {
                    LivePassInit.InvokeWhenReady("stopMonitor", () => {
                        object livepassObj = LivePassInit.Module;
                        Utils.Assert(livepassObj != null, "stopMonitor called when LivePass not ready");
                        Reflection.InvokeMethod("stopMonitor", livepassObj, new object[] { _apiId });
                    });
                },
                "FennoniaLightSession.stopMonitor." + _apiId
            );
        }
    }
}
