/*
 * Runs a small HttpListener on a free local port in a background task and points HttpServer at it.
 * IsAvailable is true for a 200 response, false for a 500 and false when nothing listens, and
 * PostData returns the body the listener echoes back.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using SELVEREN.Common.Tests.Licensing;
using SELVEREN.Common.Web;
using Xunit;

namespace SELVEREN.Common.Tests.Core
{
    public class HttpServerTests
    {
        [Fact]
        public void IsAvailableAndPostDataAgainstALocalListener()
        {
            var port = LocalHttpListener.FreePort();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var serving = Task.Run(() => Serve(listener));
            var server = new HttpServer();

            Assert.True(server.IsAvailable(new Uri($"http://127.0.0.1:{port}/ok")));
            Assert.False(server.IsAvailable(new Uri($"http://127.0.0.1:{port}/fail")));
            // A second free port has no listener, so the connection fails and IsAvailable reports
            // false instead of throwing.
            Assert.False(server.IsAvailable(new Uri($"http://127.0.0.1:{LocalHttpListener.FreePort()}/ok")));
            Assert.Equal("got:hello", server.PostData(new Uri($"http://127.0.0.1:{port}/echo"), Encoding.UTF8.GetBytes("hello"), 3000, "text/plain"));

            // Stopping makes the pending GetContextAsync fail, which ends Serve through the
            // exception filter.
            listener.Stop();
        }

        private static async Task Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // The filter swallows only failures that follow Stop; any other error faults the
                // serving task.
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                var response = context.Response;
                switch (context.Request.Url.AbsolutePath)
                {
                    case "/ok":
                        response.StatusCode = 200;
                        break;
                    case "/echo":
                        var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        var bytes = Encoding.UTF8.GetBytes("got:" + body);
                        response.ContentLength64 = bytes.Length;
                        response.OutputStream.Write(bytes, 0, bytes.Length);
                        break;
                    default:
                        response.StatusCode = 500;
                        break;
                }
                // Closing sends the response; until then the client keeps waiting for it.
                response.Close();
            }
        }
    }
}
