/*
 * Synchronous HTTP helper built around one shared HttpClient. The public Get, Post, Put and Delete
 * overloads fill in defaults (JSON content type, no token, no query arguments) and pass the call
 * on to one Authenticated method per verb. That method runs the matching async Do method on a
 * thread-pool task and blocks until it finishes. The Do methods build the request, add any token
 * as an X-Authorization header, and return the body as a string, or null when the request fails.
 * The client is created on first use and reads UserAgent only at that moment, so UserAgent must be
 * set before the first request.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;

namespace RenveVan.Utilities
{
    public static class WebService
    {
        /// <summary>
        /// Created once by the Client getter and reused for every request; its default headers are
        /// fixed when it is created.
        /// </summary>
        static HttpClient _client;
        public static string UserAgent { get; set; }

        static HttpClient Client
        {
            get
            {
                if (_client != null)
                    return _client;

                // iOS gets a plain HttpClient, while other platforms get a handler that
                // transparently decompresses gzip responses.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    _client = new HttpClient();
                }
                else
                {
                    var handler = new HttpClientHandler { AutomaticDecompression = System.Net.DecompressionMethods.GZip };
                    _client = new HttpClient(handler);
                }

                // The User-Agent header is added only when the value is non-empty, so the static
                // constructor's empty default sends no such header.
                if (!string.IsNullOrEmpty(UserAgent))
                    _client.DefaultRequestHeaders.Add("User-Agent", UserAgent);

                // gzip is requested unless UserAgent contains either marker substring; with the
                // default empty UserAgent neither matches, so gzip is requested.
                if (!(UserAgent.Contains("Simulator") || UserAgent.Contains("Google unknown")))
                    _client.DefaultRequestHeaders.AcceptEncoding.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("gzip"));

                return _client;
            }
        }

        /// <summary>
        /// Gives UserAgent a non-null starting value so that the Contains checks in Client work
        /// when no agent has been set.
        /// </summary>
        static WebService()
        {
           UserAgent = string.Empty;
        }

        /// <summary>
        /// The Get overloads default to a JSON Accept type and send no token.
        /// </summary>
        public static string Get(string requestUri)
        {
            return AuthenticatedGet(requestUri, null, @"application/json", null);
        }
        public static string Get(string requestUri, string contentType)
        {
            return AuthenticatedGet(requestUri, null, contentType, null);
        }
        public static string Get(string requestUri, List<KeyValuePair<string, string>> arguments)
        {
            return AuthenticatedGet(requestUri, arguments, @"application/json", null);
        }
        public static string Get(string requestUri, List<KeyValuePair<string, string>> arguments, string contentType)
        {
            return AuthenticatedGet(requestUri, arguments, contentType, null);
        }
        public static string AuthenticatedGet(string requestUri, string accessToken)
        {
            return AuthenticatedGet(requestUri, null, @"application/json", accessToken);
        }
        public static string AuthenticatedGet(string requestUri, string contentType, string accessToken)
        {
            return AuthenticatedGet(requestUri, null, contentType, accessToken);
        }
        public static string AuthenticatedGet(string requestUri, List<KeyValuePair<string, string>> arguments, string accessToken)
        {
            return AuthenticatedGet(requestUri, arguments, @"application/json", accessToken);
        }
        public static string AuthenticatedGet(string requestUri, List<KeyValuePair<string, string>> arguments, string contentType, string accessToken)
        {
            string responseBody = "";
            if (arguments != null && arguments.Count > 0)
            {
                requestUri += (requestUri.IndexOf('?') == -1 ? '?' : '&');
                requestUri += string.Join("&", arguments.Select(item => item.Key + "=" + System.Uri.EscapeDataString(item.Value)));
            }

            // Starting DoGet inside a Task puts it on the thread pool, where its awaits have no UI
            // synchronization context to resume on, so blocking here with Wait does not stall the
            // continuation it waits for. A fault inside the task comes out of Wait as an
            // AggregateException.
            var t = new Task(() => { responseBody = DoGet(requestUri, contentType, accessToken).Result; });
            t.Start();
            t.Wait();
            return responseBody;
        }
        /// <summary>
        /// The Post overloads default to JSON and send no token.
        /// </summary>
        public static string Post(string requestUri, string payload)
        {
            return AuthenticatedPost(requestUri, payload, @"application/json", null);
        }
        public static string Post(string requestUri, string payload, string contentType)
        {
            return AuthenticatedPost(requestUri, payload, contentType, null);
        }
        public static string AuthenticatedPost(string requestUri, string payload, string accessToken)
        {
            return AuthenticatedPost(requestUri, payload, @"application/json", accessToken);
        }
        /// <summary>
        /// Adds the arguments to the query string the same way AuthenticatedGet does, then posts as
        /// JSON; this overload offers no way to choose the content type.
        /// </summary>
        public static string AuthenticatedPost(string requestUri, List<KeyValuePair<string, string>> arguments, string payload, string accessToken)
        {
            if (arguments != null && arguments.Count > 0)
            {
                requestUri += (requestUri.IndexOf('?') == -1 ? '?' : '&');
                requestUri += string.Join("&", arguments.Select(item => item.Key + "=" + System.Uri.EscapeDataString(item.Value)));
            }

            return AuthenticatedPost(requestUri, payload, accessToken);
        }
        /// <summary>
        /// Blocks the caller using the same thread-pool pattern as AuthenticatedGet. A 400 response
        /// reaches the caller as the Exception thrown by DoPost, wrapped in AggregateException.
        /// </summary>
        public static string AuthenticatedPost(string requestUri, string payload, string contentType, string accessToken)
        {
            string responseBody = "";
            var t = new Task(() => { responseBody = DoPost(requestUri, payload, contentType, accessToken).Result; });
            t.Start();
            t.Wait();
            return responseBody;
        }

        /// <summary>
        /// Works like AuthenticatedPost but sends raw bytes through DoPostBinary; the response is
        /// still read as text.
        /// </summary>
        public static string AuthenticatedPostBinary(string requestUri, byte[] bytes, string contentType, string accessToken)
        {
            string responseBody = "";
            var t = new Task(() => { responseBody = DoPostBinary(requestUri, bytes, contentType, accessToken).Result; });
            t.Start();
            t.Wait();
            return responseBody;
        }

        /// <summary>
        /// PUT always sends JSON, and its errors follow the same rules as POST.
        /// </summary>
        public static string AuthenticatedPut(string requestUri, string payload, string accessToken)
        {
            string responseBody = "";
            var t = new Task(() => { responseBody = DoPut(requestUri, payload, "application/json", accessToken).Result; });
            t.Start();
            t.Wait();
            return responseBody;
        }

        /// <summary>
        /// DELETE asks for JSON; any failure after the URI is parsed yields null rather than an
        /// exception.
        /// </summary>
        public static string AuthenticatedDelete(string requestUri, string accessToken)
        {
            string responseBody = "";
            var t = new Task(() => { responseBody = DoDelete(requestUri, "application/json", accessToken).Result; });
            t.Start();
            t.Wait();
            return responseBody;
        }

        /// <summary>
        /// Returns null for any failure, including a non-success status, because
        /// EnsureSuccessStatusCode throws into catch blocks that swallow everything. A malformed
        /// URI, however, throws from the Uri constructor before the try and does reach the caller.
        /// Unlike POST and PUT, the token goes on the request headers.
        /// </summary>
        static async Task<string> DoGet(string requestUri, string contentType, string accessToken)
        {
            var httpRequestMessage = new HttpRequestMessage
            {
                RequestUri = new System.Uri(requestUri),
                                                    Method = HttpMethod.Get
            };
            if (!string.IsNullOrEmpty(accessToken))
            {
                httpRequestMessage.Headers.Add("X-Authorization", accessToken);
            }
            // Here contentType is sent as Accept, describing the expected response, since a GET
            // has no body.
            httpRequestMessage.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(contentType));

            string responseBody = null; //no response by default

            try
            {
                var response = await Client.SendAsync(httpRequestMessage).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                responseBody = await response.Content.ReadAsStringAsync();
                response.Dispose();
            }
            catch (HttpRequestException) { }
            catch (System.Exception) { }

            return responseBody;
        }

        /// <summary>
        /// The token is put on the content headers, not the request headers. Only an
        /// HttpRequestException whose message names "400 (Bad Request)" escapes, as a plain
        /// Exception carrying the response body.
        /// </summary>
        static async Task<string> DoPost(string requestUri, string payload, string contentType, string accessToken)
        {
            var stringContent = new System.Net.Http.StringContent(payload, Encoding.UTF8);
            if (!string.IsNullOrEmpty(accessToken))
            {
                stringContent.Headers.Add("X-Authorization", accessToken);
            }
            stringContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);

            string responseBody = null; //no response by default
            System.Net.Http.HttpResponseMessage response = null;
            try
            {
                response = await Client.PostAsync(requestUri, stringContent);
                // The response's Content-Type is replaced with the requested type before the body
                // is read, so the server's own header is not used when the body is read as a
                // string.
                response.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
                response.EnsureSuccessStatusCode();
                responseBody = await response.Content.ReadAsStringAsync();
                response.Dispose();
            }
            catch (HttpRequestException ex)
            {
                // This check depends on the exception message that EnsureSuccessStatusCode builds
                // from the status code and reason phrase. Other failure statuses fall through and
                // return null.
                if (ex.Message.Contains("400 (Bad Request)"))
                {
                    if (response != null)
                    {
                        // The response has not been disposed at this point, so the error body the
                        // server sent can still be read and becomes the exception message.
                        responseBody = await response.Content.ReadAsStringAsync();
                    }
                    throw new System.Exception(responseBody);
                }
            }
            catch (System.Exception ex)
            {
                //no error handling/reporting
            }

            return responseBody;
        }

        /// <summary>
        /// Mirrors DoPost for a byte body: the token and content type go on the ByteArrayContent
        /// headers, and a 400 likewise escapes as an Exception carrying the response body.
        /// </summary>
        static async Task<string> DoPostBinary(string requestUri, byte[] bytes, string contentType, string accessToken)
        {
            var byteContent = new System.Net.Http.ByteArrayContent(bytes);
            if (!string.IsNullOrEmpty(accessToken))
            {
                byteContent.Headers.Add("X-Authorization", accessToken);
            }
            byteContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);

            string responseBody = null; //no response by default
            System.Net.Http.HttpResponseMessage response = null;
            try
            {
                response = await Client.PostAsync(requestUri, byteContent);
                response.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
                response.EnsureSuccessStatusCode();
                responseBody = await response.Content.ReadAsStringAsync();
                response.Dispose();
            }
            catch (HttpRequestException ex)
            {
                if (ex.Message.Contains("400 (Bad Request)"))
                {
                    if (response != null)
                    {
                        responseBody = await response.Content.ReadAsStringAsync();
                    }
                    throw new System.Exception(responseBody);
                }
            }
            catch (System.Exception ex)
            {
                // ignored
            }

            return responseBody;
        }

        /// <summary>
        /// Mirrors DoPost using PUT, with the same token placement, Content-Type overwrite and 400
        /// handling.
        /// </summary>
        static async Task<string> DoPut(string requestUri, string payload, string contentType, string accessToken)
        {
            var stringContent = new System.Net.Http.StringContent(payload, Encoding.UTF8);
            if (!string.IsNullOrEmpty(accessToken))
            {
                stringContent.Headers.Add("X-Authorization", accessToken);
            }
            stringContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);

            string responseBody = null; //no response by default
            System.Net.Http.HttpResponseMessage response = null;
            try
            {
                response = await Client.PutAsync(requestUri, stringContent);
                response.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
                response.EnsureSuccessStatusCode();
                responseBody = await response.Content.ReadAsStringAsync();
                response.Dispose();
            }
            catch (HttpRequestException ex)
            {
                if (ex.Message.Contains("400 (Bad Request)"))
                {
                    if (response != null)
                    {
                        responseBody = await response.Content.ReadAsStringAsync();
                    }
                    throw new System.Exception(responseBody);
                }
            }
            catch (System.Exception ex)
            {
                //no error handling/reporting
            }

            return responseBody;
        }

        /// <summary>
        /// Mirrors DoGet using DELETE: the token goes on the request headers, contentType is sent
        /// as Accept, and any failure after the URI is parsed gives null.
        /// </summary>
        static async Task<string> DoDelete(string requestUri, string contentType, string accessToken)
        {
            var httpRequestMessage = new HttpRequestMessage
            {
                RequestUri = new System.Uri(requestUri),
                                                    Method = HttpMethod.Delete
            };
            if (!string.IsNullOrEmpty(accessToken))
            {
                httpRequestMessage.Headers.Add("X-Authorization", accessToken);
            }
            httpRequestMessage.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(contentType));

            string responseBody = null; //no response by default

            try
            {
                var response = await Client.SendAsync(httpRequestMessage).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                responseBody = await response.Content.ReadAsStringAsync();
                response.Dispose();
            }
            catch (HttpRequestException) { }
            catch (System.Exception) { }

            return responseBody;
        }
    }
}
