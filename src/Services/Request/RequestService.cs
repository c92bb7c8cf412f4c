/*
 * Sends JSON requests to the back end over one shared HttpClient and turns the replies into the
 * caller's type. Every public method builds an HttpRequestMessage and passes it to SendAsync.
 * SendAsync adds a bearer header when a token is given, applies a per-call timeout, and parses the
 * reply body as JSON. The overloads with one type parameter post and expect the same type.
 * Unreachable servers and timeouts push a popup before the exception reaches the caller.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ralnelia.Views.PopupMenu;
using Rg.Plugins.Popup.Services;

namespace ralnelia.Services.Request
{
    /// <summary>
    /// Sends JSON requests to the back end and reads JSON replies.
    /// </summary>
    public class RequestService : IRequestService
    {
        /// <summary>
        /// HttpClient's own timeout is infinite so that only the CancellationTokenSource in
        /// SendAsync limits a call. A finite client timeout would also cut short a longer timeOut
        /// passed to PostMediaAsync or the four-argument PostAsync.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        /// <summary>
        /// Used by every overload that takes no timeOut argument.
        /// </summary>
        private static readonly TimeSpan _defaultTimeOut = TimeSpan.FromSeconds(100);

        public Task<TResult> GetAsync<TResult>(string uri, string token = "")
        {
            return SendAsync<TResult>(new HttpRequestMessage(HttpMethod.Get, uri), token, _defaultTimeOut);
        }

        public Task<TResult> PostAsync<TResult>(string uri, TResult data, string token = "")
        {
            // Request and reply share one type here; posting a T is expected to bring back JSON
            // for a T.
            return PostAsync<TResult, TResult>(uri, data, _defaultTimeOut, token);
        }

        public Task<TResult> PostAsync<TRequest, TResult>(string uri, TRequest data, string token = "")
        {
            return PostAsync<TRequest, TResult>(uri, data, _defaultTimeOut, token);
        }

        public Task<TResult> PostAsync<TRequest, TResult>(string uri, TRequest data, TimeSpan timeOut, string token = "")
        {
            // The body is the JSON form of data; the other POST overloads reach SendAsync through
            // this one.
            return SendAsync<TResult>(new HttpRequestMessage(HttpMethod.Post, uri) { Content = ToJson(data) }, token, timeOut);
        }

        public Task<TResult> PutAsync<TResult>(string uri, TResult data, string token = "")
        {
            // PUT has no overload with a timeout, so it always waits up to _defaultTimeOut.
            return PutAsync<TResult, TResult>(uri, data, token);
        }

        public Task<TResult> PutAsync<TRequest, TResult>(string uri, TRequest data, string token = "")
        {
            return SendAsync<TResult>(new HttpRequestMessage(HttpMethod.Put, uri) { Content = ToJson(data) }, token, _defaultTimeOut);
        }

        public Task<TResult> DeleteAsync<TResult>(string uri, string token = "")
        {
            return SendAsync<TResult>(new HttpRequestMessage(HttpMethod.Delete, uri), token, _defaultTimeOut);
        }

        /// <summary>
        /// Posts the bytes as a multipart form: the file under "file", the user id under "userId".
        /// </summary>
        public Task<TResult> PostMediaAsync<TResult>(string uri, byte[] byteData, string fileName, string userId, TimeSpan timeOut, string token = "")
        {
            // The bytes go in a part named "file" carrying fileName. A null userId is sent as an
            // empty "userId" part rather than being left out.
            var content = new MultipartFormDataContent
            {
                { new ByteArrayContent(byteData), "file", fileName },
                { new StringContent(userId ?? ""), "userId" }
            };
            return SendAsync<TResult>(new HttpRequestMessage(HttpMethod.Post, uri) { Content = content }, token, timeOut);
        }

        private static StringContent ToJson(object data)
        {
            // Serializes by the object's runtime type, so anonymous objects keep their property
            // names as JSON field names.
            return new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// A server that cannot be reached shows NetworkErrorPopup and the error is rethrown;
        /// a reply that is not a success throws with the reply's body.
        /// </summary>
        private static async Task<TResult> SendAsync<TResult>(HttpRequestMessage request, string token, TimeSpan timeOut)
        {
            // A null or empty token sends the request with no Authorization header.
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            HttpResponseMessage response;
            string body;
            try
            {
                // The timer starts here and covers both the send and the reading of the body. When
                // it fires, the call ends with a TaskCanceledException, which is caught below.
                using (var cancellation = new CancellationTokenSource(timeOut))
                {
                    response = await _httpClient.SendAsync(request, cancellation.Token);
                    body = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                // The popup is awaited first; then the bare throw rethrows the original exception
                // with its stack trace to the caller.
                await PopupNavigation.Instance.PushAsync(new NetworkErrorPopup());
                throw;
            }

            // This check is outside the try, so a reply outside 200–299 shows no popup. It throws
            // with the reply body as the message, so the server's error text reaches the caller.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(body);
            }

            // The body is parsed as JSON, so a string result must arrive as a quoted JSON string.
            return JsonConvert.DeserializeObject<TResult>(body);
        }
    }
}
