namespace SELVEREN.Common.Licensing
{
	/// <summary>
	/// One entry of a licence's "attributes" map; nothing in the library reads its members.
	/// </summary>
	public class LicenseAttribute
	{
	}
}
