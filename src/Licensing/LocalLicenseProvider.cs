/*
 * Keeps one license of type T as an XML file at a fixed path, using the Serializer inherited from
 * the base provider. Reading first lets a fresh T sanitize the file in place, then deserializes it
 * under a lock. A missing file, or an IO, XML or invalid-operation error, gives null. Saving
 * creates the parent directory when needed, then serializes under the same lock, passing the
 * license's XML namespaces when it supplies any.
 */
using System.IO;
using System.Xml.Serialization;
using System;
using System.Xml;



namespace SELVEREN.Common.Licensing
{
	public class LocalLicenseProvider<T> : LicenseProvider<T>
		where T : License, new()
	{
		private readonly object _gate = new object();
		private readonly string _licenseFilePath;

		public LocalLicenseProvider(string licenseFilePath, ILicenseCloud licenseCloud, IRegistrationProvider registrationProvider)
			: this(licenseFilePath, licenseCloud, registrationProvider, Platform.Default)
		{
		}

		public LocalLicenseProvider(string licenseFilePath, ILicenseCloud licenseCloud, IRegistrationProvider registrationProvider, Platform platform)
			: base(licenseCloud, registrationProvider, platform)
		{
			// Both null and an empty string are rejected, each with ArgumentNullException.
			if (string.IsNullOrEmpty(licenseFilePath))
			{
				throw new ArgumentNullException("licenseFilePath");
			}

			_licenseFilePath = licenseFilePath;
		}

		/// <summary>
		/// <see cref="GetStoredLicense()"/> gets the stored license on the local file system.
		/// </summary>
		public override T GetStoredLicense()
		{
			if (!File.Exists(_licenseFilePath))
			{
				return null;
			}

			T license;
			try
			{
				// Sanitize the license file to ensure it is compatible with the current version
				// of the assembly.
				var newLicense = new T();
				// Sanitizing happens before the lock is taken, so it is not serialized against a
				// concurrent SaveLicense.
				newLicense.Sanitize(_licenseFilePath);

				lock (_gate)
				{
					using (var textReader = new StreamReader(_licenseFilePath))
					{
						license = Serializer.Deserialize(textReader);
					}
				}
			}
			catch (IOException)
			{
				return null;
			}
			catch (XmlException)
			{
				return null;
			}
			catch (InvalidOperationException)
			{
				return null;
			}

			return license;
		}

		/// <summary>
		/// <see cref="SaveLicense"/> saves the specified licence to local storage.
		/// </summary>
		public override void SaveLicense(T license)
		{
			var directoryName = Path.GetDirectoryName(_licenseFilePath);
			// A bare file name has an empty directory part, so no directory is created and the
			// file is written relative to the working directory.
			if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
			{
				Directory.CreateDirectory(directoryName);
			}

			var xmlNamespaces = license.GetXmlNamespaces();
			lock (_gate)
			{
				if (xmlNamespaces == null)
				{
					Serializer.Serialize(_licenseFilePath, license);
				}
				else
				{
					Serializer.Serialize(_licenseFilePath, license, xmlNamespaces);
				}
			}
		}
	}
}
