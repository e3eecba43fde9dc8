// Stand-in for the phone's Silverlight runtime, System.Windows.Threading: the UI thread's queue and
// its timers. Work runs only on the thread that pumps the queue (the host example or a test).
namespace System.Windows.Threading
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    public class Dispatcher
    {
        /// <summary>The queue of the running application's UI thread.</summary>
        internal static Dispatcher Ui = new Dispatcher();

        private readonly Queue<Action> actions = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        private readonly Stopwatch clock = Stopwatch.StartNew();

        internal TimeSpan Now
        {
            get { return clock.Elapsed; }
        }

        public void BeginInvoke(Action action)
        {
            lock (actions)
            {
                actions.Enqueue(action);
                Monitor.PulseAll(actions);
            }
        }

        /// <summary>
        /// Runs queued work and due timer ticks on the calling thread for the given time, and at
        /// least until the queue is empty.
        /// </summary>
        public void Pump(TimeSpan duration)
        {
            TimeSpan end = Now + duration;
            while (true)
            {
                Action next = null;
                lock (actions)
                {
                    if (actions.Count > 0)
                    {
                        next = actions.Dequeue();
                    }
                }
                DispatcherTimer due = next == null ? Timers.FirstOrDefault(t => t.Due <= Now) : null;
                if (next != null)
                {
                    next();
                }
                else if (due != null)
                {
                    due.Fire();
                }
                else if (Now >= end)
                {
                    return;
                }
                else
                {
                    TimeSpan wake = Timers.Select(t => t.Due).Concat(new[] { end }).Min();
                    lock (actions)
                    {
                        if (actions.Count == 0 && wake > Now)
                        {
                            Monitor.Wait(actions, wake - Now);
                        }
                    }
                }
            }
        }
    }

    public class DispatcherTimer
    {
        private readonly Dispatcher dispatcher = Dispatcher.Ui;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        internal TimeSpan Due { get; private set; }

        public void Start()
        {
            Due = dispatcher.Now + Interval;
            if (!dispatcher.Timers.Contains(this))
            {
                dispatcher.Timers.Add(this);
            }
        }

        public void Stop()
        {
            dispatcher.Timers.Remove(this);
        }

        internal void Fire()
        {
            Due = dispatcher.Now + Interval;
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
