/*
 * Holds a registration request and its response, with each property mapped to a lower-case JSON
 * name. Null string properties are left out when serialized. The same type is also read back from
 * the server's JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SELVEREN.Common.Licensing
{
	public class RegistrationData : ILicenseServerRequest
	{
		[JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
		public string Address { get; set; }

		[JsonProperty("city", NullValueHandling = NullValueHandling.Ignore)]
		public string City { get; set; }

		[JsonProperty("company", NullValueHandling = NullValueHandling.Ignore)]
		public string Company { get; set; }

		[JsonProperty("country", NullValueHandling = NullValueHandling.Ignore)]
		public string Country { get; set; }

		[JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
		public string Email { get; set; }

		[JsonProperty("email_confirm", NullValueHandling = NullValueHandling.Ignore)]
		public string EmailConfirm { get; set; }

		[JsonProperty("firstname", NullValueHandling = NullValueHandling.Ignore)]
		public string FirstName { get; set; }

		[JsonProperty("lastname", NullValueHandling = NullValueHandling.Ignore)]
		public string LastName { get; set; }

		[JsonProperty("state", NullValueHandling = NullValueHandling.Ignore)]
		public string State { get; set; }

		[JsonProperty("postalcode", NullValueHandling = NullValueHandling.Ignore)]
		public string PostalCode { get; set; }

		[JsonProperty("softwarekey", NullValueHandling = NullValueHandling.Ignore)]
		public string SoftwareKey { get; set; }

		/// <summary>
		/// A bool is never null, so the ignore-null setting has no effect here and "registered" is
		/// always written.
		/// </summary>
		[JsonProperty("registered", NullValueHandling = NullValueHandling.Ignore)]
		public bool IsRegistered { get; set; }

		/// <summary>
		/// This is read from the singular "error" key, with each entry keyed by its code.
		/// </summary>
		[JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
		public Dictionary<string, string> Errors { get; set; }
	}
}
