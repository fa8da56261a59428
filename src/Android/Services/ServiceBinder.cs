/*
 * A Binder that holds the Service it was created for, with a generic subclass that also exposes
 * the service as its concrete type. OnBound and OnUnbound are overridable hooks that complete at
 * once by default.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace SELVEREN.Common.Android.Services
{
    public class ServiceBinder : Binder
    {
        internal IServiceConnection ServiceConnection;

        public ServiceBinder(Service service) => Service = service;

        /// <summary>
        /// Does nothing unless ServiceConnection is set and implements
        /// IUnbindableServiceConnection.
        /// </summary>
        public void StartUnbind() => (ServiceConnection as IUnbindableServiceConnection)?.StartUnbind();

        public bool IsBound { get; internal set; }
        public Context Context { get; internal set; }

        protected internal virtual Task OnBound() => Task.CompletedTask;
        protected internal virtual Task OnUnbound() => Task.CompletedTask;

        public Service Service { get; }
    }

    public class ServiceBinder<T> : ServiceBinder where T : Service
    {
        public ServiceBinder(T service) : base(service) => TypedService = service;

        public T TypedService { get; }
    }
}
