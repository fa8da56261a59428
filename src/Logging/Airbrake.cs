/*
 * Builds an error notice from an exception and a list of name/value pairs, serialises it to JSON
 * and posts it through the injected IHttpServer to the notice URL, waiting up to five seconds. A
 * WebException from the post is swallowed, so a network failure of that kind does not reach the
 * caller; other exceptions pass through.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using SELVEREN.Common.Web;

namespace SELVEREN.Common.Logging
{
    /// <summary>
    /// Client of the Airbrake error service: posts one JSON notice per exception to the notice endpoint.
    /// </summary>
    public class Airbrake
    {
        private const int TimeoutMilliseconds = 5000;
        private readonly Uri _noticeUrl;
        private readonly IHttpServer _httpServer;

        public Airbrake(Uri noticeUrl, IHttpServer httpServer)
        {
            _noticeUrl = noticeUrl;
            _httpServer = httpServer;
        }

        public void Send(Exception exception, List<KeyValuePair<string, string>> variables)
        {
            var parameters = new Dictionary<string, string>();
            // A repeated key keeps its last value, e.g. (user, a) then (user, b) gives user = b.
            foreach (var variable in variables)
            {
                parameters[variable.Key] = variable.Value;
            }
            // Serialises as {"errors":[{type,message,backtrace}],"params":{...}}; the @ lets the
            // keyword params name a member, and an exception never thrown gives a null backtrace.
            var notice = new
            {
                errors = new[] { new { type = exception.GetType().FullName, message = exception.Message, backtrace = exception.StackTrace } },
                @params = parameters
            };
            var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(notice));
            try
            {
                _httpServer.PostData(_noticeUrl, data, TimeoutMilliseconds, "application/json");
            }
            catch (WebException)
            {
            }
        }
    }
}
