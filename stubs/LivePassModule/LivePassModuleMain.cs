// Stand-in for the LivePass monitoring module: the assembly that BrariNo downloads from the
// URL the monitoring service's configuration names, loads and creates by reflection
// (BrariNo.LivePassModuleMain). It holds only the members the loader calls. It keeps each session
// with its content info, state and resource, and reports each session's start, state changes,
// errors, resource and metrics to the monitoring service, one JSON object per POST to
// <serviceUrl>/livepass.report. gatherStats answers from what it holds; notifications go back
// through the loader's callback. It is built apart from BrariNo and shares no types with it: the
// content info is read by its fields, and the notification is cloned by the loader.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using System.Threading;

namespace BrariNo
{
    public class LivePassModuleMain
    {
        const string REPORT_FILE = "livepass.report";
        const int ERROR_ARGUMENT = 1;

        class Session
        {
            public int Id;
            public string ObjectId;
            public Dictionary<string, string> Tags;
            public List<string> Candidates;
            public Dictionary<string, string> Options;
            public string State = "created";
            public bool Started;
            public string Resource;
            public string Streamer;
            public int Errors;
            public int Pending;
            public readonly Dictionary<string, string> States = new Dictionary<string, string>();
        }

        readonly Dictionary<int, Session> sessions = new Dictionary<int, Session>();
        Action<object> notify;
        string loaderVersion;
        string traceSenderId;
        string reportUrl;
        string customerId;
        bool traces;
        int sent, failed;

        public void setModuleOptions(Dictionary<string, object> options)
        {
            notify = options["loaderNotificationCallback"] as Action<object>;
            traceSenderId = options["traceSenderId"] as string;
            loaderVersion = options["loaderVersionMajor"] + "." + options["loaderVersionMinor"] + "." +
                options["loaderVersionRelease"] + "." + options["loaderVersionSvn"];
        }

        public void init(string serviceUrl, string customerId, string config)
        {
            this.customerId = customerId;
            int query = serviceUrl.IndexOf('?');
            reportUrl = query < 0 ? serviceUrl + "/" + REPORT_FILE
                : serviceUrl.Substring(0, query) + "/" + REPORT_FILE + serviceUrl.Substring(query);
        }

        public void cleanup()
        {
            sessions.Clear();
            notify = null;
            reportUrl = null;
        }

        public void gatherStats(Dictionary<string, string> stats)
        {
            stats["LivePassModule.loaderVersion"] = loaderVersion;
            stats["LivePassModule.sessions"] = sessions.Count.ToString();
            stats["LivePassModule.reportsSent"] = sent.ToString();
            stats["LivePassModule.reportsFailed"] = failed.ToString();
            stats["LivePassModule.traces"] = traces ? "on" : "off";
            foreach (var s in sessions.Values)
            {
                stats["LivePassModule.session." + s.Id] = s.ObjectId + " " + s.State +
                    (s.Resource != null ? " " + s.Resource : "") + (s.Errors > 0 ? " errors=" + s.Errors : "");
            }
        }

        public void toggleTraces(bool on)
        {
            traces = on;
        }

        public void newLightSession(int id, object contentInfo)
        {
            var s = new Session { Id = id };
            ReadContentInfo(s, contentInfo);
            sessions[id] = s;
        }

        public void newMetricsSession(int id, string objectId)
        {
            sessions[id] = new Session { Id = id, ObjectId = objectId };
        }

        public void cleanupSession(int id)
        {
            var s = Find(id);
            if (s == null) return;
            sessions.Remove(id);
            Report(s, "end", new Dictionary<string, object> { { "state", s.State } });
        }

        public void startMonitor(int id, object contentInfo, object streamer, string resource, Dictionary<string, string> options)
        {
            var s = Find(id);
            if (s == null) return;
            ReadContentInfo(s, contentInfo);
            if (streamer != null) s.Streamer = streamer.GetType().FullName;
            if (resource != null) s.Resource = resource;
            if (s.Started)
            {
                ChangeState(s, "monitoring");
                return;
            }
            s.Started = true;
            s.State = "monitoring";
            Report(s, "start", new Dictionary<string, object>
            {
                { "state", s.State },
                { "resource", s.Resource },
                { "streamer", s.Streamer },
                { "tags", s.Tags },
                { "options", s.Options }
            });
        }

        public void pauseMonitor(int id)
        {
            var s = Find(id);
            if (s != null) ChangeState(s, "paused");
        }

        public void stopMonitor(int id)
        {
            var s = Find(id);
            if (s != null) ChangeState(s, "stopped");
        }

        public void reportSessionError(int id, string errorName)
        {
            var s = Find(id);
            if (s == null) return;
            s.Errors++;
            Report(s, "error", new Dictionary<string, object> { { "error", errorName }, { "state", s.State } });
        }

