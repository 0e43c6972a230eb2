// Stand-in for Silverlight's System.Windows.Threading: one UI thread per process that runs
// queued work in order, a synchronization context on it (so WebClient completions come back
// on it, as in the plug-in), and timers that tick on it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        static readonly object startLock = new object();
        static Dispatcher ui;

        readonly Queue<Action> queue = new Queue<Action>();
        Thread thread;

        /// <summary>The plug-in's UI thread, started on first use.</summary>
        internal static Dispatcher UI
        {
            get
            {
                lock (startLock)
                {
                    if (ui == null)
                    {
                        ui = new Dispatcher();
                        ui.thread = new Thread(ui.Loop) { IsBackground = true, Name = "Silverlight UI" };
                        ui.thread.Start();
                    }
                    return ui;
                }
            }
        }

        /// <summary>Raised on the UI thread when queued work throws.</summary>
        internal static event Action<Exception> UnhandledException;

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            Post(a);
            return new DispatcherOperation();
        }

        internal void Post(Action a)
        {
            lock (queue)
            {
                queue.Enqueue(a);
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>Runs a function on the UI thread and waits for its result.</summary>
        internal T Invoke<T>(Func<T> f)
        {
            if (CheckAccess()) return f();
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = f(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) throw new System.Reflection.TargetInvocationException(error.Message, error);
            return result;
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            while (true)
            {
                Action next;
                lock (queue)
                {
                    while (queue.Count == 0) Monitor.Wait(queue);
                    next = queue.Dequeue();
                }
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    if (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
                    var handler = UnhandledException;
                    // In the Silverlight plug-in an exception from work on the UI thread raises
                    // Application.UnhandledException; this stub raises its own internal event
                    // instead, which PluginHost forwards to the application, with no handler it
                    // only prints the error, and either way the loop goes on with the next queued
                    // item.
                    if (handler != null) handler(e);
                    else Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
                }
            }
        }
    }

    public class DispatcherOperation
    {
    }

    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        readonly Dispatcher dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            dispatcher.Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            dispatcher.Invoke<object>(() => { d(state); return null; });
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    /// <summary>A timer whose Tick is raised on the UI thread.</summary>
    public class DispatcherTimer
    {
        Timer timer;
        int generation;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get { return timer != null; } }
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            int mine = ++generation;
            var period = Interval <= TimeSpan.Zero ? TimeSpan.FromMilliseconds(1) : Interval;
            timer = new Timer(_ => Dispatcher.UI.Post(() =>
            {
                if (mine != generation || timer == null) return;
                var handler = Tick;
                if (handler != null) handler(this, EventArgs.Empty);
            }), null, period, period);
        }

        public void Stop()
        {
            generation++;
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }
    }
}
