// Stands in for the licence server that SELVEREN.Common.Licensing.LicenseService posts to
// (/activate, /validate, /deactivate, /register). It knows no software keys, so it refuses
// every request with the service's JSON "error" map, reports no activations and never grants
// a licence.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace SELVEREN.Common.Stubs.LicenseServer
{
    public sealed class RefusingLicenseServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>Starts listening on a free port of 127.0.0.1.</summary>
        public RefusingLicenseServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>Base URL to hand to LicenseService.</summary>
        public string Url { get; }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                string form;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    form = reader.ReadToEnd();
                }
                var key = HttpUtility.ParseQueryString(form)["softwarekey"];
                var error = string.IsNullOrEmpty(key)
                    ? "\"softwarekey_required\":\"A software key is required\""
                    : "\"softwarekey_valid_key\":\"The software key is not valid\"";
                var body = Encoding.UTF8.GetBytes("{\"activated\":0,\"error\":{" + error + "}}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
