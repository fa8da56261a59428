using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace SELVEREN.Common.Android.Services
{
    /// <summary>
    /// Fills a connected ServiceBinder's ServiceConnection, Context and IsBound and runs OnBound;
    /// StartUnbind unbinds from the Context and runs OnUnbound.
    /// </summary>
    internal sealed class ServiceBinderConnection : IServiceConnection, IUnbindableServiceConnection
    {
        private readonly TaskCompletionSource<ServiceBinder> _bound = new();
        private readonly Context _context;
        private ServiceBinder _binder;

        public ServiceBinderConnection(Context context) => _context = context;

        public Task<ServiceBinder> Bound => _bound.Task;

        public void OnServiceConnected(Binder service) => _ = Connected((ServiceBinder)service);

        public void StartUnbind() => _ = Unbind();

        private async Task Connected(ServiceBinder binder)
        {
            try
            {
                _binder = binder;
                binder.ServiceConnection = this;
                binder.Context = _context;
                binder.IsBound = true;
                await binder.OnBound().ConfigureAwait(false);
                _bound.TrySetResult(binder);
            }
            catch (Exception exception)
            {
                _bound.TrySetException(exception);
            }
        }

        private async Task Unbind()
        {
            _context.UnbindService(this);
            _binder.IsBound = false;
            await _binder.OnUnbound().ConfigureAwait(false);
        }
    }

    public static class ServiceBinding
    {
        /// <summary>
        /// Binds the context to the service the intent names; completes with its ServiceBinder once
        /// OnBound ran.
        /// </summary>
        public static Task<ServiceBinder> BindServiceBinder(this Context context, Intent service)
        {
            var connection = new ServiceBinderConnection(context);
            context.BindService(service, connection);
            return connection.Bound;
        }
    }
}
