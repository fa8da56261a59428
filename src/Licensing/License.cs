/*
 * Abstract base for a stored license record: customer contact details, serial and registration
 * numbers, part number, unlock code and an optional expiration, each mapped to an XML element name
 * for serialization. Derived types supply their XML namespaces and may override the two sanitize
 * hooks.
 */
using System;
using System.Xml.Serialization;

namespace SELVEREN.Common.Licensing
{
    public abstract class License
    {
        // empty constructor to support deserialization
        protected License()
        {
        }

        [XmlElement("address")]
        public string Address { get; set; }
        [XmlElement("city")]
        public string City { get; set; }
        [XmlElement("company")]
        public string Company { get; set; }
        [XmlElement("country")]
        public string Country { get; set; }
        [XmlElement("emailAddress")]
        public string EmailAddress { get; set; }
        /// <summary>
        /// Null means the license never expires; LicenseProvider treats only a non-null value
        /// earlier than the current local time as Expired.
        /// </summary>
        [XmlElement("expr")]
        public DateTime? Expiration { get; set; }
        [XmlElement("firstName")]
        public string FirstName { get; set; }
        [XmlElement("lastName")]
        public string LastName { get; set; }
        [XmlElement("partNumber")]
        public string PartNumber { get; set; }
        [XmlElement("serialNumber")]
        public string SerialNumber { get; set; }
        [XmlElement("state")]
        public string State { get; set; }
        [XmlElement("unlockCode")]
        public string UnlockCode { get; set; }
        [XmlElement("zipCode")]
        public string ZipCode { get; set; }
        [XmlElement("registrationNumber")]
        public string RegistrationNumber { get; set; }

        /// <summary>
        /// The default hooks do nothing: the file is left untouched and SanitizeContents returns
        /// its input as given.
        /// </summary>
        public virtual void Sanitize(string filePath)
        {
        }

        public virtual string SanitizeContents(string contents)
        {
            return contents;
        }

        /// <summary>
        /// Copies the four server fields over the current values even when the reply lacked them,
        /// so a reply without an expiration clears a previous one and a missing unlock code sets it
        /// to null.
        /// </summary>
        public virtual void UpdateFromLicenseResponse(LicenseResponse response)
        {
            Expiration = response.ExpirationDate;
            UnlockCode = response.UnlockCode;
            PartNumber = response.PartNumber;
            RegistrationNumber = response.RegistrationNumber;
        }

        public abstract XmlSerializerNamespaces GetXmlNamespaces();
    }
}
