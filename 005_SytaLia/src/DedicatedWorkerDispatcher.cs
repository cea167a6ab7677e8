/*
 * Runs event handlers one at a time, in dispatch order, on a single long-running background task.
 * Callers on any thread put jobs into a concurrent queue, and the worker empties that queue. Any
 * exception a handler throws is logged and the worker moves on to the next job. The worker then
 * sleeps a millisecond and polls again until disposed. Untyped jobs are pooled: 128 are made up
 * front, taken from a bag on dispatch and returned, cleared, after running, while typed jobs are
 * allocated per call.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
namespace SytaLia
{
    // a dispatcher used for Unity games
    public class DedicatedWorkerDispatcher : IDispatcher, IDisposable
    {
        /// <summary>
        /// Only the starting pool size: when the bag is empty a new job is created, and it joins
        /// the pool after it runs, so the pool can grow past this.
        /// </summary>
        private const int INITIAL_FREE_UNTYPED_JOBS = 128;

        private abstract class Job
        {
            internal abstract void Execute();

            internal object Sender { get; set; }
        }

        private class UntypedJob : Job
        {
            private Action<UntypedJob> OnExecuted { get; }

            internal System.EventHandler Handler { get; set; }

            internal UntypedJob(Action<UntypedJob> onExecuted)
            {
                OnExecuted = onExecuted ?? throw new ArgumentNullException(nameof(onExecuted));
            }

            /// <summary>
            /// The handler runs before OnExecuted, so a job whose handler throws is not returned to
            /// the pool.
            /// </summary>
            internal override void Execute()
            {
                Handler(Sender, EventArgs.Empty);
                OnExecuted(this);
            }
        }

        private class TypedJob<T> : Job where T : EventArgs
        {
            internal System.EventHandler<T> Handler { get; set; }

            internal T Args { get; set; }

            internal override void Execute()
            {
                Handler(Sender, Args);
            }
        }

        private readonly Action<UntypedJob> untypedJobOnExecutedAction;
        private readonly ConcurrentBag<UntypedJob> freeUntypedJobs = new ConcurrentBag<UntypedJob>();
        private readonly ConcurrentQueue<Job> scheduledJobs = new ConcurrentQueue<Job>();

        private int isDisposed;

        public DedicatedWorkerDispatcher()
        {
            // Clearing Sender and Handler before returning the job keeps pooled jobs from holding
            // references to past senders and handlers.
            untypedJobOnExecutedAction = (UntypedJob untypedJob) =>
            {
                untypedJob.Sender = null;
                untypedJob.Handler = null;
                this.freeUntypedJobs.Add(untypedJob);
            };

            for (int i = 0; i < INITIAL_FREE_UNTYPED_JOBS; i++)
            {
                this.freeUntypedJobs.Add(new UntypedJob(this.untypedJobOnExecutedAction));
            }

            // LongRunning asks for a dedicated thread, since Work loops for the dispatcher's whole
            // lifetime.
            Task.Factory.StartNew(this.Work, TaskCreationOptions.LongRunning);
        }

        public void DispatchEvent(object sender, EventHandler handler)
        {
            if (handler != null)
            {
                UntypedJob freeJob;

                if (!this.freeUntypedJobs.TryTake(out freeJob))
                {
                    freeJob = new UntypedJob(this.untypedJobOnExecutedAction);
                }

                // Both fields are set before Enqueue, so the worker only ever dequeues a fully
                // filled job.
                freeJob.Sender = sender;
                freeJob.Handler = handler;

                this.scheduledJobs.Enqueue(freeJob);
            }
        }

        public void DispatchEvent<T>(object sender, EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                this.scheduledJobs.Enqueue(new TypedJob<T> { Sender = sender, Handler = handler, Args = args });
            }
        }

        private void Work()
        {
            Job job;

            // Checked once per pass, so after Dispose sets the flag the loop still finishes the
            // current drain and sleep; jobs queued after that are not run.
            while (this.isDisposed == 0)
            {
                while (this.scheduledJobs.TryDequeue(out job))
                {
                    try
                    {
                        job.Execute();
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(nameof(DedicatedWorkerDispatcher), nameof(Work), "Error excuting job: {0}", ex.ToString());
                    }
                }

                // Yields the thread between drains instead of spinning on an empty queue.
                Thread.Sleep(1);
            }
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            // Only the first call sees 0 from the exchange, so a repeated Dispose does nothing
            // more.
            if (Interlocked.Exchange(ref this.isDisposed, 1) == 0)
            {
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
