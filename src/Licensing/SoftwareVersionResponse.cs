/*
 * Turns a license server's software-version reply into a list of downloadable updates. The
 * constructor reads each MessageXML/updates/versions node from the base class's ResponseXml. A
 * node is kept only if it has a non-empty versionNumber and location; a releaseDate in yyyy-MM-dd
 * form is optional. The location's extension decides the update type: .zip gives an FTP zip update
 * that runs setup.exe, and .exe gives an FTP update that runs the downloaded file. Both use
 * LicenseServer's FTP credentials, and other extensions are dropped.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;

using Ionic.Zip;



namespace SELVEREN.Common.Licensing
{
	using SELVEREN.Common.Updates;

	public class SoftwareVersionResponse : LicenseResponse
	{
		private const string ZipExeName = "setup.exe";
		private readonly List<DownloadableSoftwareUpdate> _updates;
		

		public SoftwareVersionResponse(LicenseCloudRequestResult result, string serialNumber, string registrationNumber)
			: base(result, serialNumber, registrationNumber)
		{
			_updates = new List<DownloadableSoftwareUpdate>();

			if (ResponseXml != null)
			{
				var versionNodes = ResponseXml.SelectNodes("MessageXML/updates/versions");
				if (versionNodes != null)
				{
					foreach (XmlNode versionNode in versionNodes)
					{
						ParseVersionNode(versionNode);
					}
				}
			}
		}


		public Collection<DownloadableSoftwareUpdate> Updates
		{
			get
			{
				// Collection<T> wraps the list instead of copying it, so items added through the
				// returned collection also change this response's updates.
				return new Collection<DownloadableSoftwareUpdate>(_updates);
			}
		}


		private void AddAvailableSoftwareUpdate(Version version, string url, DateTime? releaseDate)
		{
			var extension = Path.GetExtension(url);
			// The comparison is case-sensitive, so a location ending in ".ZIP" or ".Exe" adds no
			// update.
			if (".zip".Equals(extension))
			{
				var zipSoftwareUpdate = new FtpZipSoftwareUpdate(version, url, releaseDate, ZipExeName, LicenseServer.FtpCredentials);
				_updates.Add(zipSoftwareUpdate);
			}

			if (".exe".Equals(extension))
			{
				var installExecutableName = Path.GetFileName(url);
				var directSoftwareUpdate = new FtpExeSoftwareUpdate(version, url, releaseDate, installExecutableName, LicenseServer.FtpCredentials);
				_updates.Add(directSoftwareUpdate);
			}
		}

		private void ParseVersionNode(XmlNode versionNode)
		{
			var versionNumberNode = versionNode.SelectSingleNode("versionNumber");
			if (versionNumberNode == null || versionNumberNode.FirstChild == null || String.IsNullOrEmpty(versionNumberNode.FirstChild.Value))
			{
				return;
			}

			// Version's constructor throws on text without at least a major and minor part, such
			// as "3". That exception ends the whole constructor, not just this node.
			var version = new Version(versionNumberNode.FirstChild.Value);

			var locationNode = versionNode.SelectSingleNode("location");
			if (locationNode == null || locationNode.FirstChild == null || String.IsNullOrEmpty(locationNode.FirstChild.Value))
			{
				return;
			}

			var location = locationNode.FirstChild.Value;
			// First check if there is a update date parameter


			var releaseDateNode = versionNode.SelectSingleNode("releaseDate");
			DateTime? releaseDate = null;
			DateTime parsedReleaseDate;
			if (releaseDateNode != null && releaseDateNode.FirstChild != null && !String.IsNullOrEmpty(releaseDateNode.FirstChild.Value))
			{
				var dateString = releaseDateNode.FirstChild.Value.Trim();
				// A date in another layout, or an impossible day, leaves releaseDate null and the
				// update is still added.
				if (DateTime.TryParseExact(dateString, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedReleaseDate))
				{
					releaseDate = parsedReleaseDate;
				}
			}

			AddAvailableSoftwareUpdate(version, location, releaseDate);
		}
	}
}
