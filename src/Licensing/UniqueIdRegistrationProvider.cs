/*
 * Builds this machine's registration number from the token followed by a 12-character hex string.
 * The string comes from the volume serial number of the drive that holds the common documents
 * folder. Unlock codes are checked locally by ActivationValidator.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;



namespace SELVEREN.Common.Licensing
{
	public class UniqueIdRegistrationProvider : IRegistrationProvider
	{
		private readonly string _token;
		private readonly string _salt;


		public UniqueIdRegistrationProvider(string token, string salt)
		{
			if (string.IsNullOrEmpty(token))
			{
				throw new ArgumentNullException("token");
			}

			_token = token;
			_salt = salt;

		}


		public string GetRegistrationNumber()
		{
			return _token + GetUniqueId(_salt).Replace("-", string.Empty);
		}


		public bool IsUnlockCodeValid(string registrationNumber, string unlockCode)
		{
			return ActivationValidator.IsUnlockCodeValid(registrationNumber, unlockCode);
		}


		private string GetUniqueId(string salt)
		{
			return GetVolumeSerial();
		}


		private static string GetVolumeSerial()
		{
			var rootPath = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
			uint serialNum;	
			uint maxCompLen;
			uint flags;	

			var volumeName = new StringBuilder(256);	// label for the volume
			var driveType = new StringBuilder(256);				// string for file system name
		
			NativeMethods.GetVolumeInformation(
				rootPath,
				volumeName, (uint) volumeName.Capacity,
				out serialNum,
				out maxCompLen,
				out flags,			
				driveType, (uint)driveType.Capacity);

			// The serial is written in lowercase hex, zero-padded to 8 digits, prefixed with four
			// zeros and uppercased. For example, 0x1A2B3C gives "1a2b3c", then "001a2b3c", then
			// "0000001A2B3C".
			var idString = serialNum.ToString("x");

			while (idString.Length < 8 && idString.Length <= 8)
			{
				idString = "0" + idString;
			}

			return string.Concat("0000", idString).ToUpper();
		}
	}
}
