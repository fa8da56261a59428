/*
 * Tests LicenseService, the JSON licence client, against local HTTP endpoints: a stub that refuses
 * everything, LocalHttpListener with a fixed reply, and a port that nobody listens on. The
 * assertions look at the Errors dictionary each call returns, whose keys come from LicenseErrors,
 * and at the form body sent for activation. Only an empty service URL makes a call throw.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using SELVEREN.Common.Licensing;
using SELVEREN.Common.Stubs.LicenseServer;
using Xunit;

namespace SELVEREN.Common.Tests.Licensing
{
    public class LicenseServiceTests
    {
        private static JsonLicense NewLicense() => new JsonLicense { SoftwareKey = "KEY-1", RegistrationNumber = "ABCD1234EFGH5678" };

        [Fact]
        public async Task EveryRequestComesBackCarryingTheServersErrors()
        {
            using var server = new RefusingLicenseServer();
            // The recorded calls are discarded; the logger only has to accept them.
            var service = new LicenseService(server.Url, RecordingLogger.Create(out _));

            // The second device has no name and no registration number, to check that Activate
            // copes with an empty entry.
            var devices = new List<LicenseDevice> { new LicenseDevice { DeviceName = "pc", RegistrationNumber = "ABCD1234EFGH5678" }, new LicenseDevice() };
            var activated = await service.Activate(new JsonLicense { SoftwareKey = "KEY-1", RegistrationNumber = "ABCD1234EFGH5678", Devices = devices }, "WXYZ1234EFGH5678");
            // Activate is given the refused result with no replacement number and is expected to
            // report SoftwareKeyRequired.
            var reactivated = await service.Activate(activated);
            var validated = await service.Validate(NewLicense());
            var deactivated = await service.Deactivate(NewLicense());
            var registered = await service.Register(new RegistrationData { Email = "user@example.invalid" });

            Assert.Contains(LicenseErrors.SoftwareKeyInvalid, activated.Errors.Keys);
            Assert.Null(activated.UnlockCode);
            Assert.Contains(LicenseErrors.SoftwareKeyRequired, reactivated.Errors.Keys);
            // The keys are compared in order: for a refused validation, SoftwareKeyInvalid comes
            // first and ActivationRequired second.
            Assert.Equal(new[] { LicenseErrors.SoftwareKeyInvalid, LicenseErrors.ActivationRequired }, validated.Errors.Keys);
            // The reply keeps the software key and registration number of the licence passed in.
            Assert.Equal(("KEY-1", "ABCD1234EFGH5678"), (validated.SoftwareKey, validated.RegistrationNumber));
            Assert.Contains(LicenseErrors.SoftwareKeyInvalid, deactivated.Errors.Keys);
            Assert.Contains(LicenseErrors.SoftwareKeyRequired, registered.Errors.Keys);
        }

        [Fact]
        public async Task ActivatePostsEveryDeviceButTheOneBeingReplaced()
        {
            // Answers every request with an empty JSON object, because only the posted body
            // matters here.
            using var server = new LocalHttpListener("{}");
            var devices = new List<LicenseDevice> { new LicenseDevice { DeviceName = "bench", RegistrationNumber = "REG-TRY-0008" }, new LicenseDevice { DeviceName = "old", RegistrationNumber = "REG-OLD-0001" }, new LicenseDevice { DeviceName = "spare", RegistrationNumber = "REG-SPARE-0002" } };

            // "REG-OLD-0001" names the device being replaced, so it must be left out of the
            // machines list.
            await new LicenseService(server.Url, RecordingLogger.Create(out _)).Activate(new JsonLicense { SoftwareKey = "KEY-1", RegistrationNumber = "REG-TRY-0008", Devices = devices }, "REG-OLD-0001");

            // The body is form-encoded, so decoding it lets the test search for the raw JSON;
            // Single also asserts that exactly one request was made.
            var posted = WebUtility.UrlDecode(Assert.Single(server.Bodies));
            // The remaining devices keep their order: bench, then spare.
            Assert.Contains("machines=[{\"name\":\"bench\",\"regnum\":\"REG-TRY-0008\"},{\"name\":\"spare\",\"regnum\":\"REG-SPARE-0002\"}]", posted);
        }

        [Fact]
        public async Task ValidateRepliesWithoutAnErrorMapComeBackCarryingAnError()
        {
            // A JSON reply with no error map but with activated set to 0 is expected to give
            // ActivationRequired alone, while an empty reply gives ServiceError.
            using var inactive = new LocalHttpListener("{\"activated\":0}");
            using var empty = new LocalHttpListener("");
            var logger = RecordingLogger.Create(out _);

            var notActivated = await new LicenseService(inactive.Url, logger).Validate(NewLicense());
            var unanswered = await new LicenseService(empty.Url, logger).Validate(NewLicense());

            Assert.Equal(new[] { LicenseErrors.ActivationRequired }, notActivated.Errors.Keys);
            Assert.Contains(LicenseErrors.ServiceError, unanswered.Errors.Keys);
        }

        [Fact]
        public async Task UnreachableOrNonJsonServersMarkTheDeviceOffline()
        {
            using var notJson = new LocalHttpListener("<html>busy</html>");
            var logger = RecordingLogger.Create(out _);

            // FreePort returns a port that was just released, so nothing listens there and the
            // post cannot connect.
            var unreachable = await new LicenseService($"http://127.0.0.1:{LocalHttpListener.FreePort()}/", logger).Deactivate(NewLicense());
            var garbled = await new LicenseService(notJson.Url, logger).Deactivate(NewLicense());

            // A failed connection gives NetworkError and a reply that cannot be parsed gives
            // ServiceError, and both add DeviceOffline after it.
            Assert.Equal(new[] { LicenseErrors.NetworkError, LicenseErrors.DeviceOffline }, unreachable.Errors.Keys);
            Assert.Equal(new[] { LicenseErrors.ServiceError, LicenseErrors.DeviceOffline }, garbled.Errors.Keys);
            // An empty URL is the one case here that throws, as ArgumentNullException.
            await Assert.ThrowsAsync<ArgumentNullException>(() => new LicenseService("", logger).Validate(NewLicense()));
        }
    }
}
