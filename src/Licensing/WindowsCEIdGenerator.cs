using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;


namespace SELVEREN.Common.Licensing
{
	/// <summary>
	/// Builds a device ID from GetDeviceUniqueID in coredll.dll, so it works only on Windows CE.
	/// </summary>
	public class WindowsCEIdGenerator
	{
		private const int IdLength = 12;

		[DllImport("coredll.dll", EntryPoint = "GetDeviceUniqueID", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int GetDeviceUniqueID(byte[] applicationSalt,
			int applicationSaltSize, int idVersion, [In, Out] byte[] id, out uint idSize);


		public string GetUniqueId(String salt)
		{
			var uniqueIdString = new StringBuilder();

			// the salt has to be converted into a byte array
			var applicationSalt = new UnicodeEncoding().GetBytes(salt);
			// UTF-16 uses two bytes per character, so 8 bytes means at least the 4 characters the
			// message states.
			if (applicationSalt.Length < 8)
			{
				// bad application salt length.
				var minimumApplicationSaltLength = 4;
				throw new ArgumentException(string.Format("Unable to use application salt. The application salt string must be at least {0} characters in length", minimumApplicationSaltLength), salt);
			}

			// setup unique id array of bytes.
			var uniqueId = new byte[IdLength];

			try
			{
				uint idsize = (uint) uniqueId.Length;
				GetDeviceUniqueID(applicationSalt, applicationSalt.Length, 1, uniqueId, out idsize);
			}
			catch (Win32Exception)
			{
				throw;
			}

			// Twelve bytes give 24 hex digits once the dashes are removed, so the length check
			// below passes.
			uniqueIdString.Append(BitConverter.ToString(uniqueId));

			// clean up uniqueld formatting
			uniqueIdString = uniqueIdString.Replace("-", string.Empty);

			// check length and return the value
			if (uniqueIdString.Length < IdLength)
			{
				throw new Exception(string.Format("Unable to obtain registration code with length of {0} characters", IdLength));
			}

			// take the last 12 digits
			var registrationCode = uniqueIdString.ToString().Substring(uniqueIdString.Length - IdLength, IdLength).Insert(4, "-").Insert(9, "-");
			// The result is the last 12 hex digits grouped as XXXX-XXXX-XXXX; the second dash goes
			// at 9 because the first one shifted the text.
			return registrationCode;
		}
	}
}
