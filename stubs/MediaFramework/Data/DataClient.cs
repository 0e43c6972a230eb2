// Stand-in for the Silverlight Media Framework's data layer (Microsoft.SilverlightMediaFramework.Data):
// a Source names a URL and how often to read it again, a Request reads it with an HTTP GET through
// WebClient (so it goes through the configured proxy and completes on the caller's thread), and
// the data clients turn what came back into their own results.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Windows.Threading;
using System.Xml.Linq;

namespace Microsoft.SilverlightMediaFramework.Data
{
    /// <summary>A named data source: its URL and, when positive, how often it is read again.</summary>
    public class Source
    {
        public string Name { get; set; }
        public Uri Url { get; set; }
        public TimeSpan Interval { get; set; }
    }

    /// <summary>One GET of a URL; with an interval it reads the URL again after each answer.</summary>
    public class Request
    {
        readonly Uri url;
        readonly TimeSpan interval;
        WebClient client;
        DispatcherTimer timer;
        bool stopped;

        public Request(Uri url)
            : this(url, TimeSpan.Zero)
        {
        }

        public Request(Source source)
            : this(source.Url, source.Interval)
        {
        }

        Request(Uri url, TimeSpan interval)
        {
            this.url = url;
            this.interval = interval;
        }

        public event EventHandler<SimpleEventArgs<string>> RequestCompleted;
        public event EventHandler<SimpleEventArgs<Exception>> RequestFailed;
        public event EventHandler<SimpleEventArgs<double>> RequestProgressChanged;

        public void Start()
        {
            stopped = false;
            Get();
        }

        /// <summary>Cancels the running GET and any later one.</summary>
        internal void Stop()
        {
            stopped = true;
            if (timer != null) timer.Stop();
            if (client != null) client.CancelAsync();
        }

        void Get()
        {
            var mine = client = new WebClient();
            mine.DownloadProgressChanged += (s, e) =>
            {
                var handler = RequestProgressChanged;
                if (mine == client && !stopped && handler != null) handler(this, new SimpleEventArgs<double>(e.ProgressPercentage / 100.0));
            };
            mine.DownloadStringCompleted += (s, e) =>
            {
                if (mine != client || stopped || e.Cancelled) return;
                if (e.Error != null)
                {
                    var failed = RequestFailed;
                    if (failed != null) failed(this, new SimpleEventArgs<Exception>(e.Error));
                }
                else
                {
                    var completed = RequestCompleted;
                    if (completed != null) completed(this, new SimpleEventArgs<string>(e.Result));
                }
                ScheduleNext();
            };
            mine.DownloadStringAsync(url);
        }

        /// <summary>An interval longer than a timer can hold (TimeSpan.MaxValue) means read once.</summary>
        void ScheduleNext()
        {
            if (stopped || interval <= TimeSpan.Zero || interval.TotalMilliseconds > int.MaxValue) return;
            if (timer == null)
            {
                timer = new DispatcherTimer { Interval = interval };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    if (!stopped) Get();
                };
            }
            timer.Start();
        }
    }

    /// <summary>Reads a source (or URL) and turns its text into a T.</summary>
    public abstract class DataClient<T>
    {
        readonly object context;
        readonly string propertyName;

        protected DataClient(Uri uri)
        {
            Uri = uri;
        }

        protected DataClient(Source source)
        {
            Source = source;
        }

        /// <summary>The source (or URL) is read at each fetch from that property of the context.</summary>
        protected DataClient(object context, string propertyName)
        {
            this.context = context;
            this.propertyName = propertyName;
        }

        protected Uri Uri { get; private set; }
        protected Source Source { get; private set; }
        protected Request Request { get; set; }

        public event EventHandler<SimpleEventArgs<T>> FetchCompleted;
        public event EventHandler<SimpleEventArgs<Exception>> FetchFailed;

        public void Fetch()
        {
            if (Request != null) StopFetch();
            object target = context != null ? context.GetType().GetProperty(propertyName).GetValue(context, null) : (object)Source ?? Uri;
            Request = target is Source ? new Request((Source)target) : new Request((Uri)target);
            Request.RequestCompleted += OnRequestCompleted;
            Request.RequestFailed += OnRequestFailed;
            Request.RequestProgressChanged += OnRequestProgressChanged;
            Request.Start();
        }

        public virtual void StopFetch()
        {
            if (Request == null) return;
            Request.RequestCompleted -= OnRequestCompleted;
            Request.RequestFailed -= OnRequestFailed;
            Request.RequestProgressChanged -= OnRequestProgressChanged;
            Request.Stop();
            Request = null;
        }

        protected abstract void OnRequestCompleted(object sender, SimpleEventArgs<string> e);

        protected virtual void OnRequestFailed(object sender, SimpleEventArgs<Exception> e)
        {
            OnFetchFailed(e.Result);
        }

        /// <summary>Progress of the running request; the clients here report none.</summary>
        protected virtual void OnRequestProgressChanged(object sender, SimpleEventArgs<double> e)
        {
        }

        protected void OnFetchCompleted(T result)
        {
            var handler = FetchCompleted;
            if (handler != null) handler(this, new SimpleEventArgs<T>(result));
        }

        protected void OnFetchFailed(Exception error)
        {
            var handler = FetchFailed;
            if (handler != null) handler(this, new SimpleEventArgs<Exception>(error));
        }
    }

    /// <summary>Follows a collection of in-stream data elements and reports the items they hold.</summary>
    public abstract class InStreamDataClient<T>
    {
        bool following;

        protected InStreamDataClient(ObservableCollection<XElement> inStreamData)
        {
            InStreamData = inStreamData;
        }

        public ObservableCollection<XElement> InStreamData { get; private set; }

        public event EventHandler<SimpleEventArgs<T>> ItemAdded;
        public event EventHandler<SimpleEventArgs<T>> ItemRemoved;

        /// <summary>Starts following the collection; what it already holds is reported as added.</summary>
        public void Fetch()
        {
            if (!following)
            {
                InStreamData.CollectionChanged += OnCollectionChanged;
                following = true;
            }
            if (InStreamData.Count > 0)
                OnCollectionChanged(InStreamData, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, InStreamData.ToList()));
        }

        protected abstract void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e);

        protected void OnItemAdded(T item)
        {
            var handler = ItemAdded;
            if (handler != null) handler(this, new SimpleEventArgs<T>(item));
        }

        protected void OnItemRemoved(T item)
        {
            var handler = ItemRemoved;
            if (handler != null) handler(this, new SimpleEventArgs<T>(item));
        }
    }
}
