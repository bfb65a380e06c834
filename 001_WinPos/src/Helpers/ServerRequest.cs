/*
 * Sends signed HTTP requests to a single cloud host and reads back text replies. Every request
 * uses a one-minute timeout, HTTP/1.0, an Authorization header holding the identifier, and an
 * X-HMAC-Signature header from AuthManager.Sign over the method, full URL and body. Activate and
 * Deactivate run on the thread pool through Task.Run, while Request and GetWebSocketUrl block the
 * caller. GetResponse throws WebException on error status codes; GetExceptionHttpStatus turns such
 * an exception into a number, and GetResponseString reads any reply body as UTF-8.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WinPos.Helpers
{
    public static class ServerRequest
    {
        private const string UrlBase = "https://pos-cloud.example";
        private const int RequestTimeout = 60000; // 1 хвилина

        /// <summary>
        /// url is a path appended to UrlBase. The signing key is the password followed by
        /// hardwareId, whereas Activate, Deactivate and GetWebSocketUrl sign with the password
        /// alone. requsetData must not be null, because Encoding.GetBytes throws
        /// ArgumentNullException on null.
        /// </summary>
        public static string Request(string method, string identifier, string password, string url, string requsetData, string hardwareId)
        {
            string fullUrl = UrlBase + url;
            HttpWebRequest request = WebRequest.Create(fullUrl) as HttpWebRequest;
            request.Timeout = RequestTimeout;
            request.Method = method;
            request.ProtocolVersion = HttpVersion.Version10;
            var payLoad = Encoding.UTF8.GetBytes(requsetData);
            request.ContentType = "application / json";
            request.Headers.Add("Authorization", identifier);
            // The signature covers the joined full URL, not the relative path, so the base and
            // path are combined before signing.
            request.Headers.Add("X-HMAC-Signature", AuthManager.Sign(method, fullUrl, requsetData, password + hardwareId));
            using (var stream = request.GetRequestStream())
            {
                stream.Write(payLoad, 0, payLoad.Length);
            }
            using (var response = request.GetResponse() as HttpWebResponse)
            {
                return GetResponseString(response);
            }
        }

        /// <summary>
        /// The body is JSON with hardwareId and ffdVersion properties named after the parameters.
        /// The result is true only when the reply is non-empty JSON whose success field is true,
        /// and an empty reply gives false. An error status throws WebException out of the task when
        /// it is awaited.
        /// </summary>
        public static Task<bool> Activate(string identifier, string password, string hardwareId, string ffdVersion)
        {
            return Task.Run(
                () =>
                {
                    const string url = "https://pos-cloud.example/api/pos/v1/pos/activate";
                    HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                    request.Timeout = RequestTimeout;
                    request.ProtocolVersion = HttpVersion.Version10;
                    request.Method = "POST";
                    var data = JsonConvert.SerializeObject(new { hardwareId, ffdVersion });
                    byte[] payLoad = Encoding.ASCII.GetBytes(data);
                    // ContentLength is taken from the encoded byte count, while the signature is
                    // computed over the JSON string itself.
                    request.ContentLength = payLoad.Length;
                    request.ContentType = "application / json";
                    request.Headers.Add("Authorization", identifier);
                    request.Headers.Add("X-HMAC-Signature", AuthManager.Sign("POST", url, data, password));
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(payLoad, 0, payLoad.Length);
                    }
                
                    string stringResponse;
                    using (var response = request.GetResponse() as HttpWebResponse)
                    {
                        stringResponse = GetResponseString(response);
                    }
                    if (!string.IsNullOrEmpty(stringResponse))
                    {
                        var jObject = JObject.Parse(stringResponse);
                        if (jObject.Value<bool>("success"))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    return false;
                });
        }
        /// <summary>
        /// Posts an empty body whose signature is computed over the empty string. The reply body is
        /// never read, and the response is closed at once; an error status surfaces as a
        /// WebException from the returned task.
        /// </summary>
        public static Task Deactivate(string identifier, string password)
        {
            return Task.Run(
                () =>
                {
                    const string url = "https://pos-cloud.example/api/pos/v1/pos/deactivate"; HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                    request.Timeout = RequestTimeout;
                    request.ProtocolVersion = HttpVersion.Version10;
                    request.Method = "POST";
                    byte[] payLoad = Encoding.ASCII.GetBytes(string.Empty);
                    request.ContentLength = payLoad.Length;
                    request.ContentType = "application / json";
                    request.Headers.Add("Authorization", identifier);
                    request.Headers.Add("X-HMAC-Signature", AuthManager.Sign("POST", url, string.Empty, password));
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(payLoad, 0, payLoad.Length);
                    }
                    var response = request.GetResponse() as HttpWebResponse;
                    response.Close();
                });
        }
        public static int GetExceptionHttpStatus(WebException exception)
        {
            // Response is null when the request got no HTTP reply, such as on a timeout; the
            // callers read that as the code 600.
            HttpWebResponse response = (HttpWebResponse)exception.Response;
            return response == null ? 600 : (int)response.StatusCode;
        }
        /// <summary>
        /// Reads the whole reply into one string, always decoding it as UTF-8; disposing the reader
        /// also closes the response stream.
        /// </summary>
        public static string GetResponseString(WebResponse response)
        {
            string result;
            using (StreamReader streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                result = streamReader.ReadToEnd();
            }
            return result;
        }
        /// <summary>
        /// Blocking GET with no body, signed over an empty body. An empty reply throws, and a reply
        /// without a url field makes the indexer return null, so ToString throws
        /// NullReferenceException.
        /// </summary>
        public static string GetWebSocketUrl(string identifier, string password)
        {
            string url = "https://pos-cloud.example/api/pos/v1/pos/ws-url";
            string method = "GET";
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = method;
            request.Timeout = RequestTimeout;
            request.ProtocolVersion = HttpVersion.Version10;
            request.ContentType = "application / json";
            request.Headers.Add("Authorization", identifier);
            request.Headers.Add("X-HMAC-Signature", AuthManager.Sign(method, url, string.Empty, password));
            string stringResponse;
            using (var response = request.GetResponse() as HttpWebResponse)
            {
                stringResponse = GetResponseString(response);
            }
            if (string.IsNullOrEmpty(stringResponse))
            {
                throw new Exception("Сервер вернул пустой результат");
            }
            return JObject.Parse(stringResponse)["url"].ToString();
        }
    }
}
