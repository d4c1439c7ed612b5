// Stand-in for Silverlight's UI dispatcher: one thread-safe queue of work that the host pumps, and the UI thread's synchronization context.
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly SynchronizationContext context;
        private Thread thread;

        internal Dispatcher()
        {
            this.context = new DispatcherSynchronizationContext(this);
        }

        /// <summary>
        /// Raised by RunPending each time the queue runs dry (the layout pass hooks here).
        /// </summary>
        internal event Action Idle;

        public bool CheckAccess()
        {
            return this.thread == null || this.thread == Thread.CurrentThread;
        }

        public void BeginInvoke(Action a)
        {
            lock (this.queue)
            {
                this.queue.Enqueue(a);
                Monitor.PulseAll(this.queue);
            }
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            this.BeginInvoke(() => d.DynamicInvoke(args));
        }

        /// <summary>
        /// Host pump: runs queued work (and what it queues) on the calling thread, which becomes the UI thread,
        /// until the queue is empty; returns whether anything ran.
        /// </summary>
        public bool RunPending()
        {
            this.thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(this.context);
            bool ran = false;
            while (true)
            {
                Action next = null;
                lock (this.queue)
                {
                    if (this.queue.Count > 0)
                    {
                        next = this.queue.Dequeue();
                    }
                }

                if (next == null)
                {
                    if (this.Idle != null)
                    {
                        this.Idle();
                    }

                    lock (this.queue)
                    {
                        if (this.queue.Count == 0)
                        {
                            return ran;
                        }
                    }

                    continue;
                }

                ran = true;
                next();
            }
        }

        /// <summary>
        /// Host pump with a wait: like RunPending, but while the queue is empty waits up to the timeout for
        /// work from other threads (a finishing web request or worker); returns when idle that long.
        /// </summary>
        public bool RunUntilIdle(TimeSpan quiet)
        {
            bool ran = false;
            while (true)
            {
                ran |= this.RunPending();
                lock (this.queue)
                {
                    if (this.queue.Count == 0 && !Monitor.Wait(this.queue, quiet))
                    {
                        return ran;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The UI thread's synchronization context, as on the phone: what is posted to it (an event
    /// that an SDK or WebClient raises for a call made on the UI thread) runs on the dispatcher.
    /// </summary>
    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            this.dispatcher.BeginInvoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}

namespace System.Windows
{
    using System.Windows.Threading;

    public class Deployment : DependencyObject
    {
        private static readonly Deployment current = new Deployment();
        private readonly Dispatcher dispatcher = new Dispatcher();

        public static Deployment Current
        {
            get { return current; }
        }

        public new Dispatcher Dispatcher
        {
            get { return this.dispatcher; }
        }
    }
}
