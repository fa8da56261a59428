/*
 * Blocking HTTP helpers built on WebRequest. IsAvailable probes a URI with a HEAD request and
 * turns every outcome into a yes or no. PostData sends a byte body and returns the response text,
 * letting network errors reach the caller.
 */
using System;
using System.IO;
using System.Net;

namespace SELVEREN.Common.Web
{
    public class HttpServer : IHttpServer
    {
        public bool IsAvailable(Uri serverUri)
        {
            try
            {
                // A URI whose scheme does not produce an HttpWebRequest, such as file:, skips the
                // probe and returns false.
                if (WebRequest.Create(serverUri) is HttpWebRequest request)
                {
                    // Timeout is in milliseconds, so the probe waits up to three seconds.
                    request.Timeout = 3000;
                    request.Method  = "HEAD";

                    using (var response = request.GetResponse() as HttpWebResponse)
                    {
                        if (response != null)
                        {
                            var statusCode = (int)response.StatusCode;

                            // Informational, success and redirect codes count as available; every
                            // other code returns false.
                            if (statusCode >= 100 && statusCode < 400) //Good
                            {
                                return true;
                            }
                            else if (statusCode >= 500 && statusCode <= 510) //Server Error
                            {
                                return false;
                            }
                        }
                    }
                }

                //Unhandled case
                return false;
            }
            catch
            {
                // HttpWebRequest throws WebException for error statuses and timeouts, so those end
                // here as false.
                return false;
            }
        }

        public string PostData(Uri postUri, byte[] data, int timeout, string contentType)
        {
            var request = WebRequest.Create(postUri);

            request.Method        = "POST";
            request.ContentType   = contentType;
            // ContentLength has to equal the number of bytes written below.
            request.ContentLength = data.Length;
            request.Timeout       = timeout;

            using (var stream = request.GetRequestStream())
            {
                if (stream == null)
                {
                    return string.Empty;
                }

                stream.Write(data, 0, data.Length);
                
                using (var httpResponse = request.GetResponse())
                {
                    if (httpResponse == null)
                    {
                        return string.Empty;
                    }
                    
                    using (var responseStream = httpResponse.GetResponseStream())
                    {
                        if (responseStream == null)
                        {
                            return string.Empty;
                        }
                        
                        using (var sr = new StreamReader(responseStream))
                        {
                            // StreamReader defaults to UTF-8, switching only when the response
                            // starts with a byte order mark.
                            return sr.ReadToEnd();
                        }
                    }
                }
            }
        }
    }
}
