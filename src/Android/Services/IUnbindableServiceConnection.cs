/*
 * Declares a single operation, StartUnbind, for service connections.
 */
using Android.Content;
using Android.OS;

namespace SELVEREN.Common.Android.Services
{
	interface IUnbindableServiceConnection
	{
		void StartUnbind();
    }
}
