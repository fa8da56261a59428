/*
 * Checks how AsyncActivityResultAdapter turns an activity request into an awaitable task.
 * StartAsync starts the intent on the activity and returns a task that HandleResult later
 * completes. The onResult callback runs before the task completes. A Canceled result cancels the
 * task, and a throwing callback faults it. A request code the adapter did not issue is ignored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using SELVEREN.Common.Android;
using Xunit;

namespace SELVEREN.Common.Tests.Android
{
    public class AsyncActivityResultAdapterTests
    {
        [Fact]
        public async Task StartAsyncCompletesWithTheResultAfterOnResultRan()
        {
            var adapter = new AsyncActivityResultAdapter();
            var activity = new Activity();
            var request = new Intent("pick");
            Intent seen = null;

            // StartAsync records the request on the activity together with a request code. The
            // test reads that code back so HandleResult can be given the matching one.
            var task = adapter.StartAsync(activity, request, data => { seen = data; return Task.CompletedTask; });
            Assert.Same(request, activity.Requests.Single().Intent);

            var result = new Intent("picked");
            // The result passes through onResult before the task completes, so seen is already set
            // when the task is awaited.
            await adapter.HandleResult(activity.Requests.Single().RequestCode, Result.Ok, result);
            Assert.Same(result, seen);
            Assert.Same(result, await task);
        }

        [Fact]
        public async Task CanceledCancelsOnResultThrowingFaultsAndUnknownCodesAreIgnored()
        {
            // One adapter per request, as request codes are random.
            var adapters = new[] { new AsyncActivityResultAdapter(), new AsyncActivityResultAdapter() };
            var activity = new Activity();
            var canceled = adapters[0].StartAsync(activity, new Intent("a"), _ => throw new InvalidOperationException("onResult ran"));
            var faulted = adapters[1].StartAsync(activity, new Intent("b"), _ => throw new FormatException());

            // Code 0 is expected not to match the code adapters[0] issued. If it did match,
            // onResult would throw here and the task would fault instead of being cancelled.
            await adapters[0].HandleResult(0, Result.Ok, null);
            await adapters[0].HandleResult(activity.Requests[0].RequestCode, Result.Canceled, null);
            await adapters[1].HandleResult(activity.Requests[1].RequestCode, Result.Ok, null);

            // On Canceled, onResult is never run. Otherwise its InvalidOperationException would
            // fault the task rather than cancel it.
            await Assert.ThrowsAsync<TaskCanceledException>(() => canceled);
            await Assert.ThrowsAsync<FormatException>(() => faulted);
        }
    }
}
