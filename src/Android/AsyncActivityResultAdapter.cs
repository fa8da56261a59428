/*
 * Turns Android's callback-based activity results into awaitable tasks. StartAsync stores a
 * pending entry under a random request code, launches the activity with that code and returns the
 * entry's task. The hosting activity must forward its result callback to HandleResult.
 * HandleResult removes the entry, cancels the task on Canceled, or runs the onResult callback and
 * then completes the task with the intent, or with the callback's exception.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace SELVEREN.Common.Android;

public sealed class AsyncActivityResultAdapter
{
    private readonly ConcurrentDictionary<int, IntermediateTask> _pendingTasks = new();

    private class IntermediateTask
    {
        public IntermediateTask(Func<Intent?, Task> onResult)
        {
            TaskCompletionSource = new TaskCompletionSource<Intent?>();
            OnResult = onResult;
            // The upper bound of Next is exclusive, so request codes fall between 10 and 32766.
            RequestCode = new Random().Next(minValue: 10, maxValue: 32767);
        }

        public Func<Intent?, Task> OnResult { get; }

        public int RequestCode { get; }

        public TaskCompletionSource<Intent?> TaskCompletionSource { get; }
    }

    public async Task HandleResult(int requestCode, Result resultCode, Intent? data)
    {
        var task = GetIntermediateTask(requestCode, remove: true);

        // Unknown codes, and codes already handled and removed, are ignored, so a repeated
        // delivery changes nothing.
        if (task == null)
        {
            return;
        }

        if (resultCode == Result.Canceled)
        {
            task.TaskCompletionSource.TrySetCanceled();
        }
        else
        {
            try
            {
                // The callback is awaited before the task completes, so anyone awaiting StartAsync
                // sees the callback's effects.
                await task.OnResult(data);
                task.TaskCompletionSource.TrySetResult(data);
            }
            catch (Exception exception)
            {
                task.TaskCompletionSource.TrySetException(exception);
            }
        }
    }

    public Task<Intent?> StartAsync(Activity activity, Intent? intent, Func<Intent?, Task> onResult)
    {
        var intermediateTask = new IntermediateTask(onResult);
        _pendingTasks[intermediateTask.RequestCode] = intermediateTask;

        activity.StartActivityForResult(intent, intermediateTask.RequestCode);

        return intermediateTask.TaskCompletionSource.Task;
    }

    private IntermediateTask? GetIntermediateTask(int requestCode, bool remove = false)
    {
        if (remove)
        {
            _pendingTasks.TryRemove(requestCode, out var intermediateTask);
            return intermediateTask;
        }

        _pendingTasks.TryGetValue(requestCode, out var task);
        return task;
    }
}
