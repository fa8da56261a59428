/*
 * Task scheduler that runs the tasks queued to it one at a time, in queue order, on a single
 * dedicated STA thread. QueueTask adds to a blocking collection, and the thread drains it until
 * the token is cancelled, which is also how Dispose stops it. Tasks may run inline only when the
 * caller is already that thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SELVEREN.Common.Tasks
{
    public class DedicatedTaskScheduler : TaskScheduler
    {
        private readonly CancellationTokenSource _cancellationTokenSource;
        private BlockingCollection<Task>         _tasks = new BlockingCollection<Task>();
        private Thread                           _thread;

        public DedicatedTaskScheduler()
            : this(ThreadPriority.Normal, $"Task Scheduler Thread {Guid.NewGuid()}", true)
        {
            
        }
        
        public DedicatedTaskScheduler(ThreadPriority threadPriority, string threadName, bool isBackground)
        {
            _cancellationTokenSource = new CancellationTokenSource();

            // The loop blocks while the queue is empty; cancelling the token ends it with
            // OperationCanceledException, which is swallowed so the thread exits quietly.
            _thread = new Thread(() =>
            {
                try
                {
                    foreach (Task t in _tasks.GetConsumingEnumerable(_cancellationTokenSource.Token))
                        base.TryExecuteTask(t);
                }
                catch (OperationCanceledException)
                { }
            })
            {
                Name = threadName,
                IsBackground = isBackground,
                Priority = threadPriority
            };

            // The apartment state has to be set before Start, as Thread does not allow changing it
            // afterwards.
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
        }

        public override int MaximumConcurrencyLevel => 1;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelling first makes the loop stop at its next wait, so tasks still queued may
                // not run. Join then waits for the current task; calling Dispose from a task on
                // this scheduler's own thread would wait on itself.
                _cancellationTokenSource.Cancel();
                if (_thread != null)
                {
                    _tasks.CompleteAdding();
                    _thread.Join();

                    _tasks.Dispose();
                    _tasks = null;
                    _thread = null;
                }
            }
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return _tasks.ToArray();
        }

        protected override void QueueTask(Task task)
        {
            _tasks.Add(task);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Refusing other threads keeps execution on the dedicated thread; on that thread, a
            // task waiting on another task of this scheduler can run it inline instead of blocking
            // the only worker.
            if (Thread.CurrentThread != _thread)
            {
                return false;
            }

            return base.TryExecuteTask(task);
        }
    }
}
