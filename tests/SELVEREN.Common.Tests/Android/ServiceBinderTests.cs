/*
 * Checks ServiceBinder through a minimal bound service. BindServiceBinder binds the service and
 * returns its binder, with the context and service filled in and OnBound already run. StartUnbind
 * later runs OnUnbound and leaves IsBound false.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using SELVEREN.Common.Android.Services;
using Xunit;

namespace SELVEREN.Common.Tests.Android
{
    public class ServiceBinderTests
    {
        /// <summary>
        /// Service whose OnBind returns a MeterBinder wrapping this instance, so binding yields the
        /// typed binder under test.
        /// </summary>
        private sealed class MeterService : Service
        {
            public override Binder OnBind(Intent intent) => new MeterBinder(this);
        }

        private sealed class MeterBinder : ServiceBinder<MeterService>
        {
            public MeterBinder(MeterService service) : base(service)
            {
            }

            public bool BoundRan { get; private set; }

            public TaskCompletionSource Unbound { get; } = new();

            protected override Task OnBound()
            {
                // Captures IsBound inside the hook, which shows the binder already counts as bound
                // when OnBound runs.
                BoundRan = IsBound;
                return Task.CompletedTask;
            }

            protected override Task OnUnbound()
            {
                Unbound.SetResult();
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task BindingFillsTheBinderAndStartUnbindUnbinds()
        {
            var binder = (MeterBinder)await Application.Context.BindServiceBinder(new Intent(Application.Context, typeof(MeterService)));
            Assert.True(binder.BoundRan);
            Assert.Same(Application.Context, binder.Context);
            Assert.Same(binder.Service, binder.TypedService);

            // The test waits on the Unbound signal set by OnUnbound, for up to 5 s, rather than on
            // StartUnbind itself.
            binder.StartUnbind();
            await binder.Unbound.Task.WaitAsync(System.TimeSpan.FromSeconds(5));
            Assert.False(binder.IsBound);
        }
    }
}
