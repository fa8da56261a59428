/*
 * Holds the outcome of one license-server call: a status, the raw reply text and an optional
 * exception; the two-argument constructor leaves Exception null, and all three are fixed once
 * built.
 */
using System;

namespace SELVEREN.Common.Licensing
{
    public class LicenseCloudRequestResult
    {
        public LicenseCloudRequestResult(LicenseCloudRequestStatus requestStatus, string serverResponse)
            : this(requestStatus, serverResponse, null)
        {
        }

        public LicenseCloudRequestResult(LicenseCloudRequestStatus requestStatus, string serverResponse, Exception exception)
        {
            Status = requestStatus;
            Response = serverResponse;
            Exception = exception;
        }

        public Exception Exception { get; private set; }
        public string Response { get; private set; }
        public LicenseCloudRequestStatus Status { get; private set; }
    }
}
