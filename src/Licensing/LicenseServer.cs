/*
 * A client for a remote licensing service, reached through an injected IHttpServer. Activation,
 * license-check, plugin and software-version requests each build a form body. The body goes to the
 * activation URL or the check URL, and the raw result is wrapped in a response object.
 * PostToServer sends the body as UTF-8 and tries up to RetryCount times (default 3), passing
 * Timeout (default 5000) to each PostData call. It turns any XML error code in the reply into a
 * LicenseCloudRequestStatus through FindErrorInResponse. Split registration numbers are cut into
 * four 4-character groups, so they need at least 16 characters, or Substring throws.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Linq;

using SELVEREN.Common.Web;


namespace SELVEREN.Common.Licensing
{
	using SELVEREN.Common.Updates;


	public class LicenseServer : ILicenseCloud
	{
		/// <summary>
		/// Every activation variant, including the plugin request, posts to ActivateUrl. Only
		/// license checks and software-version checks post to CheckUrl.
		/// </summary>
		public static readonly Uri ActivateUrl = new Uri("https://licensing.example/unlocksoftware/register");
		public static readonly Uri CheckUrl = new Uri("https://licensing.example/unlocksoftware/update");
		/// <summary>
		/// SoftwareVersionResponse passes these credentials to each FTP-based update it creates
		/// from a server reply.
		/// </summary>
		public static readonly NetworkCredential FtpCredentials = new NetworkCredential("FTP_USER_PLACEHOLDER", "FTP_PASSWORD_PLACEHOLDER");


		private readonly IHttpServer _httpServer;


		public LicenseServer(IHttpServer httpServer)
		{
			if (httpServer == null)
			{
				throw new ArgumentNullException("httpServer");
			}

			_httpServer = httpServer;
			// Defaults: three attempts per request, and a timeout value of 5000 handed to
			// IHttpServer.PostData on each attempt.
			RetryCount = 3;
			Timeout = 5000;
		}


		#region ILicenseCloud Implementation
		#region Properties
		public int RetryCount
		{
			get;
			set;
		}

		public int Timeout
		{
			get;
			set;
		}


		#endregion
		#region Public Methods
		public LicenseResponse ActivateLicense(License license, string registrationNumber, Version version)
		{
			var result = PostLicenseActivationToServer(license, registrationNumber, version);
			// The response pairs the license's own serial number with the registration number
			// passed in, the same values that were posted.
			return new LicenseResponse(result, license.SerialNumber, registrationNumber);
		}


		public LicenseResponse ActivateLicense(License license, string registrationNumber, string serialNumber)
		{
			var result = PostLicenseActivationToServer(license, registrationNumber, serialNumber);
			// The request posts serialNumber and registrationNumber as the main values, with the
			// license's serial and registration in the plug fields. The response, however, reports
			// the license's serial and registration.
			return new LicenseResponse(result, license.SerialNumber, license.RegistrationNumber);
		}


		public LicenseResponse GetLicenseInfoFromServer(string serialNumber, string registrationNumber)
		{
			// License checks always go out as Production, so the devmode flag is never added here.
			var result = PostLicenseCheckToServer(serialNumber, registrationNumber, LicenseSource.Production);
			return new LicenseResponse(result, serialNumber, registrationNumber);
		}


		public SoftwareVersionResponse GetSoftwareVersionInfoFromServer(string serialNumber, string registrationNumber, LicenseSource licenseSource)
		{
			var result = PostLicenseCheckToServer(serialNumber, registrationNumber, licenseSource);
			// The caller's licenseSource is passed through, and LicenseSource.Development adds
			// devmode=1 to the check.
			return new SoftwareVersionResponse(result, serialNumber, registrationNumber);
		}


        public LicenseResponse GetPluginLicenseInfoFromServer(string serialNumber, string registrationNumber, string pluginSerial, string pluginRegistrationNumber)
        {
            // This plugin lookup posts to the activation URL, not the check URL, and reports the
            // main serial and registration in its response.
            var result = PostPluginLicenseActivationToServer(serialNumber, registrationNumber, pluginSerial, pluginRegistrationNumber);
            return new LicenseResponse(result, serialNumber, registrationNumber);
        }


		/// <summary>
		/// Finds the error in the response from the server.
		/// </summary>
		/// <param name="serverResponse">The server response.</param>
		/// <returns>
		/// Returns <see cref="LicenseCloudRequestStatus.NoError"/> if no error; otherwise returns
		/// the error based on the error code in the response
		/// </returns>
		public static LicenseCloudRequestStatus? FindErrorInResponse(string serverResponse)
		{
			// The reader moves to the first error element anywhere in the reply, then to the first
			// errorcode element inside it. Malformed XML, or an errorcode that is not an integer,
			// throws from XmlReader instead of returning. Every path that returns gives a non-null
			// value.
			using (var reader = XmlReader.Create(new StringReader(serverResponse)))
			{

				// did we reach the end of the stream?
				if (reader.EOF)
				{
					// yes there's no error actually
					return LicenseCloudRequestStatus.NoError;
				}

                // advance to the error element
                if (!reader.ReadToFollowing("error"))
				{
					// there isn't an error element
					return LicenseCloudRequestStatus.NoError;
				}

                // advance to the errorcode element
                if (!reader.ReadToDescendant("errorcode"))
                {
                    // no error code so done
                    return LicenseCloudRequestStatus.NoError;
                }


                // read the error code
                var errorCode = reader.ReadElementContentAsInt();
				// Several server codes share one status. For example, 2 and 28 both give
				// SerialNumberToBig. Any code not listed, such as 5, falls to the default and
				// gives the generic Error.
				switch (errorCode)
				{
					case 1:
                        return LicenseCloudRequestStatus.SerialNumberIsBlank;
					case 2:
					case 28:
						return LicenseCloudRequestStatus.SerialNumberToBig;
					case 3:
					case 32:
						return LicenseCloudRequestStatus.SerialNumberInvalid;
					case 4:
						return LicenseCloudRequestStatus.SerialNumberNotRegistered;
					case 6:
						return LicenseCloudRequestStatus.SerialNumberNotActivatedForThisDevice;
					case 7:
					case 8:
					case 9:
					case 10:
					case 11:
					case 12:
					case 13:
					case 14:
					case 15:
					case 33:
						// Codes 7 through 15 and code 33 all mean that registration details were
						// missing.
						return LicenseCloudRequestStatus.MissingRegistrationInfo;
					default:
						return LicenseCloudRequestStatus.Error;
				}
			}
		}
		#endregion
		#region Private Methods
		private LicenseCloudRequestResult PostLicenseActivationToServer(License license, string registationNumber, Version version)
		{
			// The registration number is split into four fixed 4-character groups. For example,
			// "ABCD1234EFGH5678" gives "ABCD", "1234", "EFGH" and "5678". Input shorter than 16
			// characters throws ArgumentOutOfRangeException.
			var regNum1 = registationNumber.Substring(0, 4);
			var regNum2 = registationNumber.Substring(4, 4);
			var regNum3 = registationNumber.Substring(8, 4);
			var regNum4 = registationNumber.Substring(12, 4);

            var postData = new StringBuilder();
            postData.AppendFormat("fname={0}", license.FirstName);
            postData.AppendFormat("&lname={0}", license.LastName);
            postData.AppendFormat("&company={0}", license.Company);
            postData.AppendFormat("&address={0}", license.Address);
            postData.AppendFormat("&city={0}", license.City);
            postData.AppendFormat("&state={0}", license.State);
            postData.AppendFormat("&zip={0}", license.ZipCode);
            postData.AppendFormat("&country={0}", license.Country);
            postData.AppendFormat("&email={0}", license.EmailAddress);
            // The same e-mail address is sent a second time as the confirmation field.
            postData.AppendFormat("&email_conf={0}",license.EmailAddress);
            postData.AppendFormat("&serial={0}", license.SerialNumber );
            postData.AppendFormat("&regNum1={0}", regNum1);
            postData.AppendFormat("&regNum2={0}", regNum2);
            postData.AppendFormat("&regNum3={0}", regNum3);
            postData.AppendFormat("&regNum4={0}", regNum4);
            // The Version is written with its ToString form, for example 2.1.0.
            postData.AppendFormat("&version={0}", version);

			return PostToServer(ActivateUrl, postData.ToString());
		}


		/// <summary>
		/// This overload registers the given serial and registration as the main license and sends
		/// the license object's own serial and registration as the plug fields.
		/// </summary>
		private LicenseCloudRequestResult PostLicenseActivationToServer(License license, string registrationNumber, string serialNumber)
		{
			var regNum1 = registrationNumber.Substring(0, 4);
			var regNum2 = registrationNumber.Substring(4, 4);
			var regNum3 = registrationNumber.Substring(8, 4);
			var regNum4 = registrationNumber.Substring(12, 4);

            var masterRegNum1 = license.RegistrationNumber.Substring(0, 4);
            var masterRegNum2 = license.RegistrationNumber.Substring(4, 4);
            var masterRegNum3 = license.RegistrationNumber.Substring(8, 4);
            var masterRegNum4 = license.RegistrationNumber.Substring(12, 4);

            var postData = new StringBuilder();
            postData.AppendFormat("fname={0}", license.FirstName);
            postData.AppendFormat("&lname={0}", license.LastName);
            postData.AppendFormat("&company={0}", license.Company);
            postData.AppendFormat("&address={0}", license.Address);
            postData.AppendFormat("&city={0}", license.City);
            postData.AppendFormat("&state={0}", license.State);
            postData.AppendFormat("&zip={0}", license.ZipCode);
            postData.AppendFormat("&country={0}", license.Country);
            postData.AppendFormat("&email={0}", license.EmailAddress);
            postData.AppendFormat("&email_conf={0}", license.EmailAddress);
            postData.AppendFormat("&serial={0}", serialNumber);
            postData.AppendFormat("&regNum1={0}", regNum1);
            postData.AppendFormat("&regNum2={0}", regNum2);
            postData.AppendFormat("&regNum3={0}", regNum3);
            postData.AppendFormat("&regNum4={0}", regNum4);
            postData.AppendFormat("&plugSerial={0}", license.SerialNumber);
            postData.AppendFormat("&plugRegNum1={0}", masterRegNum1);
            postData.AppendFormat("&plugRegNum2={0}", masterRegNum2);
            postData.AppendFormat("&plugRegNum3={0}", masterRegNum3);
            postData.AppendFormat("&plugRegNum4={0}", masterRegNum4);

			return PostToServer(ActivateUrl, postData.ToString());
		}

        /// <summary>
        /// The plugin request carries no personal details, only the two serials and the two
        /// registration numbers, each split into four groups.
        /// </summary>
        private LicenseCloudRequestResult PostPluginLicenseActivationToServer(string serial, string registration, string pluginSerial, string pluginRegistration)
        {
            var regNum1 = registration.Substring(0, 4);
            var regNum2 = registration.Substring(4, 4);
            var regNum3 = registration.Substring(8, 4);
            var regNum4 = registration.Substring(12, 4);

            var masterRegNum1 = pluginRegistration.Substring(0, 4);
            var masterRegNum2 = pluginRegistration.Substring(4, 4);
            var masterRegNum3 = pluginRegistration.Substring(8, 4);
            var masterRegNum4 = pluginRegistration.Substring(12, 4);

            var postData = new StringBuilder();
            postData.AppendFormat("serial={0}", serial);
            postData.AppendFormat("&regNum1={0}", regNum1);
            postData.AppendFormat("&regNum2={0}", regNum2);
            postData.AppendFormat("&regNum3={0}", regNum3);
            postData.AppendFormat("&regNum4={0}", regNum4);
            postData.AppendFormat("&plugSerial={0}", pluginSerial);
            postData.AppendFormat("&plugRegNum1={0}", masterRegNum1);
            postData.AppendFormat("&plugRegNum2={0}", masterRegNum2);
            postData.AppendFormat("&plugRegNum3={0}", masterRegNum3);
            postData.AppendFormat("&plugRegNum4={0}", masterRegNum4);

            return PostToServer(ActivateUrl, postData.ToString());
        }

		private LicenseCloudRequestResult PostLicenseCheckToServer(string serialNumber, string registrationNumber, LicenseSource licenseSource)
		{
			// Unlike activation, the check sends the registration number whole, in a single regNum
			// field.
			var postData = "serial=" + serialNumber + "&regNum=" + registrationNumber;
			if (licenseSource == LicenseSource.Development)
			{
				postData += "&devmode=1";
			}

			return PostToServer(CheckUrl, postData);
		}


        private LicenseCloudRequestResult PostToServer(Uri url, string postData)
        {
            var dataBytes = Encoding.UTF8.GetBytes(postData);

            string response;
            // With RetryCount at zero or below, the loop never runs and the method falls through
            // to the Error result at the end.
            for (var tries = 1; tries <= RetryCount; tries++)
            {
                try
                {
                    response = _httpServer.PostData(url, dataBytes, Timeout, "application/x-www-form-urlencoded");
                    // A null or empty reply counts as success, with no error parsing.
                    if (string.IsNullOrEmpty(response))
                    {
                        return new LicenseCloudRequestResult(LicenseCloudRequestStatus.NoError, response);
                    }

                    var error = FindErrorInResponse(response);
                    // An exception from FindErrorInResponse, such as one from malformed XML, is
                    // thrown inside this try block. It is caught by the general handler below and
                    // retried like a network failure.
                    return error.HasValue ? new LicenseCloudRequestResult(error.Value, response) : new LicenseCloudRequestResult(LicenseCloudRequestStatus.NoError, response);
                }
                catch (Exception e) when (e is TimeoutException || e is WebException { Status: WebExceptionStatus.Timeout })
                {
                    // Timeouts, meaning a TimeoutException or a WebException with Timeout status,
                    // are retried silently. Only the final attempt reports TimedOut.
                    if (tries == RetryCount)
                    {
                        response = string.Empty;
                        return new LicenseCloudRequestResult(LicenseCloudRequestStatus.TimedOut, response);
                    }
                }
                catch (Exception e)
                {
                    // Other failures are also retried. The final one reports Error together with
                    // the exception that caused it.
                    if (tries == RetryCount)
                    {
                        response = string.Empty;
                        return new LicenseCloudRequestResult(LicenseCloudRequestStatus.Error, response, e);
                    }
                }
            }

            // Reached only when the loop never ran, because each pass through the loop either
            // returns or continues to the next attempt.
            response = string.Empty;
            return new LicenseCloudRequestResult(LicenseCloudRequestStatus.Error, response);
        }
		#endregion
		#endregion
	}
}
