using System;
using System.Threading;
using System.Threading.Tasks;

namespace SELVEREN.Common
{
    public static class SyncOverAsync
    {
        /// <summary>
        /// Pinned to the default thread-pool scheduler, so tasks started here never inherit the
        /// caller's TaskScheduler.Current.
        /// </summary>
        private static readonly TaskFactory TaskFactory = new TaskFactory(CancellationToken.None,
                                                                          TaskCreationOptions.None,
                                                                          TaskContinuationOptions.None,
                                                                          TaskScheduler.Default);

        /// <summary>
        /// Runs the delegate on the thread pool and blocks until it ends, rethrowing its exception.
        /// </summary>
        public static void RunSync(Func<Task> func)
        {
            TaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }
    }
}
