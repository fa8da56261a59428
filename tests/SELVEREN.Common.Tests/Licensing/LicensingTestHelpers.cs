/*
 * Test doubles shared by the licensing tests: an XML licence and a JSON licence type, and a
 * registration provider with a fixed number. There is an IHttpServer that counts posts and either
 * answers with a refusal or throws, and a DispatchProxy logger that records calls. A loopback HTTP
 * listener records request bodies and answers with fixed text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SELVEREN.Common.Licensing;
using SELVEREN.Common.Logging;
using SELVEREN.Common.Web;

namespace SELVEREN.Common.Tests.Licensing
{
    public class TestLicense : License
    {
        /// <summary>
        /// Returns null for the XML namespaces of the serialised licence.
        /// </summary>
        public override XmlSerializerNamespaces GetXmlNamespaces() => null;
    }

    /// <summary>
    /// A plain data holder with settable properties, so tests can build an ILicense field by field.
    /// </summary>
    public class JsonLicense : ILicense
    {
        public string SoftwareKey { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string UnlockCode { get; set; }
        public string RegistrationNumber { get; set; }
        public bool Registered { get; set; }
        public int? ActivationCount { get; set; }
        public Dictionary<string, LicenseAttribute> Attributes { get; set; }
        public List<LicenseDevice> Devices { get; set; }
        public Dictionary<string, string> Errors { get; set; }
    }

    /// <summary>A fixed registration number; unlock codes are checked by the library's ActivationValidator.</summary>
    public class TestRegistrationProvider : IRegistrationProvider
    {
        /// <summary>
        /// The same value that the licensing tests assert against as the registration number.
        /// </summary>
        public string GetRegistrationNumber() => "ABCD1234EFGH5678";
        /// <summary>
        /// Delegates to ActivationValidator, so the tests' made-up unlock codes go through the real
        /// check.
        /// </summary>
        public bool IsUnlockCodeValid(string registrationNumber, string unlockCode) => ActivationValidator.IsUnlockCodeValid(registrationNumber, unlockCode);
    }

    /// <summary>Hands LicenseServer a refusal (or throws) instead of reaching its fixed URLs.</summary>
    public class RefusingHttpServer : IHttpServer
    {
        /// <summary>
        /// The default of 4 is the code the tests expect to map to SerialNumberNotRegistered, and
        /// it can be changed between calls.
        /// </summary>
        public int ErrorCode { get; set; } = 4;
        public Exception Failure { get; set; }
        /// <summary>
        /// Incremented before the failure check, so attempts that throw are counted too, which lets
        /// tests count retries.
        /// </summary>
        public int Posts { get; private set; }

        /// <summary>
        /// Always reports the server as unreachable.
        /// </summary>
        public bool IsAvailable(Uri serverUri) => false;

        public string PostData(Uri postUri, byte[] data, int timeout, string contentType)
        {
            Posts++;
            if (Failure != null)
                throw Failure;
            // Uses the error format that FindErrorInResponse reads, and ErrorCode is read at the
            // time of each post.
            return $"<MessageXML><error><errorcode>{ErrorCode}</errorcode></error></MessageXML>";
        }
    }

    /// <summary>An ILogger recording "Name/argument count" of every call.</summary>
    public class RecordingLogger : DispatchProxy
    {
        public List<string> Calls { get; } = new List<string>();

        public static ILogger Create(out List<string> calls)
        {
            // DispatchProxy.Create builds a type that implements ILogger and derives from
            // RecordingLogger, so the cast back works and exposes the list.
            var logger = Create<ILogger, RecordingLogger>();
            calls = ((RecordingLogger)(object)logger).Calls;
            return logger;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // Locks the list so that log calls arriving on more than one thread at once do not
            // corrupt it.
            lock (Calls)
            {
                // Records the name and the argument count, so a two-argument call to a method
                // named Info becomes "Info/2".
                Calls.Add(targetMethod.Name + "/" + args.Length);
            }
            // Methods that return bool get true, and all other methods get null.
            return targetMethod.ReturnType == typeof(bool) ? true : null;
        }
    }

    /// <summary>An HTTP listener on 127.0.0.1 that records each request body and answers with a fixed reply.</summary>
    public sealed class LocalHttpListener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LocalHttpListener(string reply)
        {
            // Takes a port from FreePort and then binds the listener on it over HTTP.
            Url = $"http://127.0.0.1:{FreePort()}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // Serves requests one at a time on a background task until the listener is closed.
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    // Reads the whole body before answering and records it under a lock, because
                    // requests are handled on the background task.
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    lock (Bodies) { Bodies.Add(body); }
                    // Every request gets the same reply text, encoded as UTF-8.
                    var bytes = Encoding.UTF8.GetBytes(reply);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public string Url { get; }
        public List<string> Bodies { get; } = new List<string>();

        public static int FreePort()
        {
            // Binding port 0 lets the operating system choose a free port, which is read and then
            // released at once so a caller can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose() => _listener.Close();
    }
}
