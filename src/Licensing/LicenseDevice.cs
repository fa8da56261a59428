using Newtonsoft.Json;

namespace SELVEREN.Common.Licensing
{
	/// <summary>
	/// One entry of a licence's "machines" list.
	/// </summary>
	public class LicenseDevice
	{
		[JsonProperty("name")]
		public string DeviceName { get; set; }

		[JsonProperty("regnum")]
		public string RegistrationNumber { get; set; }
	}
}
