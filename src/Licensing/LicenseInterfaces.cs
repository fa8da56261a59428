/*
 * Describes the licensing model: a license record mapped to JSON field names, a manager that
 * activates, validates, deactivates and registers, a generic service with matching calls, and a
 * provider that reads, saves and deletes a locally stored license. ILicense extends
 * ILicenseServerRequest, so every license also carries an error map under "error". The manager's
 * server operations return the license type it is built for, and LicenseErrors collects fixed
 * error code strings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SELVEREN.Common.Licensing
{
	public interface ILicense : ILicenseServerRequest
	{
		/// <summary>
		/// With NullValueHandling.Ignore, a null value is left out of the JSON written; every
		/// mapped property in this file uses the same setting.
		/// </summary>
		[JsonProperty("softwarekey", NullValueHandling = NullValueHandling.Ignore)]
		string SoftwareKey { get; set; }

		[JsonProperty("expirationdate", NullValueHandling = NullValueHandling.Ignore)]
		DateTime? ExpirationDate { get; set; }

		[JsonProperty("unlockcode", NullValueHandling = NullValueHandling.Ignore)]
		string UnlockCode { get; set; }

		[JsonProperty("regnum", NullValueHandling = NullValueHandling.Ignore)]
		string RegistrationNumber { get; set; }

		[JsonProperty("registered", NullValueHandling = NullValueHandling.Ignore)]
		bool Registered { get; set; }

		/// <summary>
		/// Mapped to the JSON field "activated"; being nullable, a missing count stays null instead
		/// of becoming zero.
		/// </summary>
		[JsonProperty("activated", NullValueHandling = NullValueHandling.Ignore)]
		int? ActivationCount { get; set; }

		[JsonProperty("attributes", NullValueHandling = NullValueHandling.Ignore)]
		Dictionary<string, LicenseAttribute> Attributes { get; set; }

		[JsonProperty("machines", NullValueHandling = NullValueHandling.Ignore)]
		List<LicenseDevice> Devices { get; set; }
	}

	/// <summary>
	/// T is fixed to one ILicense type, so License, the Task results and LocalLicenseProvider all
	/// share it.
	/// </summary>
	public interface ILicenseManager<T> where T : ILicense
	{
		T License { get; }
		bool IsValid { get; }
		bool IsRegistered { get; }
		bool IsLoaded { get; }
		string RegistrationNumber { get; }
		bool IsOfflineActivation { get; }

		Dictionary<string, string> Errors { get; }

		LicenseAttribute[] GetAttributes();

		bool HasAttribute(string attribute);

		LicenseAttribute GetAttribute(string attributeName);

		/// <summary>
		/// The optional deactivateRegNum defaults to null and matches the parameter that
		/// ILicenseService.Activate takes.
		/// </summary>
		Task<T> Activate(string softwareKey, string deactivateRegNum = null);

		void ActivateOffline(string softwareKey, string unlockCode);

		/// <summary>
		/// softwareKey is optional here, unlike in Activate and ActivateOffline.
		/// </summary>
		Task<T> Deactivate(string softwareKey = null);

		Task<T> Validate();

		/// <summary>
		/// Generic over RegistrationData subtypes, and it returns the same type it was given.
		/// </summary>
		Task<TIn> Register<TIn>(TIn registrationData) where TIn : RegistrationData;

		event EventHandler LicenseLoaded;

		bool IsExpired { get; }

		ILocalLicenseProvider<T> LocalLicenseProvider { get; }
	}

	public interface ILicenseService
	{
		Task<T> Activate<T>(T data, string deactivateRegNum = null) where T : ILicense;

		Task<T> Validate<T>(T data) where T : ILicense;

		Task<T> Deactivate<T>(T data) where T : ILicense;

		Task<T> Register<T>(T data) where T : RegistrationData;
	}

	public interface ILicenseServerRequest
	{
		/// <summary>
		/// Inherited by ILicense, so a license object and a server reply share one error field.
		/// </summary>
		[JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
		Dictionary<string, string> Errors { get; set; }
	}

	/// <summary>
	/// Reads, saves and deletes a locally stored license of type T.
	/// </summary>
	public interface ILocalLicenseProvider<T> where T : ILicense
	{
		T GetStoredLicense();

		void SaveLicense(T license);

		void DeleteStoredLicense();
	}

	/// <summary>
	/// Each constant is a lowercase snake_case error code string.
	/// </summary>
	public static class LicenseErrors
	{
		public const string Unknown = "unknown_error";
		public const string Expired = "license_expired";
		public const string UnlockCodeInvalid = "unlockcode_invalid";
		public const string SoftwareKeyRequired = "softwarekey_required";
		public const string SoftwareKeyInvalid = "softwarekey_valid_key";
		public const string ServiceError = "service_error";
        public const string DeviceOffline = "device_offline";
		public const string NetworkError = "network_error";
		public const string Deauthorized = "device_deauthorized";
		public const string ActivationCountExceeded = "softwarekey_activation_count";
		public const string ActivationRequired = "not_activated";
	}
}
