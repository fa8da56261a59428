/*
 * Defines permission levels for location and Bluetooth and a service that requests each one
 * asynchronously.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SELVEREN.Common
{
	public enum GeoLocatorPermission
	{
		Denied,
		InUse,
		Always
	}

	public enum BluetoothPermission
	{
		NotAvailable,
		Denied,
		Allowed
	}

	public interface IPermissionsService
	{
		/// <summary>
		/// requiredPermission defaults to InUse but is nullable, so null can be passed; the token
		/// is a nullable CancellationToken that defaults to null.
		/// </summary>
		Task<GeoLocatorPermission> RequestLocationPermission(GeoLocatorPermission? requiredPermission = GeoLocatorPermission.InUse, CancellationToken? cancellationToken = null);
		Task<BluetoothPermission> RequestBluetoothPermission(CancellationToken? cancellationToken = null);
	}
}
