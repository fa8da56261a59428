using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using SELVEREN.Common.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SELVEREN.Common.Licensing
{
	/// <summary>
	/// Client for the license server: every call posts form-encoded fields and deserializes the
	/// JSON reply into the same type that was sent.
	/// </summary>
	public class LicenseService : ILicenseService
	{
		/// <summary>
		/// Form field names used when validate and deactivate post only the key and registration
		/// number.
		/// </summary>
		public const string SoftwareKey = "softwarekey";
		public const string RegistrationNumberKey = "regnum";

		public LicenseService(string licenseUrl, ILogger logger)
		{
			Logger = logger;
			LicenseServerUrl = licenseUrl;
		}

		public ILogger Logger { get; }

		/// <summary>
		/// Base URL to license server (ex: https://example.com)
		/// </summary>
		public string LicenseServerUrl { get; set; }

		protected virtual string ValidateEndpoint => "/validate";
		protected virtual string ActivateEndpoint => "/activate";
		protected virtual string RegisterEndpoint => "/register";
		protected virtual string DeactivateEndpoint => "/deactivate";

		/// <summary>
		/// Activates the given license with the specified software key and registration number. 
		/// </summary>
		/// <param name="data"></param>
		/// <param name="deactivateRegNum">Previously activate registration number that should be deactivated. Maximum of one deactivation per activation required.</param>
		public async Task<T> Activate<T>(T data, string deactivateRegNum = null) where T : ILicense
		{
			// remove the device being replaced, if present
			if (deactivateRegNum != null)
			{
				// Keeps every named device except the one registered as deactivateRegNum; a device
				// without a name is dropped here.
				data.Devices = data.Devices?.Where(d => d.DeviceName != null)
					.Where(d => d.RegistrationNumber != deactivateRegNum).ToList();
			}

			// The whole license, devices included, is flattened into form fields by
			// GetPostVariables.
			var result = await SendLicenseServerRequest<T>(data, ActivateEndpoint);
			return result;
		}

		/// <summary>
		/// Checks whether the given license is active and valid. 
		/// </summary>
		/// <param name="data"></param>
		public async Task<T> Validate<T>(T data) where T : ILicense
		{
			// Validate sends only these two fields, not the whole license.
			var args = new Dictionary<string, string>
			{
				{SoftwareKey, data.SoftwareKey},
				{RegistrationNumberKey, data.RegistrationNumber}
			};
			var result = await SendLicenseServerRequest<T>(data, ValidateEndpoint, args);

			// license service reports no activations when there is no active license
			if (result.ActivationCount == 0 && result.UnlockCode == null)
			{
				Logger.Warn($"License {data.SoftwareKey} is not activated for {data.RegistrationNumber}");
				result.Errors ??= new Dictionary<string, string>();
				result.Errors.Add("not_activated", "License requires activation");
				// add back in values that were reset
				result.UnlockCode = data.UnlockCode;
				result.RegistrationNumber = data.RegistrationNumber;
				result.SoftwareKey = data.SoftwareKey;
			}

			return result;
		}

		/// <summary>
		/// Deactivates the given license. 
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public async Task<T> Deactivate<T>(T data) where T : ILicense
		{
			var args = new Dictionary<string, string>
			{
				{SoftwareKey, data.SoftwareKey},
				{RegistrationNumberKey, data.RegistrationNumber}
			};
			var result = await SendLicenseServerRequest<T>(data, DeactivateEndpoint, args);
			return result;
		}

		/// <summary>
		/// Register the information given
		/// </summary>
		/// <param name="data"></param>
		public Task<T> Register<T>(T data) where T : RegistrationData
		{
			return SendLicenseServerRequest<T>(data, RegisterEndpoint);
		}

		/// <summary>
		/// Posts every serializable field of the request, as produced by GetPostVariables.
		/// </summary>
		protected async Task<T> SendLicenseServerRequest<T>(T data, string endpoint) where T : ILicenseServerRequest
		{
			var args = GetPostVariables(data);
			var result = await SendLicenseServerRequest(data, endpoint, args);
			return result;
		}

		/// <summary>
		/// The reply replaces data, so the caller gets a fresh object; on a handled failure the
		/// sent object comes back with only Errors set.
		/// </summary>
		private async Task<T> SendLicenseServerRequest<T>(T data, string endpoint,
				IEnumerable<KeyValuePair<string, string>> postVariables) where T : ILicenseServerRequest
		{
			try
			{
				data = await SendPostRequest<T>(postVariables, endpoint);
				if (data.Errors?.Count > 0)
				{
					foreach (var pair in data.Errors)
					{
						Logger.Warn(endpoint + " error: " + pair.Key + " " + pair.Value);
					}
				}
			}
			catch (LicenseServiceException ex)
			{
				Logger.Warn($"License service {endpoint} error {ex.StatusCode} HTTP: {ex.HttpStatusCode}", ex);
				// Every handled failure also adds "device_offline", so callers can test one key
				// for any unreachable or failing server.
				data.Errors = new Dictionary<string, string>
				{
					{"service_error", ex.Message},
					{"device_offline", ex.Message}
				};
			}
			catch (HttpRequestException httpEx)
			{
				Logger.Warn($"Failed to {endpoint} license due to HTTP request error", httpEx);
				data.Errors = new Dictionary<string, string>
				{
					{"network_error", httpEx.Message},
					{"device_offline", httpEx.Message}
				};

			}
			catch (TaskCanceledException tEx)
			{
				// timeout
				Logger.Warn("Timeout attempting to validate license", tEx);
				data.Errors = new Dictionary<string, string>
				{
					{"network_error", tEx.Message},
					{"device_offline", tEx.Message}
				};
			}
			catch (Exception ex)
			{
				// Failures not wrapped in HttpRequestException are matched by message or type
				// name; anything else is rethrown unchanged.
				if (ex.Message.Contains("hostname") || ex.Message.Contains("resolve host") ||
				    ex.GetType().Name.Contains("UnknownHost"))
				{
					Logger.Warn($"Assuming error {ex.GetType().Name} is network related", ex);
					// network error
					data.Errors = new Dictionary<string, string>
					{
						{"network_error", ex.Message},
						{"device_offline", ex.Message}
					};
				}
				else
				{
					Logger.Error("Unknown error occurred during license validation");
					throw;
				}
			}

			return data;
		}





		/// <summary>
		/// Round-trips through JSON to reuse the JsonProperty names as form field names; a nested
		/// object or list is posted as its JSON text.
		/// </summary>
		protected virtual IEnumerable<KeyValuePair<string, string>> GetPostVariables<T>(T data)
		{
			var postStr = JsonConvert.SerializeObject(data);
			return JsonConvert.DeserializeObject<Dictionary<string, JToken>>(postStr, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })
				.Select(pair => new KeyValuePair<string, string>(pair.Key, pair.Value.Type is JTokenType.String or JTokenType.Null ? (string)pair.Value : pair.Value.ToString(Formatting.None)));
		}

		private async Task<T> SendPostRequest<T>(IEnumerable<KeyValuePair<string, string>> postVariables, string endpoint)
		{
			// Checked before any request so a missing URL fails with a clear message instead of a
			// Uri error.
			if (string.IsNullOrWhiteSpace(LicenseServerUrl))
			{
				throw new ArgumentNullException("LicenseServerUrl", "License server URL must be set");
			}
			Logger.Debug($"Posting license server {endpoint} request");
			using (var client = new HttpClient())
			{
				client.BaseAddress = new Uri(LicenseServerUrl);
				// Eight seconds per request; expiry surfaces as TaskCanceledException in the
				// caller.
				client.Timeout = TimeSpan.FromSeconds(8);
				var thePostContent = new FormUrlEncodedContent(postVariables);

				// HTTP connection exceptions will be thrown from this method
				var result = await client.PostAsync(endpoint, thePostContent);
				// A non-success status throws HttpRequestException, handled as a network error by
				// the caller.
				result.EnsureSuccessStatusCode();

				var resultContent = await result.Content.ReadAsStringAsync();

				try
				{
					Logger.Debug($"License {endpoint} resonse:\n" + resultContent);

					// attempt to strip out anything before root element of a failed web request
					if (resultContent.Contains("</div>"))
					{
						// HTML error response
						resultContent = resultContent.Substring(resultContent.LastIndexOf("</div>", StringComparison.Ordinal))
								.Replace("</div>", String.Empty);
					}
					return JsonConvert.DeserializeObject<T>(resultContent) ?? throw new LicenseServiceException(LicenseServiceException.StatusCodes.InvalidResponse, resultContent);
				}
				catch (Exception ex)
				{
					Logger.Warn($"Failed to parse response:\n{resultContent}");
					Logger.Error("Failed to parse license server response", ex);
					// Any parse failure becomes InvalidResponse, which the caller reports as a
					// service error.
					throw new LicenseServiceException(LicenseServiceException.StatusCodes.InvalidResponse, resultContent);
				}
			}
		}
	}
}
