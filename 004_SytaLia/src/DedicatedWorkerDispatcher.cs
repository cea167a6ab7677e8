/*
 * Runs event handlers on one long-running background task rather than on the caller's thread. Both
 * DispatchEvent overloads enqueue jobs onto a single concurrent queue, and the worker runs them
 * one at a time in arrival order, logging any exception and moving on. Untyped jobs come from a
 * pool and go back after running, while typed jobs are allocated on each call. After disposal the
 * loop stops, and jobs still queued are not run.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace SytaLia
{
	public class DedicatedWorkerDispatcher : IDispatcher, IDisposable
	{
		/// <summary>
		/// Untyped jobs created up front; when the pool runs dry DispatchEvent allocates a new one,
		/// and the pool grows as that job is returned.
		/// </summary>
		private const int INITIAL_FREE_UNTYPED_JOBS = 128;

		private readonly Action<UntypedJob> untypedJobOnExecutedAction;
		private readonly ConcurrentBag<UntypedJob> freeUntypedJobs = new ConcurrentBag<UntypedJob>();
		private readonly ConcurrentQueue<Job> scheduledJobs = new ConcurrentQueue<Job>();

		private int isDisposed = default;

		public DedicatedWorkerDispatcher()
		{
			untypedJobOnExecutedAction = untypedJob =>
			{
				// Clearing sender and handler before pooling drops the job's references to them
				// until it is reused.
				untypedJob.Sender = null;
				untypedJob.Handler = null;
				freeUntypedJobs.Add(untypedJob);
			};

			for (int i = 0; i < INITIAL_FREE_UNTYPED_JOBS; i++)
			{
				freeUntypedJobs.Add(new UntypedJob(untypedJobOnExecutedAction));
			}

			Task.Factory.StartNew(Work, TaskCreationOptions.LongRunning);
		}

		public void DispatchEvent(object sender, EventHandler handler)
		{
			if (handler == null)
				return;

			if (!freeUntypedJobs.TryTake(out UntypedJob untypedJob))
				untypedJob = new UntypedJob(untypedJobOnExecutedAction);

			untypedJob.Sender = sender;
			untypedJob.Handler = handler;

			scheduledJobs.Enqueue(untypedJob);
		}

		public void DispatchEvent<T>(object sender, EventHandler<T> handler, T args) where T : EventArgs
		{
			if (handler == null)
				return;

			scheduledJobs.Enqueue(new TypedJob<T>
			{
				Sender = sender,
				Handler = handler,
				Args = args
			});
		}

		private void Work()
		{
			while (isDisposed == default)
			{
				if (scheduledJobs.TryDequeue(out Job job))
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
				else
				{
					// An empty queue is checked again after about a millisecond instead of being
					// waited on.
					Thread.Sleep(1);
				}
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only the first call sets the flag; the worker sees it at its next loop check and
			// exits.
			if (Interlocked.Exchange(ref isDisposed, 1) != default)
				return;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private abstract class Job
		{
			internal object Sender { get; set; }
			internal abstract void Execute();
		}

		private class UntypedJob : Job
		{
			private Action<UntypedJob> OnExecuted { get; }

			internal EventHandler Handler { get; set; }

			internal UntypedJob(Action<UntypedJob> onExecuted)
			{
				OnExecuted = onExecuted ?? throw new ArgumentNullException(nameof(onExecuted));
			}

			internal override void Execute()
			{
				Handler.Invoke(Sender, EventArgs.Empty);
				// Reached only if the handler returns normally, so the job of a throwing handler
				// is not returned to the pool.
				OnExecuted.Invoke(this);
			}
		}

		private class TypedJob<T> : Job where T : EventArgs
		{
			internal EventHandler<T> Handler { get; set; }

			internal T Args { get; set; }

			internal override void Execute()
			{
				Handler.Invoke(Sender, Args);
			}
		}
	}
}
