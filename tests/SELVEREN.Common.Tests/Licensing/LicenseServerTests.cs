/*
 * Tests LicenseServer's handling of cloud replies without network access, by way of
 * RefusingHttpServer. The tests cover the mapping of XML error codes to LicenseCloudRequestStatus,
 * the retry count, and how timeouts and other failures are reported. They also cover the parsing
 * of registration and software version replies into LicenseResponse and SoftwareVersionResponse.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SELVEREN.Common.Licensing;
using SELVEREN.Common.Updates;
using SELVEREN.Common.Web;
using Xunit;

namespace SELVEREN.Common.Tests.Licensing
{
    public class LicenseServerTests
    {
        /// <summary>
        /// Each reply carries one errorcode. Code 99 is not mapped and comes back as the general
        /// Error status, while an empty error element, or none at all, means NoError.
        /// </summary>
        [Theory]
        [InlineData("<MessageXML><error><errorcode>1</errorcode></error></MessageXML>", LicenseCloudRequestStatus.SerialNumberIsBlank)]
        [InlineData("<MessageXML><error><errorcode>28</errorcode></error></MessageXML>", LicenseCloudRequestStatus.SerialNumberToBig)]
        [InlineData("<MessageXML><error><errorcode>32</errorcode></error></MessageXML>", LicenseCloudRequestStatus.SerialNumberInvalid)]
        [InlineData("<MessageXML><error><errorcode>4</errorcode></error></MessageXML>", LicenseCloudRequestStatus.SerialNumberNotRegistered)]
        [InlineData("<MessageXML><error><errorcode>6</errorcode></error></MessageXML>", LicenseCloudRequestStatus.SerialNumberNotActivatedForThisDevice)]
        [InlineData("<MessageXML><error><errorcode>9</errorcode></error></MessageXML>", LicenseCloudRequestStatus.MissingRegistrationInfo)]
        [InlineData("<MessageXML><error><errorcode>99</errorcode></error></MessageXML>", LicenseCloudRequestStatus.Error)]
        [InlineData("<MessageXML><error/></MessageXML>", LicenseCloudRequestStatus.NoError)]
        [InlineData("<MessageXML/>", LicenseCloudRequestStatus.NoError)]
        public void FindErrorInResponseMapsErrorCodes(string response, LicenseCloudRequestStatus status)
        {
            Assert.Equal(status, LicenseServer.FindErrorInResponse(response));
        }

        [Fact]
        public void RequestsComeBackWithTheServersRefusal()
        {
            // Code 3 applies to the activation and 4 to the info request, and the two statuses
            // asserted below show that each request read the reply of its own moment.
            var http = new RefusingHttpServer { ErrorCode = 3 };
            var server = new LicenseServer(http);

            var activation = server.ActivateLicense(new TestLicense { SerialNumber = "SER-1" }, "ABCD1234EFGH5678", new Version(1, 0));
            http.ErrorCode = 4;
            var info = server.GetLicenseInfoFromServer("SER-1", "ABCD1234EFGH5678");

            Assert.Equal(LicenseCloudRequestStatus.SerialNumberInvalid, activation.RequestResult.Status);
            Assert.Equal(LicenseCloudRequestStatus.SerialNumberNotRegistered, info.RequestResult.Status);
            Assert.Null(info.UnlockCode);
            // One post per request: a refusal is an answer, so nothing is retried.
            Assert.Equal(2, http.Posts);
        }

        [Fact]
        public void PostsRetryCountTimesThenReportTimeoutOrError()
        {
            // Listens on a free loopback port but never accepts, so a real post to it runs into
            // the 200 ms timeout.
            using var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            var silentUri = new Uri($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/");
            // Record.Exception captures the exception that HttpServer throws on that timeout, and
            // the fake rethrows that same object, so LicenseServer sees a genuine timeout failure.
            var timingOut = new RefusingHttpServer { Failure = Record.Exception(() => new HttpServer().PostData(silentUri, new byte[0], 200, "text/plain")) };
            var failing = new RefusingHttpServer { Failure = new IOException("down") };

            // With RetryCount 2, the post is made twice before the request gives up with TimedOut.
            var timedOut = new LicenseServer(timingOut) { RetryCount = 2 }.GetLicenseInfoFromServer("SER-1", "REG");
            // With RetryCount left unset, three posts are made. A non-timeout exception gives
            // Error, keeps the exception in Error and sets RequestFailed.
            var error = new LicenseServer(failing).GetLicenseInfoFromServer("SER-1", "REG");

            Assert.Equal((LicenseCloudRequestStatus.TimedOut, 2), (timedOut.RequestResult.Status, timingOut.Posts));
            Assert.Equal((LicenseCloudRequestStatus.Error, 3), (error.RequestResult.Status, failing.Posts));
            Assert.IsType<IOException>(error.Error);
            Assert.True(error.RequestFailed);
        }

        [Fact]
        public void LicenseResponseReadsTheRegistrationAndRefusesNonXml()
        {
            var reply = "<MessageXML><registration><partNumber>P-7</partNumber><unlock>not-a-code</unlock>"
                        + "<expiration>2031-02-03</expiration><unitCount>2</unitCount></registration></MessageXML>";

            // The status passed in is NoError, so the reply body is parsed as a registration.
            var response = new LicenseResponse(new LicenseCloudRequestResult(LicenseCloudRequestStatus.NoError, reply), "SER-1", "REG");

            // The unlock text is returned as it stands, with no check of its form; the date string
            // becomes a DateTime and unitCount becomes ActivationCount.
            Assert.Equal(("P-7", "not-a-code", new DateTime(2031, 2, 3), 2),
                (response.PartNumber, response.UnlockCode, response.ExpirationDate, response.ActivationCount));
            // A body that is not XML throws LicenseResponseException rather than leaving the
            // fields empty.
            Assert.Throws<LicenseResponseException>(() =>
                new LicenseResponse(new LicenseCloudRequestResult(LicenseCloudRequestStatus.NoError, "not xml"), "SER-1", "REG"));
        }

        [Fact]
        public void SoftwareVersionResponseTurnsZipAndExeVersionsIntoUpdates()
        {
            var reply = "<MessageXML><updates>"
                        + "<versions><versionNumber>2.1.0.0</versionNumber><location>127.0.0.1/app-2.1.zip</location></versions>"
                        + "<versions><versionNumber>2.2.0.0</versionNumber><location>127.0.0.1/app-2.2.exe</location><releaseDate>2024-05-01</releaseDate></versions>"
                        + "</updates></MessageXML>";

            var updates = new SoftwareVersionResponse(new LicenseCloudRequestResult(LicenseCloudRequestStatus.NoError, reply), "SER-1", "REG").Updates;

            Assert.Equal(2, updates.Count);
            // A location ending in .zip becomes an FtpZipSoftwareUpdate whose installer name is
            // "setup.exe", not a name taken from the location.
            var zip = Assert.IsType<FtpZipSoftwareUpdate>(updates[0]);
            Assert.Equal((new Version(2, 1, 0, 0), "setup.exe"), (zip.Version, zip.InstallExecutableName));
            // A location ending in .exe becomes an FtpExeSoftwareUpdate named after the last
            // segment of the location, and the optional releaseDate is read when present.
            var exe = Assert.IsType<FtpExeSoftwareUpdate>(updates[1]);
            Assert.Equal((new Version(2, 2, 0, 0), "app-2.2.exe", new DateTime(2024, 5, 1)), (exe.Version, exe.InstallExecutableName, exe.ReleaseDate));
        }
    }
}
