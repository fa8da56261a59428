using System;
using System.Threading.Tasks;
using SELVEREN.Common.Logging;

namespace SELVEREN.Common
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Completes as the task does, or throws TimeoutException when the time runs out first.
        /// </summary>
        public static async Task WithTimeout(this Task task, TimeSpan timeout)
        {
            if (await Task.WhenAny(task, Task.Delay(timeout)).ConfigureAwait(false) != task)
                throw new TimeoutException();
            await task.ConfigureAwait(false);
        }

        /// <summary>
        /// Lets the task run without waiting for it; its exception, if any, goes to the logger.
        /// </summary>
        public static void DoNotAwait(this Task task, ILogger logger)
        {
            task.ContinueWith(t => logger.Error("Task not awaited failed", t.Exception),
                              TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
