/*
 * Describes a failed license-server call with a status code, the optional raw response text and an
 * optional HTTP status. The exception's message is not passed in by the caller; it is derived from
 * the status code through ConvertToMessage while the base constructor runs.
 */
using System;
using System.Net;

namespace SELVEREN.Common.Licensing
{
	public class LicenseServiceException : Exception
	{
		public enum StatusCodes
		{
			Unknown,
			NotActivated,
			Expired,
			DeviceDeauthorized,
			HttpError,
			InvalidResponse,
			NetworkError,
			ActivationsExceeded
		}

		public LicenseServiceException(StatusCodes statusCode, string resultContent = null, HttpStatusCode? httpStatusCode = null, Exception innerException = null) :
				base(ConvertToMessage(statusCode), innerException)
		{
			ResultContent = resultContent;
			StatusCode = statusCode;
			HttpStatusCode = httpStatusCode;
		}

		/// <summary>
		/// This is protected, so only derived types can read the raw response text.
		/// </summary>
		protected string ResultContent { get; }

		public StatusCodes StatusCode { get; }

		public HttpStatusCode? HttpStatusCode { get; }

		/// <summary>
		/// Each declared status code maps to fixed text; any other value, such as an integer cast
		/// to StatusCodes, throws ArgumentOutOfRangeException while the exception is being
		/// constructed.
		/// </summary>
		private static string ConvertToMessage(StatusCodes statusCode)
		{
			switch (statusCode)
			{
				case StatusCodes.Unknown:
					return "An unknown error occurred";
				case StatusCodes.NotActivated:
					return "The license is not activated";
				case StatusCodes.Expired:
					return "The license has expired";
				case StatusCodes.DeviceDeauthorized:
					return "The device has been deauthorized";
				case StatusCodes.HttpError:
					return "An HTTP error occurred";
				case StatusCodes.InvalidResponse:
					return "Invalid response from server";
				case StatusCodes.NetworkError:
					return "The license service was unreachable";
				case StatusCodes.ActivationsExceeded:
					return "Too many activations for this software key";
				default:
					throw new ArgumentOutOfRangeException(nameof(statusCode), statusCode, null);
			}
		}
	}
}