        /// <summary>Chooses the first candidate resource and answers (session id, its index, its name); -1 and null when there is none.</summary>
        public void selectResource(int id, object contentInfo, Action<int, int, string> callback)
        {
            var s = Find(id);
            if (s == null) return;
            ReadContentInfo(s, contentInfo);
            int index = s.Candidates != null && s.Candidates.Count > 0 ? 0 : -1;
            if (index >= 0) s.Resource = s.Candidates[index];
            Report(s, "resource", new Dictionary<string, object> { { "resource", s.Resource }, { "candidates", s.Candidates } });
            if (callback != null) callback(id, index, index >= 0 ? s.Resource : null);
        }

        public void metricsSendEvent(int id, string name, IDictionary<string, string> attributes)
        {
            var s = Find(id);
            if (s == null) return;
            Report(s, "event", new Dictionary<string, object> { { "name", name }, { "states", s.States }, { "attributes", attributes } });
        }

        public void metricsSendEvent2(int id, string name, IDictionary<string, string> states, IDictionary<string, string> attributes, IDictionary<string, int> measurements)
        {
            var s = Find(id);
            if (s == null) return;
            var allStates = new Dictionary<string, string>(s.States);
            if (states != null) foreach (var kv in states) allStates[kv.Key] = kv.Value;
            Report(s, "event", new Dictionary<string, object>
            {
                { "name", name }, { "states", allStates }, { "attributes", attributes }, { "measurements", measurements }
            });
        }

        public void metricsSendMeasurement(int id, string name, IDictionary<string, string> attributes, double value)
        {
            var s = Find(id);
            if (s == null) return;
            Report(s, "measurement", new Dictionary<string, object>
            {
                { "name", name }, { "value", value }, { "states", s.States }, { "attributes", attributes }
            });
        }

        /// <summary>States go with every later event and measurement of the session.</summary>
        public void metricsSetState(int id, IDictionary<string, string> changes)
        {
            var s = Find(id);
            if (s == null || changes == null) return;
            foreach (var kv in changes) s.States[kv.Key] = kv.Value;
        }

        public int metricsNumPending(int id)
        {
            var s = Find(id);
            return s == null ? 0 : s.Pending;
        }

        Session Find(int id)
        {
            Session s;
            if (sessions.TryGetValue(id, out s)) return s;
            Notify(ERROR_ARGUMENT, "No monitoring session " + id, null);
            return null;
        }

        static void ReadContentInfo(Session s, object contentInfo)
        {
            if (contentInfo == null) return;
            var type = contentInfo.GetType();
            Func<string, object> field = name =>
            {
                var f = type.GetField(name);
                return f == null ? null : f.GetValue(contentInfo);
            };
            s.ObjectId = field("objectId") as string;
            s.Tags = field("tags") as Dictionary<string, string>;
            s.Candidates = field("candidateResources") as List<string>;
            s.Options = field("monitoringOptions") as Dictionary<string, string>;
        }

        void ChangeState(Session s, string state)
        {
            if (s.State == state) return;
            var from = s.State;
            s.State = state;
            Report(s, "state", new Dictionary<string, object> { { "from", from }, { "state", state } });
        }

        void Report(Session s, string type, Dictionary<string, object> data)
        {
            if (reportUrl == null) return;
            var report = new Dictionary<string, object>
            {
                { "type", type },
                { "customer", customerId },
                { "session", s.Id },
                { "objectId", s.ObjectId },
                { "time", (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds }
            };
            foreach (var kv in data) report[kv.Key] = kv.Value;
            var body = JsonSerializer.Serialize(report);
            if (traces) Console.WriteLine("[" + traceSenderId + "] LivePassModule: " + body);

            var client = new WebClient();
            client.Headers["Content-Type"] = "application/json";
            client.UploadStringCompleted += (sender, e) =>
            {
                Interlocked.Decrement(ref s.Pending);
                if (e.Error == null) Interlocked.Increment(ref sent);
                else Interlocked.Increment(ref failed);
            };
            Interlocked.Increment(ref s.Pending);
            client.UploadStringAsync(new Uri(reportUrl), "POST", body);
        }

        void Notify(int code, string message, string objectId)
        {
            var callback = notify;
            if (callback != null) callback(new FennoniaNotification(code, message, objectId));
        }
    }

    /// <summary>What the module hands the loader's callback: the loader clones it into its own type by its data.</summary>
    public class FennoniaNotification
    {
        readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public FennoniaNotification(int code, string message, string objectId)
        {
            data["code"] = code;
            data["message"] = message;
            data["objectId"] = objectId;
        }

        public void StoreCloningData(object dictObj)
        {
            var dict = dictObj as Dictionary<string, object>;
            if (dict != null) dict["data"] = data;
        }
    }
}
