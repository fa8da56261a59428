/*
 * Wraps one license-server reply: it keeps the request result and the serial and registration
 * numbers, and parses the reply text as XML to pull out registration details. All parsing happens
 * in the constructor, so every property is fixed once built, and values missing from the XML stay
 * null or zero.
 */
using System;
using System.Globalization;
using System.Xml;

namespace SELVEREN.Common.Licensing
{
    public class LicenseResponse
    {
        public LicenseResponse(LicenseCloudRequestResult result, string serialNumber, string registrationNumber)
        {
            RequestResult = result;            
            SerialNumber = serialNumber;
            RegistrationNumber = registrationNumber;
            // Null or empty reply text leaves ResponseXml null and every parsed value unset;
            // malformed text throws LicenseResponseException wrapping the XmlException.
            if (!string.IsNullOrEmpty(result.Response))
            {
                try
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(result.Response);
                    ResponseXml = xmlDocument;
                }
                catch (XmlException xmlException)
                {
                    throw new LicenseResponseException("Unable to convert license response to xml.", xmlException);
                }
            }
            if (ResponseXml != null)
            {
                // Values are read only from the registration element under the MessageXML root,
                // each from its first child node, so an empty element leaves the property null.
                XmlNode registrationNode = ResponseXml.SelectSingleNode("MessageXML/registration");
                if (registrationNode != null)
                {
                    XmlNode partNumberNode = registrationNode.SelectSingleNode("partNumber");
                    if (partNumberNode != null && partNumberNode.FirstChild != null)
                    {
                        PartNumber = partNumberNode.FirstChild.Value;
                    }
                    XmlNode unlockNode = registrationNode.SelectSingleNode("unlock");
                    if (unlockNode != null && unlockNode.FirstChild != null)
                    {
                        UnlockCode = unlockNode.FirstChild.Value;
                    }
                    XmlNode expirationNode = registrationNode.SelectSingleNode("expiration");
                    if (expirationNode != null && expirationNode.FirstChild != null && !string.IsNullOrEmpty(expirationNode.FirstChild.Value))
                    {
                        // After trimming, the expiration must match year-month-day exactly, giving
                        // a midnight time; any other text makes ParseExact throw FormatException,
                        // which this constructor does not catch.
                        ExpirationDate = DateTime.ParseExact(expirationNode.FirstChild.Value.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    }
                    XmlNode unitCountNode = registrationNode.SelectSingleNode("unitCount");
                    if (unitCountNode != null && unitCountNode.FirstChild != null && !string.IsNullOrEmpty(unitCountNode.FirstChild.Value))
                    {
                        try
                        {
                            // Non-numeric text is ignored and leaves ActivationCount at 0; a
                            // number too large for int raises OverflowException, which this catch
                            // does not handle.
                            int activationCount = int.Parse(unitCountNode.FirstChild.Value);
                            ActivationCount = activationCount;
                        }
                        catch (FormatException)
                        {
                        }
                    }
                }
                else if (ResponseXml.SelectSingleNode("MessageXML") != null)
                {
                    LicenseCloudRequestStatus? errorCode = LicenseServer.FindErrorInResponse(result.Response);
                }
            }
        }

        public int ActivationCount { get; private set; }
        public Exception Error { get { return RequestResult.Exception; } }
        public DateTime? ExpirationDate { get; private set; }
        public string PartNumber { get; private set; }
        public string RegistrationNumber { get; private set; }
        /// <summary>
        /// True only for server unavailable, error and timeout; serial-number statuses and NoError
        /// return false.
        /// </summary>
        public bool RequestFailed
        {
            get
            {
                return RequestResult.Status == LicenseCloudRequestStatus.ServerUnavailable ||
                    RequestResult.Status == LicenseCloudRequestStatus.Error ||
                    RequestResult.Status == LicenseCloudRequestStatus.TimedOut;
            }
        }
        public LicenseCloudRequestResult RequestResult { get; private set; }
        public XmlDocument ResponseXml { get; private set; }
        public string SerialNumber { get; private set; }
        public string UnlockCode { get; private set; }
    }
}
